// The start: the collection screen's objects, which Unity keeps in the main scene: the
// CollectionController with its stack locations, its two pagers (stacks, and the open stack's
// caps) with their page slots, the stack counters, the page dots, the buttons and texts of an
// open stack, and the scene objects it and its stacks read (tier logos, artists, background, dark
// screen).
// Its buttons call the controller's actions as the scene wires them; taps on a stack's caps and
// slammer, which Unity finds by raycast, are buttons too (CapTaps).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Player.Scenes;

namespace Player
{
    public static class Collection
    {
        // The table under the Collection camera spot, and four stack locations on it, as in the
        // code's examples.
        private static readonly Vector3 Table = new Vector3(-40f, 0f, 0f);
        private static readonly Vector3[] Locations =
        {
            new Vector3(-3f, 0f, 2f), new Vector3(3f, 0f, 2f), new Vector3(-3f, 0f, -2f), new Vector3(3f, 0f, -2f)
        };

        // One tier logo sprite per page, blank: there is no art.
        private const int PageCount = 10;

        // Caps in a stack (CapsStackController labels twelve), and the length of a stack's clips.
        private const int CapCount = 12;
        private const float ClipLength = 0.5f;

        public static void Build(Transform root, Dictionary<string, GameObject> prefabs)
        {
            CollectionController collection = Child<CollectionController>(root, "CollectionController");
            collection.transform.position = Table;
            collection.StackLocations = Locations.Select((position, i) => Point(collection.transform, "StackLocation" + i, position)).ToArray();
            collection.OpenStackPosition = Point(collection.transform, "OpenStackPosition", new Vector3(0f, 2f, 0f));
            collection.stackPageController = Pager(collection.transform, "StackPageController");
            collection.capPageController = Pager(collection.transform, "CapPageController");

            collection.PogStackPrefab = Stack(prefabs["PogStack"].GetComponent<PogStack>(), prefabs["NumberOfCaps"]);
            collection.ComingSoonTextPrefab = prefabs["ComingSoonText"];
            collection.UnlockTierPrefab = prefabs["UnlockTier"].GetComponent<NewTierController>();
            collection.TierLogoPrefab = prefabs["TierLogo"];

            // The counters over the stacks; a tap on one opens its stack.
            collection.StacksUI = Panel(collection.transform, "StacksUI").gameObject;
            collection.PogStacksUI = Locations.Select((position, i) => Child<PogStackUI>(collection.StacksUI.transform, "PogStackUI" + i)).ToArray();
            for (int i = 0; i < Locations.Length; i++)
            {
                int stack = i;
                collection.PogStacksUI[i].gameObject.AddComponent<Button>().onClick.AddListener(() => collection.SelectStack(stack));
            }

            // The counts of new caps and of sets ready to unlock light the Collections tab's badges.
            collection.OnUpdateTotalNotification = new UnityEvent();
            collection.OnUpdateTotalNotification.AddListener(() => BottomNavigationController.Instance.SetNotification("ButtonCollections", BottomNavigationController.ButtonNotification.NewCaps, collection.TotalNotificationCount > 0));
            collection.OnUpdateTotalSlamerReadyToUnlock = new UnityEvent();
            collection.OnUpdateTotalSlamerReadyToUnlock.AddListener(() => BottomNavigationController.Instance.SetNotification("ButtonCollections", BottomNavigationController.ButtonNotification.NewUnlock, collection.TotalReadyToUnlockSlamer > 0));

            // The page dots: the indicator clones the first one for each page.
            collection.DotsIndicator = Child<PageIndicator>(collection.transform, "DotsIndicator");
            Button dot = Child<Button>(collection.DotsIndicator.transform, "Dot");
            dot.gameObject.AddComponent<Animator>();
            collection.DotsIndicator.Dots = new List<Transform> { dot.transform };

            // An open stack's buttons and cap texts, hidden until a stack opens.
            collection.EquipButton = Hidden(collection.transform, "EquipButton", collection.SetCurrentSlammer);
            collection.CloseButton = Hidden(collection.transform, "CloseButton", collection.CloseStack);
            collection.UnlockSlammerButton = Hidden(collection.transform, "UnlockSlammerButton", collection.UnlockSlammer);

            // The unlock button shows the set's progress.
            collection.StackProgressText = Child<Text>(collection.UnlockSlammerButton.transform, "StackProgressText");
            collection.CapNameText = CapText(collection.transform, "CapNameText");
            collection.CapCreditText = CapText(collection.transform, "CapCreditText");

            // The taps on the open stack's caps and slammer.
            Transform taps = Child<CapTaps>(collection.transform, "CapTaps").transform;
            for (int i = 0; i < CapCount; i++)
            {
                int cap = i;
                Child<Button>(taps, "TapCap" + i).onClick.AddListener(() => collection.SelectPog(cap));
            }
            Child<Button>(taps, "TapSlammer").onClick.AddListener(collection.SelectSlammer);

            Child<TierUIController>(root, "TierUIController").TierLogoImages = new Sprite[PageCount];
            // No set's artist is known: the credit under a cap stays blank.
            Child<PogsArtistData>(root, "PogsArtistData");
            Child<MeshRenderer>(collection.transform, "CollectionBackground").gameObject.AddComponent<CollectionBackgroundController>();
            // Found by tag by each stack (CapsStackController).
            Child<Image>(collection.transform, "DarkScreen").gameObject.tagValue = "DarkScreen";
            Panel(collection.transform, "CollectionCapsUI").gameObject.tagValue = "CollectionCapsUI";
        }

        // The stack's animator triggers, its caps (each with its spots in the closed and the fanned
        // stack) and their count labels. The prefabs outlive a scene, so this is done once.
        private static PogStack Stack(PogStack stack, GameObject numberOfCaps)
        {
            CapsStackController caps = stack.GetComponent<CapsStackController>();
            if (caps.UICaps.Length > 0)
            {
                return stack;
            }
            caps.NumberOfCapsPrefab = numberOfCaps;
            caps.UICaps = Enumerable.Range(0, CapCount).Select(i => new CapsStackController.UICap
            {
                Cap = Panel(stack.transform, "Cap" + i).gameObject,
                Init = Panel(stack.transform, "CapInit" + i),
                Aim = Panel(stack.transform, "CapAim" + i),
                Order = i
            }).ToArray();

            // The counters sit on the stack's UI, hidden until the stack has a set; the count of new
            // caps sits in its group.
            PogStackUI ui = stack.GetComponent<PogStackUI>();
            stack.StackUI.gameObject.SetActive(false);
            ui.StatusText.transform.SetParent(stack.StackUI, false);
            ui.NotificationGroup.transform.SetParent(stack.StackUI, false);
            ui.NotificationText.transform.SetParent(ui.NotificationGroup.transform, false);

            // The Animator controller is an engine asset that is not here: each trigger enters a
            // state whose clip's events come when it ends (instant ones at the next frame).
            Animator animator = stack.GetComponent<Animator>();
            Clip(animator, stack.INSTANT_EXPAND_STACK_TRIGGER, 0f, "EnableNumberCapsUI", "AnimationNotBusy");
            Clip(animator, stack.INSTANT_CLOSE_STACK_TRIGGER, 0f, "DisableNumberCapsUI", "AnimationNotBusy");
            Clip(animator, stack.INSTANT_HIDE_STACK_TRIGGER, 0f, "AnimationNotBusy");
            Clip(animator, stack.INSTANT_SHOW_STACK_TRIGGER, 0f, "AnimationNotBusy");
            Clip(animator, stack.EXPAND_STACK_TRIGGER = "FanOut", ClipLength, "EnableNumberCapsUI", "AnimationNotBusy");
            Clip(animator, stack.CLOSE_STACK_TRIGGER = "FanIn", ClipLength, "DisableNumberCapsUI", "AnimationNotBusy");
            Clip(animator, stack.HIDE_STACK_TRIGGER = "Hide", ClipLength, "AnimationNotBusy");
            Clip(animator, stack.SHOW_STACK_TRIGGER = "Show", ClipLength, "AnimationNotBusy");
            Clip(animator, stack.ZOOM_IN_TRIGGER = "ZoomIn", ClipLength, "IsZoomingIn", "AnimationNotBusy");
            Clip(animator, stack.ZOOM_OUT_TRIGGER = "ZoomOut", ClipLength, "IsZoomingOut", "AnimationNotBusy");
            Clip(animator, stack.SLAMMER_ZOOM_IN_TRIGGER = "SlammerZoomIn", ClipLength, "SlammerIsZoomingIn", "AnimationNotBusy");
            Clip(animator, stack.SLAMMER_ZOOM_OUT_TRIGGER = "SlammerZoomOut", ClipLength, "SlammerIsZoomingOut", "AnimationNotBusy");
            Clip(animator, stack.UNLOCK_SLAMMER_TRIGGER = "UnlockSlammer", ClipLength, "UnlockSlammerAnimEvent", "AnimationNotBusy");
            Clip(animator, "EquipSlammer", ClipLength, "AnimationNotBusy");
            return stack;
        }

        private static void Clip(Animator animator, string trigger, float length, params string[] events)
        {
            animator.AddState(trigger, new ClipEvents { Length = length, Events = events });
        }

        // A pager with its three page slots.
        private static PageController Pager(Transform parent, string name)
        {
            PageController pager = Child<PageController>(parent, name);
            pager.Pages = Enumerable.Range(0, 3).Select(i => Panel(pager.transform, "Page" + i)).ToArray();
            return pager;
        }

        private static Transform Point(Transform parent, string name, Vector3 localPosition)
        {
            Transform point = Panel(parent, name);
            point.localPosition = localPosition;
            return point;
        }

        // A zoomed cap's text, which its Animator's states show and hide.
        private static Text CapText(Transform parent, string name)
        {
            Text text = Child<Text>(parent, name);
            Animator animator = text.gameObject.AddComponent<Animator>();
            animator.AddState("Show", new Shown { Show = true });
            animator.AddState("Hide", new Shown { Show = false });
            text.gameObject.SetActive(false);
            return text;
        }

        private static GameObject Hidden(Transform parent, string name, UnityAction action)
        {
            Button button = Child<Button>(parent, name);
            button.onClick.AddListener(action);
            button.gameObject.SetActive(false);
            return button.gameObject;
        }

        // Stands in for the taps on the open stack's caps and slammer (PogStack.GetSelectedPog and
        // GetSelectedSlammer): a button for each cap of the open set and one for its slammer, shown
        // in the Collection space while the controller takes such a tap.
        public class CapTaps : MonoBehaviour
        {
            private void Update()
            {
                CollectionController collection = CollectionController.Instance;
                PogStack stack = collection.IsEnabled && collection.ShouldHandleInputUpdate && collection.CanSelectSlammer
                    ? collection.capPageController.GetCurrentPageItems()[0] : null;
                List<string> caps = stack != null ? stack.GetSetData().Pogs : null;
                for (int i = 0; i < CapCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(caps != null && i < caps.Count);
                }
                transform.GetChild(CapCount).gameObject.SetActive(stack != null && stack.IsSlammerUnlocked());
            }
        }

        // Stands in for the clip that shows or hides the animated object.
        public class Shown : StateMachineBehaviour
        {
            public bool Show;

            public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                animator.gameObject.SetActive(Show);
            }
        }

        // Stands in for a stack's animation clip events, which Unity keeps in the clip asset: entering
        // the state calls each named method on the stack's scripts once the clip has played, then
        // enters the Next state, if any, as the controller's transition would. The controller runs
        // the clip, so a stack left on a hidden page (ExitCollection) still ends it.
        public class ClipEvents : StateMachineBehaviour
        {
            public float Length;
            public string[] Events;
            public string Next;

            public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                CollectionController.Instance.StartCoroutine(Play(animator));
            }

            private IEnumerator Play(Animator animator)
            {
                yield return new WaitForSeconds(Length);
                foreach (string name in Events)
                {
                    foreach (MonoBehaviour script in animator.GetComponentsInChildren<MonoBehaviour>(true).Where(script => script.gameObject == animator.gameObject))
                    {
                        MethodInfo method = script.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                        if (method != null)
                        {
                            method.Invoke(script, null);
                        }
                    }
                }
                if (Next != null)
                {
                    animator.SetTrigger(Next);
                }
            }
        }
    }
}
