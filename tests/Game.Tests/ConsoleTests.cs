using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The debug console: consoleButton opens the list of what Debug writes.
    public class ConsoleTests : GameTest
    {
        [Fact]
        public void TheConsoleListsTheLogsAndFiltersThemByTypeAndText()
        {
            RegisterGuest();
            Click("consoleButton");
            Debug.LogWarning("a warning");
            Assert.Contains("<color='white'>Main:initAchievementAndGPService</color>", TextOf("logText"));
            Assert.Contains("<color='yellow'>a warning</color>", TextOf("logText"));

            Assert.Equal("toggleLog is off", Player.Player.Click("toggleLog"));
            Assert.DoesNotContain("initAchievement", TextOf("logText"));
            Assert.Contains("a warning", TextOf("logText"));

            Assert.Equal("toggleLog is on", Player.Player.Click("toggleLog"));
            Assert.Equal("typed into filterInputField", Player.Player.Type("filterInputField", "achievement"));
            Assert.Contains("initAchievement", TextOf("logText"));
            Assert.DoesNotContain("a warning", TextOf("logText"));

            Click("CopyButton");
            Assert.StartsWith("Main:initAchievementAndGPService\n", GUIUtility.systemCopyBuffer);
            Click("ClearButton");
            Assert.Equal("", TextOf("logText"));
        }
    }
}
