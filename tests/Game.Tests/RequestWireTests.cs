/*
 * Two checks of the request layer below the game screens. The first builds a GetUser request once
 * a BackendService component exists, calls OnSend as the message center would, and compares the
 * whole wire text with one exact JSON line. The second starts a real loopback listener, connects a
 * TCPConnection to it and splits a line's CR and LF over two writes 300 ms apart. Lines reported
 * through the connection's callback go into a BlockingCollection, so the test thread can wait for
 * them with a timeout.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using backend;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RequestWireTests : EngineTest
    {
        [Fact]
        public void RequestGoesOutSortedAndSigned()
        {
            // The BackendService component is put in the scene before the request is built and
            // sent.
            new GameObject("BackendService").AddComponent<BackendService>();
            GetUser request = new GetUser(new GetUser.Params { playerID = "p1" }, r => { }, null);

            // As MessageCenter.SendMessage: OnSend, then the text that goes on the socket.
            request.OnSend();

            Assert.Equal(RequestStatus.Active, request.Status);
            // The params keys are expected in alphabetical order, from apiVersion to zip, and the
            // passwd value is compared exactly as it stands.
            Assert.Equal("{\"action\":\"get_user\",\"params\":{\"apiVersion\":\"0.0.1\",\"client_version\":\"1.00.16\","
                + "\"passwd\":\"QMMiyVSmV1yk4Q2qV92HlUq3Mxv=\",\"platform\":\"google\",\"player_id\":\"p1\",\"zip\":\"1\"}}",
                request.ToString());
        }

        [Fact]
        public void ALineWhoseDelimiterArrivesInTwoReadsIsHandedOnAtOnce()
        {
            // Port 0 lets the system pick a free port, which Connect reads back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BlockingCollection<string> lines = new BlockingCollection<string>();
            TCPConnection connection = new TCPConnection((e, info) =>
            {
                if (e == ConnectionEvent.OnMessageReceived)
                {
                    lines.Add(info.message);
                }
            });
            connection.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (TcpClient server = listener.AcceptTcpClient())
            {
                server.GetStream().Write(Encoding.ASCII.GetBytes("A\r"));
                // The pause lets the connection read "A\r" on its own, so the delimiter's two
                // bytes arrive in separate reads.
                Thread.Sleep(300);
                server.GetStream().Write(Encoding.ASCII.GetBytes("\n"));

                string line;
                // Waits up to 5000 ms; a false result means the line was never handed on.
                Assert.True(lines.TryTake(out line, 5000));
                Assert.Equal("A", line);
                connection.Terminate();
            }
            listener.Stop();
        }
    }
}
