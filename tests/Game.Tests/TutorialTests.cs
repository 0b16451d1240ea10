/*
 * Builds tutorial steps in code and enters them through TutorialManager's Animator, so each
 * behaviour's OnStateEnter runs as the tutorial would run it. The first test gives one state a UI
 * handler, a text popup, a checkpoint and a purchase flag. A second state holds a refresh, a
 * counter and a data reset, and is entered through the highlighted button's trigger name. The
 * second test adds the demo slam state and drives its hand through its animation events.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The tutorial's behaviours, entered as its Animator controller (an engine asset, not here) would
    // enter them: the test gives the TutorialManager's Animator two states.
    public class TutorialTests : GameTest
    {
        /// <summary>
        /// Counts entries into its state, so the test can check that the button's trigger entered
        /// the second state exactly once.
        /// </summary>
        private class Entries : StateMachineBehaviour
        {
            public int Count;

            public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                Count++;
            }
        }

        private static Button Tab(string name)
        {
            return MainSceneUIManager.Instance.GetButtonByButtonName("BottomPanel", name);
        }

        [Fact]
        public void TheStepsBehavioursGuideTheMainScreenAndTheClickedButtonMovesOn()
        {
            RegisterGuest();
            UntilMainScreen();
            TutorialTextController text = new TutorialTextController();
            // The text and the name of the object that shows it are non-public instance fields set
            // by reflection; if either field is renamed, GetField returns null and SetValue
            // throws.
            typeof(TutorialTextController).GetField("displayText", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(text, "Tap the kiosk");
            typeof(TutorialTextController).GetField("textObjectName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(text, "TutorialTextPopup");
            // Overrides the UI with one enabled, highlighted bottom button and one hidden top
            // element. The test then expects the other bottom button, ButtonTrophy, to be
            // disabled, and a click on ButtonKiosk to fire KioskTapped.
            TutorialUIHandler ui = new TutorialUIHandler
            {
                OverrideUIHandler = true,
                ButtonsHandler = new[] { new TutorialUIHandler.ButtonHandler { UIPanel = TutorialUIHandler.Panel.BottomPanel, ButtonName = "ButtonKiosk", TriggerName = "KioskTapped", Enable = true, HighLight = true, HighLightScale = Vector3.one } },
                UIElementsHandler = new[] { new TutorialUIHandler.UIElementHandler { UIPanel = TutorialUIHandler.Panel.TopPanel, UIName = "LevelDisplay", Hide = true } }
            };
            Entries kioskTapped = new Entries();
            Animator animator = TutorialManager.Instance.GetComponent<Animator>();
            animator.AddState("KioskStep", ui, text, new SetTutorialCheckPoint { CheckPoint = "Kiosk" }, new EnableTutorialPurchase());
            // KioskTapped is both the button's trigger and this state's name, so clicking the
            // button enters this state.
            animator.AddState("KioskTapped", new TutorialUIHandler { RefreshUI = true }, kioskTapped, new ResetTutorialData());

            // Entered twice, as a step the tutorial comes back to.
            TutorialManager.Instance.TriggerEvent("KioskStep");
            // The second entry stands for a step the tutorial returns to; the checks that follow
            // must hold just as after one entry.
            TutorialManager.Instance.TriggerEvent("KioskStep");
            Engine.Step(Player.Player.FrameTime);
            Assert.True(Tab("ButtonKiosk").interactable);
            Assert.NotNull(Tab("ButtonKiosk").transform.Find("HighLight"));
            Assert.False(Tab("ButtonTrophy").interactable);
            Assert.False(Shows("LevelDisplay"));
            Assert.Equal("Tap the kiosk", TextOf("Text"));
            Assert.Equal("Kiosk", TutorialManager.GetCheckPoint());
            Assert.True(StoreManager.Instance.EnableTutorialPurchase);

            Click("ButtonKiosk");
            // The checks after the click come from the second state: the buttons and LevelDisplay
            // are back and the checkpoint is cleared, yet the tutorial is not marked complete.
            Until(() => !Shows("TutorialTextPopup(Clone)") && !Shows("HighLight"), "the step's end");
            Assert.Equal(1, kioskTapped.Count);
            Assert.True(Tab("ButtonTrophy").interactable);
            Assert.True(Shows("LevelDisplay"));
            Assert.Null(TutorialManager.GetCheckPoint());
            Assert.False(TutorialManager.Instance.IsTutorialComplete);
        }

        [Fact]
        public void TheDemoSlamStepShowsTheHandWhichTheSlammerFollowsToItsSlam()
        {
            RegisterGuest();
            UntilMainScreen();
            // A state holding only PlayDemoSlam; entering it activates the slammer's DemoHand.
            TutorialManager.Instance.GetComponent<Animator>().AddState("DemoSlam", new PlayDemoSlam());
            TutorialManager.Instance.TriggerEvent("DemoSlam");
            Engine.Step(Player.Player.FrameTime);
            DemoHand hand = PogSlammer.Instance.DemoHand;
            Assert.True(hand.gameObject.activeInHierarchy);

            // The hand's animation events, as its animation would raise them.
            hand.StartDrag();
            // After StartDrag the player's slammer follows the hand, so one frame later it sits at
            // the hand's new position.
            hand.transform.position = new Vector3(1f, 3f, 0f);
            Engine.Step(Player.Player.FrameTime);
            Assert.Equal(hand.transform.position, UnityEngine.Object.FindObjectsOfType<SlammerBehaviour>().Single(s => s.PlayerId == User.PlayerID).transform.position);
            // The wait covers both the slam's end and the hand's destruction, which Unity's
            // overloaded == reports as null.
            hand.Slam();
            Assert.True(PogsManager.Instance.IsSlamming);
            Until(() => hand == null && !PogsManager.Instance.IsSlamming, "the slam and the hand's end");
        }
    }
}
