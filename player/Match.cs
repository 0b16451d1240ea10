// The start: the two-player match's scene objects, which Unity keeps in the main and gameplay
// scenes: the match record (GameplayStats), the coin toss, the slam banner, the taunt chat with its
// bubbles, the result popup's inspector values, the Multi camera over the stack and the tutorial
// state that turns the computer opponent on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Player.Scenes;

namespace Player
{
    public static class Match
    {
        // The slam banner's rules, best first: trigger, text, and the least caps, or a full stack,
        // cleared stack or miss.
        private static readonly GratificationManager.Gratification[] Banners =
        {
            new GratificationManager.Gratification { MaxCapsFlipped = 100, FullStackFlipped = true, CurrentPlayerTrigger = "FullStack", OpponentTrigger = "OpponentFullStack" },
            new GratificationManager.Gratification { MaxCapsFlipped = 100, ClearedStack = true, CurrentPlayerTrigger = "StackCleared", OpponentTrigger = "OpponentStackCleared" },
            new GratificationManager.Gratification { MinCapsFlipped = 3, MaxCapsFlipped = 100, CurrentPlayerTrigger = "GreatSlam", OpponentTrigger = "OpponentGreatSlam" },
            new GratificationManager.Gratification { MinCapsFlipped = 1, MaxCapsFlipped = 100, CurrentPlayerTrigger = "NiceSlam", OpponentTrigger = "OpponentNiceSlam" },
            new GratificationManager.Gratification { Missed = true, CurrentPlayerTrigger = "Missed", OpponentTrigger = "OpponentMissed" }
        };

        private static readonly Dictionary<string, string> BannerTexts = new Dictionary<string, string>
        {
            { "FullStack", "Full stack!" }, { "StackCleared", "Stack cleared!" }, { "GreatSlam", "Great slam!" },
            { "NiceSlam", "Nice slam!" }, { "Missed", "Missed!" }
        };

        public static void Build(Transform root, Dictionary<string, GameObject> prefabs)
        {
            Child<GameplayStats>(root);
            Child<TauntManager>(root);
            // The tutorial's battle step (ChallengePopup's ReadyForAIMatch) turns the computer on.
            root.GetComponentInChildren<TutorialManager>().GetComponent<Animator>().AddState("OnboardingBattleTrue", new EnableAIOpponent());

            // The prefabs are set once, though the main scene may load again.
            if (prefabs["PogsManager"].GetComponent<GratificationManager>() == null)
            {
                prefabs["PogsManager"].AddComponent<GratificationManager>().gratifications = Banners.ToList();
                ResultPopup(prefabs["ResultPopup"]);
            }
            CoinToss(root);

            // The match is played from above the stack, and the coin lands beside it.
            CameraMovement camera = UnityEngine.Camera.main.GetComponent<CameraMovement>();
            CameraMovement.CameraLocation multi = camera.CameraLocations.First(location => location.Id == "Multi");
            multi.Location.position = new Vector3(0f, 10f, 0f);
            CameraMovement.CameraLocation coin = camera.CameraLocations.First(location => location.Id == "Clear1");
            camera.CameraLocations = camera.CameraLocations.Concat(new[] { new CameraMovement.CameraLocation
            {
                Id = "MultiCoin",
                Location = coin.Location,
                Transitions = new CameraMovement.Transition[0],
                OnStartTransitionIn = new UnityEngine.Events.UnityEvent(),
                OnFinishTransitionIn = new UnityEngine.Events.UnityEvent(),
                OnStartTransitionOut = new UnityEngine.Events.UnityEvent(),
                OnFinishTransitionOut = new UnityEngine.Events.UnityEvent()
            } }).ToArray();

            Transform ui = root.Find("MainSceneUI");
            GratificationMessage banner = Child<GratificationMessage>(ui, "GratificationMessage");
            Animator animator = banner.gameObject.AddComponent<Animator>();
            Text bannerText = Child<Text>(banner.transform, "GratificationText");
            foreach (KeyValuePair<string, string> text in BannerTexts)
            {
                animator.AddState(text.Key, new Banner { Label = bannerText, Text = text.Value });
            }
            Chat(ui, root.GetComponentInChildren<SpaceManager>().Spaces.First(space => space.SpaceId == "Multi"));
        }

        // The computer plays on the settings of a match of two: each player's caps won pile on
        // their own side of the stack.
        public static void Gameplay()
        {
            MatchSettingsData settings = UnityEngine.Object.FindObjectsOfType<MatchSettingsData>()[0];
            PogsManager.MatchSettings solo = settings.Settings.First(s => s.Name == "Solo");
            settings.Settings = settings.Settings.Concat(new[]
            {
                new PogsManager.MatchSettings
                {
                    Name = "Multi",
                    MinPogBoostForce = solo.MinPogBoostForce,
                    MaxPogBoostForce = solo.MaxPogBoostForce,
                    MinPogBoostTorque = solo.MinPogBoostTorque,
                    MaxPogBoostTorque = solo.MaxPogBoostTorque,
                    ExtraMassOnPogBoost = solo.ExtraMassOnPogBoost,
                    FlippedPogsLocations = new[] { new Vector3(-2f, 0f, 0f), new Vector3(2f, 0f, 0f) }
                }
            }).ToArray();
        }

        private static void ResultPopup(GameObject prefab)
        {
            ResultPopup popup = prefab.GetComponent<ResultPopup>();
            Set(popup, "AskForRematchString", "Rematch?");
            Set(popup, "OpponentLeftString", "Your opponent left.");
            Set(popup, "WaitingForOpponentString", "Waiting for your opponent...");
            Set(popup, "BuyCapsAndRematchString", "Buy caps and rematch?");
            Set(popup, "NotEnoughCapsForRematchString", "Not enough caps for a rematch.");
            Set(popup, "TutorialMatchFinishedString", "Well played!");
            Set(popup, "OpponentWaitToRematch", "Your opponent wants a rematch!");
            // Each cap won is a copy of the list's cell.
            foreach (string list in new[] { "playerCapController", "opponentCapController" })
            {
                RectTransform cell = Panel(prefab.transform.Find(list), "CapCell");
                cell.gameObject.AddComponent<RawImage>();
                Set(prefab.transform.Find(list).GetComponent<ResultPopupListController>(), "referenceContentObject", cell);
            }
        }

        // The coin: its renderer's second and third materials are the two players' faces.
        private static void CoinToss(Transform root)
        {
            CoinFlipController coin = Child<CoinFlipController>(root, "CoinFlip");
            coin.gameObject.AddComponent<Animator>();
            coin.Renderer = Child<MeshRenderer>(coin.transform, "Coin");
            Material blank = coin.Renderer.material;
            coin.Renderer.sharedMaterials = new[] { blank, new Material(blank), new Material(blank) };
            coin.Faces = new Material(blank);
        }

        // The taunt chat: the chat button opens the panel of the slammer's taunts; the bubbles show
        // the taunts sent and received. The button shows in the Multi space.
        private static void Chat(Transform ui, SpaceManager.Space multi)
        {
            Button button = Child<Button>(ui, "ChatButton");
            ChatButton chatButton = button.gameObject.AddComponent<ChatButton>();
            chatButton.BubbleImages = new[] { Child<Image>(button.transform, "ChatBubbleImage") };
            ChatPanel panel = Child<ChatPanel>(ui, "ChatPanel");
            panel.ChatButton = button;
            panel.TauntButtons = Enumerable.Range(0, 3).Select(i =>
            {
                Button taunt = Child<Button>(panel.transform, "TauntButton" + i);
                taunt.onClick.AddListener(() => panel.SendTaunt(i));
                return new ChatPanel.TauntButton
                {
                    button = taunt,
                    text = Child<Text>(taunt.transform, "TauntText" + i),
                    icon = Child<Image>(taunt.transform, "TauntIcon" + i),
                    background = Child<Image>(taunt.transform, "TauntBackground" + i),
                    id = i
                };
            }).ToArray();
            button.onClick.AddListener(panel.OnChatButtonClicked);
            panel.gameObject.SetActive(false);
            button.gameObject.SetActive(false);
            multi.OnEnterSpace.AddListener(() => button.gameObject.SetActive(true));
            multi.OnExitSpace.AddListener(() => button.gameObject.SetActive(false));

            foreach (string side in new[] { "Host", "Client" })
            {
                ChatBubble bubble = Child<ChatBubble>(ui, side + "Bubble");
                bubble.isClientBubble = side == "Client";
                bubble.BubbleObject = Panel(bubble.transform, side + "BubbleObject").gameObject;
                RectTransform message = Panel(bubble.BubbleObject.transform, side + "Message");
                bubble.MessageObjects = new[] { message.gameObject };
                bubble.Messages = new[] { Child<Text>(message, side + "TauntText") };
                bubble.Icons = new[] { Child<Image>(message, side + "TauntIcon") };
            }
        }

        // Stands in for the banner's clip: entering a trigger's state shows its text.
        public class Banner : StateMachineBehaviour
        {
            public Text Label;
            public string Text;

            public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                Label.text = Text;
            }
        }
    }
}
