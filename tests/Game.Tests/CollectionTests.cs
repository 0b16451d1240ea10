/*
 * Drives the collection screen as a player would. Each test starts the game and registers a guest,
 * or first gives the server's player caps. It then opens the collection and the first stack with
 * the two helpers, clicks objects by name and waits with Until for the screen and for counts of
 * the requests the server logged before asserting. OpenFirstStack needs the collection already
 * open.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The Collection space, from a new guest's start: the game data's first set, at the first
    // place, has twelve caps, of which the guest owns four.
    public class CollectionTests : GameTest
    {
        /// <summary>
        /// The main screen must be up before ButtonCollections can be clicked, and the stacks are
        /// clicked only once the camera stops and loading ends.
        /// </summary>
        private void OpenCollection()
        {
            UntilMainScreen();
            Click("ButtonCollections");
            Until(() => !SpaceManager.Instance.IsCameraMoving() && !CollectionController.Instance.Loading, "the collection");
        }

        private void OpenFirstStack()
        {
            Click("PogStackUI0");
            // The stack counts as open once its unlock button exists and its selection animation
            // has ended.
            Until(() => Shows("UnlockSlammerButton") && !CollectionController.Instance.IsSelectedStackAnimationBusy, "the open stack");
        }

        [Fact]
        public void OpeningAStackMarksItsSetSeenAndACapTapShowsTheCap()
        {
            RegisterGuest();
            OpenCollection();
            // StatusText may sit on several objects, so every one is searched rather than only the
            // last, as TextOf would.
            Assert.Contains("4/12", Object.FindObjectsOfType<Text>().Where(t => t.name == "StatusText").Select(t => t.text));

            OpenFirstStack();
            // Exactly one mark_set_view request, made by opening the stack.
            Until(() => Sent("mark_set_view") == 1, "the set marked seen");
            Assert.Equal("4/12", TextOf("StackProgressText"));

            Click("TapCap0");
            Until(() => Shows("CapNameText") && TextOf("CapNameText") != "", "the cap's name");
            // "1" is the first set's key, and its first cap id gives the expected name.
            Assert.Equal(PogsDatabase.Instance.GetPogName(PogsDatabase.Instance.SetDataLookup["1"].Pogs[0]), TextOf("CapNameText"));
        }

        [Fact]
        public void UnlockingShortOfCapsOpensStillLockedPopup()
        {
            RegisterGuest();
            OpenCollection();
            OpenFirstStack();

            Click("UnlockSlammerButton");
            Until(() => Shows("StillLockedPopup(Clone)"), "the still-locked popup");
            Engine.Step(Player.Player.FrameTime);
            // Eight more caps are needed: twelve less the four owned.
            Assert.Contains("8 more", TextOf("displayText"));
            Assert.Equal(0, Sent("unlock_slammer"));
        }

        [Fact]
        public void CompletedSetsSlammerIsGrantedThenUnlockedAndEquippedForGood()
        {
            RegisterGuest();
            UntilMainScreen();
            SetData set = PogsDatabase.Instance.SetDataLookup["1"];
            // Every cap of set 1 is set on the server's player before the restart, so the next
            // log-in sees the set complete.
            foreach (string cap in set.Pogs)
            {
                Server.GetPlayer(User.PlayerID).Caps[int.Parse(cap)] = 1;
            }

            StartGame();
            Until(() => LoggedIn && Sent("add_slammer") == 1, "the granted slammer");
            // Kept to check, after equipping, that the first slammer stays available.
            string firstSlammer = User.SlammerID.ToString();
            OpenCollection();
            OpenFirstStack();

            // A refused unlock leaves the stack to retry or close.
            Server.FailNextAction = "unlock_slammer";
            // Only the next unlock_slammer is refused; the second click is answered normally, as
            // the count of two shows.
            Server.FailNextWith = GameServer.Server.BadRequest;
            Click("UnlockSlammerButton");
            Until(() => Sent("unlock_slammer") == 1 && Shows("UnlockSlammerButton"), "the refused unlock");
            // After the refusal the stack is not left locked: it can still be closed and its pages
            // turned.
            Assert.True(CollectionController.Instance.CloseButton.activeSelf);
            Assert.True(CollectionController.Instance.capPageController.Interactable);

            Click("UnlockSlammerButton");
            Until(() => Shows("EquipButton") && !CollectionController.Instance.IsSelectedStackAnimationBusy, "the unlocked slammer");
            Assert.Equal(2, Sent("unlock_slammer"));
            // The unlock raises the user's tier to 2.
            Assert.Equal(2, User.Tier);

            Click("EquipButton");
            Until(() => User.SlammerID.ToString() == set.SlammerId, "the equipped slammer");
            // The server stored the equipped slammer too.
            Assert.Equal(set.SlammerId, Server.GetPlayer(User.PlayerID).SlammerId.ToString());
            Assert.Equal(backend.SlammerStatus.Available, User.GetSlammerStatus(firstSlammer));

            // A new start from the same data folder keeps the equipped slammer.
            StartGame();
            Until(() => LoggedIn, "the log-in");
            Assert.Equal(set.SlammerId, User.SlammerID.ToString());
        }
            [Fact]
        public void PagesTurnToTheComingSoonPageAndBack()
        {
            RegisterGuest();
            OpenCollection();
            PageController pages = CollectionController.Instance.stackPageController;

            Click("NextButton");
            // The coming-soon page's stacks have sets with a null Id, checked only after the pages
            // stop moving.
            Until(() => !pages.IsMoving && pages.GetCurrentPageItems().All(stack => stack.GetSetData().Id == null), "the coming-soon page");

            Click("PrevButton");
            Until(() => !pages.IsMoving && pages.GetCurrentPageItems().Any(stack => stack.GetSetData().Id == "1"), "the first page");
        }
    }
}
