/*
 * Gives the cause of a connection event, from read or write errors to app termination.
 */
namespace backend
{
	public enum EventReason
	{
		None,
		ReadException,
		WriteException,
		ConnectionException,
		ServerDisconnect,
		Reconnect,
		SocketError,
		AppTerminate
	}
}
