/*
 * Why a PVP invite was declined: None, DontDisturb, Auto or Manual.
 */
namespace backend
{
	public enum PVPDeclineReason
	{
		None,
		DontDisturb,
		Auto,
		Manual
	}
}
