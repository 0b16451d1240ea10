using System.IO;
using System.Net.Security;

namespace backend
{
    /// <summary>
    /// TCPConnection over TLS: once connected, reads and writes go through an SslStream that has
    /// checked the server's certificate against Url. Used when BackendService.SSL is set.
    /// </summary>
    class SSLConnection : TCPConnection
    {
        private SslStream sslStream;

        public SSLConnection(TCPConnection.OnEvent callback) : base(callback)
        {
        }

        // A failed handshake throws here, which TCPConnection treats as a failed connect.
        protected override void CreateStream()
        {
            sslStream = new SslStream(tcp.GetStream(), false);
            sslStream.AuthenticateAsClient(Url);
        }

        protected override Stream GetStream()
        {
            return sslStream;
        }

        protected override void DisconnectWithReason(MessageData reason)
        {
            if (sslStream != null)
            {
                sslStream.Close();
            }
            base.DisconnectWithReason(reason);
        }
    }
}
