/*
 * Single-method contract for handling a ServerEvent.
 */
namespace backend
{
	public interface ServerEventReceiver
	{
		void OnServerEvent(ServerEvent serverEvent);
	}
}
