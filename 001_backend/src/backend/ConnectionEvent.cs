/*
 * Names connection lifecycle events that match the MessageReceiver callbacks.
 */
namespace backend
{
	public enum ConnectionEvent
	{
		OnConnected,
		OnConnectionFailed,
		OnDisconnected,
		OnMessageSent,
		OnMessageReceived
	}
}
