/*
 * These tests take the game to the main screen or the welcome screen, then quit or pause it
 * through the engine and read the scheduled notifications back from NPBinding's notification
 * service. Analytics records are counted by Events in the deltadna-events.jsonl file under
 * DataPath. One test passes a scheduled notification's id to the next start as its launch
 * notification; Dispose clears that static field so later tests do not start from it.
 */
using System.IO;
using System.Linq;
using backend;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

namespace Game.Tests
{
    // Local notifications: scheduled on pause and quit, cancelled on resume and at a start, and a start from one.
    public class NotificationTests : GameTest
    {
        private int Events(string name)
        {
            string file = Path.Combine(DataPath, "deltadna-events.jsonl");
            // Counts lines containing the exact compact "eventName":"name" pair, so only lines
            // written without spaces around the colon match. A missing file counts as zero, for
            // example when no session has recorded anything yet.
            return File.Exists(file) ? File.ReadAllLines(file).Count(line => line.Contains("\"eventName\":\"" + name + "\"")) : 0;
        }

        public override void Dispose()
        {
            NotificationService.LaunchNotificationID = null;
            base.Dispose();
        }

        [Fact]
        public void QuittingSchedulesTheNotificationsAndAStartFromOneOpensItsSpace()
        {
            RegisterGuest();
            UntilMainScreen();
            Application.Quit();
            // One frame is stepped after the quit so its handling runs before the scheduled
            // notifications are read.
            Engine.Step(Player.Player.FrameTime);

            CrossPlatformNotification[] scheduled = NPBinding.NotificationService.GetScheduledLocalNotifications();
            Assert.Equal(7, scheduled.Length);
            CrossPlatformNotification streets = scheduled.First(n => (string)n.UserInfo["pushTargetSpace"] == "Streets");

            // The Streets notification's id is given as the launch notification for the next
            // start, which must then open in the Streets space instead of the main screen.
            NotificationService.LaunchNotificationID = streets.GetNotificationID();
            StartGame();
            Until(() => SpaceController.Instance != null && SpaceController.Instance.IsReady, "the solo start");
            Assert.Equal("Streets", SpaceManager.Instance.CurrentSpace.SpaceId);
            // The record is written after the start, so it is polled for until exactly one opened
            // record exists.
            Until(() => Events("localPushOpened") == 1, "the opened notification's record");
        }

        [Fact]
        public void PauseSchedulesTheNotificationsAndResumeCancelsThem()
        {
            // A start that logs in starts the analytics session that the records need.
            RegisterGuest();
            StartGame();
            UntilMainScreen();
            Until(() => ATManager.Instance.HasSessionStarted, "the session");
            // The scheduled records are checked straight after the pause; the cancellation records
            // below are polled for instead.
            Engine.Pause(true);
            Assert.Equal(7, NPBinding.NotificationService.GetScheduledLocalNotifications().Length);
            Assert.Equal(7, Events("localPushScheduled"));

            Engine.Pause(false);
            Assert.Empty(NPBinding.NotificationService.GetScheduledLocalNotifications());
            Until(() => Events("localPushCancelled") == 7, "the cancellations' records");
        }

        [Fact]
        public void APauseOnTheWelcomeScreenSchedulesTheNotificationsAndTheNextStartCancelsThem()
        {
            // A new process has no InviteManager, which only the main scene makes.
            typeof(InviteManager).GetProperty("Instance").SetValue(null, null);
            // A second round runs after a new start. Its count must again be seven, not the first
            // pause's seven plus seven new ones, which shows the start cancelled the earlier ones.
            for (int start = 0; start < 2; start++)
            {
                StartGame();
                Until(() => Shows("GuestButton"), "the welcome popup");
                Engine.Pause(true);
                Assert.Equal(7, NPBinding.NotificationService.GetScheduledLocalNotifications().Length);
            }
        }
    }
}
