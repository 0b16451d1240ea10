/*
 * Cap states with explicit values; Locked follows New, so it equals 2, while Normal is 0 and
 * DoesntHave is -1.
 */
namespace backend
{
	public enum CapStatus
	{
		DoesntHave = -1,
		New = 1,
		Locked,
		Normal = 0
	}
}
