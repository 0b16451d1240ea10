/*
 * Lists why a player left a match: timeout or disconnect.
 */
namespace Analytics
{
	public enum ATMMatchLeaveReason
	{
		Timeout,
		Disconnect
	}
}
