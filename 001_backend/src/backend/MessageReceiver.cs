/*
 * Callback contract for connection events; the sent, failed and disconnect callbacks get
 * MessageData, while received messages arrive as Message.
 */
namespace backend
{
	public interface MessageReceiver
	{
		void OnConnected();

		void OnDisconnected(MessageData reason);

		void OnConnectionFailed(MessageData reason);

		void OnMessageSent(MessageData message);

		void OnMessageReceived(Message message);
	}
}
