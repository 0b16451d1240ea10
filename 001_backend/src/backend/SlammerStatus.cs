/*
 * Slammer states, from DoesntHave through Locked and Available to Equipped.
 */
namespace backend
{
	public enum SlammerStatus
	{
		DoesntHave,
		Locked,
		Available,
		Equipped
	}
}
