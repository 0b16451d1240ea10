/*
 * Checks two ways a server reply ends the session. The first is an error code with a message,
 * which opens the error popup showing that message; its OK button restarts the game and logs in
 * again. The second is a pushed line that isn't JSON, which also opens the popup and leaves
 * BackendService.Instance unset.
 */
using backend;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ServerErrorTests : GameTest
    {
        [Fact]
        public void FatalCodeShowsErrorPopupWhoseButtonRestarts()
        {
            RegisterGuest();
            // No FailNextAction is set, so the failure falls on whichever request comes next.
            Server.FailNextWith = ErrorCodes.MAINTENANCE_MODE;
            Server.FailNextMessage = "Back soon";
            // The next request is the keep-alive.
            Until(() => ErrorPopup.IsErrorPopupDisplayed(), "the error popup");
            Assert.Equal("Back soon", GameObject.FindObjectsOfType<ErrorPopup>()[0].messageText.text);

            // A restart is seen as Main.Instance becoming a different object, so the old one is
            // kept to compare against.
            Main before = Main.Instance;
            Click("okButton");
            Until(() => Main.Instance != before && LoggedIn, "the restart and log-in");
            Assert.False(ErrorPopup.IsErrorPopupDisplayed());
        }

        [Fact]
        public void GarbledServerLineIsFatal610()
        {
            RegisterGuest();
            Server.Push("{not json");
            Until(() => ErrorPopup.IsErrorPopupDisplayed(), "the error popup");
            Assert.False(BackendService.Instance);
        }
    }
}
