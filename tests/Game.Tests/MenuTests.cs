using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The settings menu, opened from the main screen's menu button.
    public class MenuTests : GameTest
    {
        private void OpenMenu()
        {
            UntilMainScreen();
            Click("MenuButton");
            Until(() => Shows("ToggleMusic"), "the menu");
            Engine.Step(Player.Player.FrameTime);
        }

        [Fact]
        public void MusicToggleIsKeptAcrossStarts()
        {
            RegisterGuest();
            OpenMenu();
            Assert.Equal("ToggleMusic is off", Player.Player.Click("ToggleMusic"));

            StartGame();
            OpenMenu();
            Assert.False(Object.FindObjectsOfType<Toggle>().Single(t => t.name == "ToggleMusic").isOn);
        }

        [Fact]
        public void SupportOpensTheFeedbackSentPopup()
        {
            RegisterGuest();
            OpenMenu();

            Click("SupportButton");
            Until(() => Shows("FeedbackSentPopup(Clone)") && !Shows("MenuPopup(Clone)"), "the feedback popup");
        }
    }
}
