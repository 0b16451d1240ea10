/// <summary>
/// The events achievements count. The global data names an achievement's event in its event_type,
/// by member name (case and underscores aside: "slammer_count" is SlammerCount).
/// </summary>
public class AchievementEventDefinition
{
    public enum EventDataType
    {
        // Finishing the onboarding tutorial; only ever completed by force when it ends.
        CheckpointOnboard,
        // The slammers the player has unlocked (available or equipped).
        SlammerCount
    }
}
