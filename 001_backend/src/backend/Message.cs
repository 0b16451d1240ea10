/*
 * Defines the base message whose text form comes from Serialize through ToString. It also holds a
 * pass-through message type, a renew-mission request and MessageCenter, which wraps a plain or SSL
 * TCP connection. Outgoing messages go through SendMessage, which runs the message's OnSend hook
 * and then sends its serialized string. Connection events come back through one callback and are
 * forwarded to a MessageReceiver. Received text is first parsed by Response.Create.
 */
using System;

namespace backend
{
    /// <summary>
    /// Carries a caller-supplied string unchanged; its serialized form is exactly that string.
    /// </summary>
    public class DummyMessage : Message
    {
        private string data;
        public DummyMessage(string message)
        {
            data = message;
        }
        public override MessageType Type { get { return MessageType.Dummy; } }

        protected override string Serialize()
        {
            return data;
        }

    }

    /// A simple message, it can be wrapped in a Request/Response which must override the Type and Serialize methods.
    /// You can also create your own message by simply implementing this abstract class.
    public abstract class Message
    {
        public static Message CreateDummy(string msg)
        {
            return new DummyMessage(msg);
        }

        public abstract MessageType Type { get; }

        /// The raw data string should be created during this call
        protected abstract string Serialize();

        /// <summary>
        /// Each call runs Serialize again, so a subclass that builds its text on demand returns
        /// text that reflects its state at the time of the call.
        /// </summary>
        public override string ToString() {
            return Serialize();
        }

        /// It can be useful Keep track of the Request status (Response status does not make sense)
        public virtual void OnSend()
        {
        }
    }

    class MessageCenter
    {
        private readonly TCPConnection tcp;
        private readonly MessageReceiver msgReceiver;
        /// <summary>
        /// The connection kind is chosen once here and kept for the object's lifetime; both kinds
        /// report back through OnEvent.
        /// </summary>
        public MessageCenter(bool ssl, MessageReceiver receiver) {
            msgReceiver = receiver;
            if(ssl)
                tcp = new SSLConnection(OnEvent);
            else
                tcp = new TCPConnection(OnEvent);
        }
        public bool IsConnected() {
            return tcp.IsConnected();
        }
        public void Connect(string url, int port) {
            tcp.Connect(url, port);
        }
        public void Reconnect() {
            tcp.Reconnect();
        }
        /// <summary>
        /// Events not listed in the switch are ignored. Only received messages are converted, so
        /// the receiver gets a parsed Message from Response.Create rather than raw MessageData.
        /// </summary>
        private void OnEvent(ConnectionEvent e, MessageData info) {
            switch(e) {
                case ConnectionEvent.OnConnected:
                    msgReceiver.OnConnected();
                    break;
                case ConnectionEvent.OnConnectionFailed:
                    msgReceiver.OnConnectionFailed(info);
                    break;
                case ConnectionEvent.OnDisconnected:
                    msgReceiver.OnDisconnected(info);
                    break;
                case ConnectionEvent.OnMessageSent:
                    msgReceiver.OnMessageSent(info);
                    break;
                case ConnectionEvent.OnMessageReceived:
                    msgReceiver.OnMessageReceived(Response.Create(info));
                    break;
            }
        }
        public void Terminate()
        {
            tcp.Terminate();
        }
        /// <summary>
        /// OnSend runs before ToString, so a Request is already marked active, has counted the
        /// attempt and has started its timer before its text is built and handed to the connection.
        /// </summary>
        public void SendMessage(Message message) {
            message.OnSend();
            tcp.SendMessage(message.ToString());
        }
    }
    public class RenewMission : Request
	{
		public struct Params
		{
			public string playerID;
			public int missionID;
		}
		
		/// <summary>
		/// The mission ID is sent as its decimal string; the base class adds the action, version
		/// and signature fields when the request is serialized.
		/// </summary>
		public RenewMission(RenewMission.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["mission_id"] = args.missionID.ToString();
		}
		
		override public MessageType Type{ get{ return MessageType.RenewMission; }}
	}
}
