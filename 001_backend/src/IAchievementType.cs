/*
 * Contract for an achievement: a settable id, read-only event data and two read-only boolean
 * states.
 */
using UnityEngine;

public interface IAchievementType
{
    string Id { get; set; }

    AchievementEventData AchievementEvent { get; }

    bool IsAchievementComplete { get; }

    bool IsFinishUpdateToService { get; }
}
