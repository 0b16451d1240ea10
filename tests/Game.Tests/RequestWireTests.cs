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
            // The request is built with a BackendService in the scene.
            new GameObject("BackendService").AddComponent<BackendService>();
            GetUser request = new GetUser(new GetUser.Params { playerID = "p1" }, r => { }, null);

            // As MessageCenter.SendMessage: OnSend, then the text that goes on the socket.
            request.OnSend();

            Assert.Equal(RequestStatus.Active, request.Status);
            // The params keys are in alphabetical order, and passwd is the signature over them, so
            // this expected value moves with any change to the other params or versions.
            Assert.Equal("{\"action\":\"get_user\",\"params\":{\"apiVersion\":\"0.0.1\",\"client_version\":\"1.00.16\","
                + "\"passwd\":\"QMMiyVSmV1yk4Q2qV92HlUq3Mxv=\",\"platform\":\"google\",\"player_id\":\"p1\",\"zip\":\"1\"}}",
                request.ToString());
        }
    }
}
