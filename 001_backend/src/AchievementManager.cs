using System;
using System.Collections.Generic;
using backend;

/// <summary>
/// The player's achievements. The global data defines each one (the event it counts, its goal and
/// its Google Play id); the login brings the progress saved on the server. Saving counts the event,
/// sends the achievements whose progress changed to the server (save_achievement), and unlocks a
/// completed one on Google Play while signed in, which marks it finish_update. GetInstance is null
/// until Init has run.
/// </summary>
public class AchievementManager
{
    private static AchievementManager instance;

    // The user's progress records, keyed by achievement id.
    private readonly Dictionary<string, Achievement> status = new Dictionary<string, Achievement>();
    // Ids whose progress changed since it was last sent.
    private readonly HashSet<string> unsaved = new HashSet<string>();

    public static void Init()
    {
        instance = new AchievementManager();
    }

    public static AchievementManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Takes the progress of the logged-in user; progress not yet sent is dropped.
    /// </summary>
    public void LoadAchievementStatus()
    {
        status.Clear();
        unsaved.Clear();
        User user = CurrentUser();
        if (user == null || user.Achievements == null)
        {
            return;
        }
        foreach (Achievement achievement in user.Achievements)
        {
            if (achievement != null && !string.IsNullOrEmpty(achievement.AchievementID))
            {
                status[achievement.AchievementID] = achievement;
            }
        }
    }

    public void SaveAndUnlockAchievement(AchievementEventDefinition.EventDataType type)
    {
        SaveAndUnlock(eventType => eventType == type);
    }

    public void SaveAndUnlockAllAchievement()
    {
        SaveAndUnlock(eventType => true);
    }

    /// <summary>
    /// Sets every achievement of the type to its goal. It is sent by the next save.
    /// </summary>
    public void ForceCompleteAchievementType(AchievementEventDefinition.EventDataType type)
    {
        foreach (GlobalData.Achievement definition in Definitions())
        {
            if (EventOf(definition) == type)
            {
                Achievement achievement = StatusOf(definition);
                if (achievement.CurrentPoint < achievement.GoalPoint)
                {
                    achievement.CurrentPoint = achievement.GoalPoint;
                    unsaved.Add(achievement.AchievementID);
                }
            }
        }
    }

    private void SaveAndUnlock(Predicate<AchievementEventDefinition.EventDataType> types)
    {
        User user = CurrentUser();
        if (user == null || string.IsNullOrEmpty(user.PlayerID))
        {
            return;
        }

        GooglePlayServiceManager googlePlay = GooglePlayServiceManager.Getinstance();
        List<Achievement> changed = new List<Achievement>();
        foreach (GlobalData.Achievement definition in Definitions())
        {
            AchievementEventDefinition.EventDataType? type = EventOf(definition);
            if (type == null || !types(type.Value))
            {
                continue;
            }

            Achievement achievement = StatusOf(definition);
            // Progress only grows, and stops at the goal.
            int count = Math.Min(Count(type.Value, user), achievement.GoalPoint);
            if (count > achievement.CurrentPoint)
            {
                achievement.CurrentPoint = count;
                unsaved.Add(achievement.AchievementID);
            }

            if (achievement.CurrentPoint >= achievement.GoalPoint && achievement.FinishUpdate == 0
                && googlePlay != null && googlePlay.IsSignin)
            {
                googlePlay.UnlockAchievement(definition.googleplay_id);
                achievement.FinishUpdate = 1;
                unsaved.Add(achievement.AchievementID);
            }

            if (unsaved.Remove(achievement.AchievementID))
            {
                changed.Add(achievement);
            }
        }

        if (changed.Count > 0)
        {
            user.UpdateAchievements(changed.ToArray());
        }
    }

    /// <summary>
    /// The event's count from the user's data. An event that nothing counts keeps its progress.
    /// </summary>
    private int Count(AchievementEventDefinition.EventDataType type, User user)
    {
        switch (type)
        {
            case AchievementEventDefinition.EventDataType.SlammerCount:
                return user.Slammers != null ? user.UnlockedSlammersCount : 0;
            default:
                return 0;
        }
    }

    /// <summary>
    /// The user's record of the achievement, made (and added to the user's list) when there is
    /// none yet. Its goal follows the global data.
    /// </summary>
    private Achievement StatusOf(GlobalData.Achievement definition)
    {
        Achievement achievement;
        if (!status.TryGetValue(definition.achievement_id, out achievement))
        {
            achievement = new Achievement { AchievementID = definition.achievement_id };
            status[definition.achievement_id] = achievement;
            User user = CurrentUser();
            if (user != null && user.Achievements != null)
            {
                user.Achievements.Add(achievement);
            }
        }
        if (achievement.GoalPoint != definition.event_goal)
        {
            achievement.GoalPoint = definition.event_goal;
            unsaved.Add(achievement.AchievementID);
        }
        return achievement;
    }

    private static AchievementEventDefinition.EventDataType? EventOf(GlobalData.Achievement definition)
    {
        AchievementEventDefinition.EventDataType type;
        if (definition.event_type != null
            && Enum.TryParse(definition.event_type.Replace("_", ""), true, out type)
            && Enum.IsDefined(typeof(AchievementEventDefinition.EventDataType), type))
        {
            return type;
        }
        return null;
    }

    private static IEnumerable<GlobalData.Achievement> Definitions()
    {
        GlobalData data = GlobalDataManager.Data;
        if (data == null || data.Achievements == null)
        {
            yield break;
        }
        foreach (GlobalData.Achievement definition in data.Achievements)
        {
            if (definition != null && !string.IsNullOrEmpty(definition.achievement_id))
            {
                yield return definition;
            }
        }
    }

    private static User CurrentUser()
    {
        return UserManager.Instance ? UserManager.Instance.User : null;
    }
}
