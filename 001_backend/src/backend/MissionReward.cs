/*
 * Kinds of mission reward: Coin, Cupouns or Slams.
 */
namespace backend
{
	public enum MissionReward
	{
		Coin,
		Cupouns,
		Slams
	}
}
