/*
 * Pairs message text with the EventReason behind a connection event.
 */
namespace backend
{
	public struct MessageData
	{
		public string message;

		public EventReason reason;
	}
}
