/// <summary>
/// The event an achievement counts, as IAchievementType.AchievementEvent. Nothing reads its
/// contents, so it carries none; AchievementManager works from the global data's definitions.
/// </summary>
public class AchievementEventData
{
}
