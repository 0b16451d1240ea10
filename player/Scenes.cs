// The start: a builder for each scene the code loads by name, creating the scene's root objects
// with the project's classes and the inspector values the code leaves to the scene.
using System.Collections.Generic;
using System.Linq;
using backend;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Builds the objects of each scene the code loads by name, with one builder registered per
    /// scene. Register loads the prefabs once and hands the same dictionary to every builder, so
    /// any edit to a prefab component stays in place for every later load. LoaderScene creates the
    /// Game object with the backend, the managers and sound. MainScene builds the MultiplayerScene
    /// tree and then calls the per-feature builders. Gameplay adds the network manager and the
    /// match settings. Child, Panel and Set are helpers that the other builders share.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These are registered as sounds with names only and no clips.
        /// </summary>
        private static readonly string[] Sounds =
        {
            "ButtonClick", "LevelUp", "ClearedStackClearedIn", "ClearedStackClearedOut", "ClearedStackYellowBar",
            "ClearedStackCoinBonus18", "ClearedStackCoinBonus30", "ClearedStackCoinBonus35", "ClearedStackCoinBonus40",
            "ClearedStackCoinBonus45", "ClearedStackCoinBonus55", "ClearedStackCoinCollected30",
            "ClearedStackCoinCollected110", "ClearedStackDollarBillAppear", "ClearedStackDollarBillCollected",
            "ClearedStackDollarBillFlyUp", "PogsSlideShort", "PogsSlideClose"
        };

        public static void Register(string host, int port)
        {
            // The prefabs are built once per process. Every builder below closes over this same
            // dictionary, so edits made on one load are still there on the next.
            Dictionary<string, GameObject> prefabs = Prefabs.Load();
            // These prefab builders run before any scene is registered, so every scene sees the
            // prefabs as they leave these builders.
            Trophy.Build(prefabs);
            Social.Prefabs(prefabs);
            Battle.Build(prefabs);
            Engine.RegisterScene("LoaderScene", () => LoaderScene(host, port, prefabs));
            Engine.RegisterScene("WelcomeScene", WelcomeScene);
            Engine.RegisterScene("MainScene", () => MainScene(prefabs));
            Engine.RegisterScene("Gameplay", () => Gameplay(prefabs));
        }

        private static void LoaderScene(string host, int port, Dictionary<string, GameObject> prefabs)
        {
            Camera();
            // BackendService wakes first: it sets the local data paths the others use.
            GameObject game = new GameObject("Game");
            // The host and port given on the command line replace the backend's production server
            // settings.
            BackendService backend = game.AddComponent<BackendService>();
            backend.ServerURLProduction = host;
            backend.ServerPortProduction = port;
            game.AddComponent<UserManager>();
            game.AddComponent<NotificationHandler>();
            game.AddComponent<ServerPing>();
            game.AddComponent<AssetBundleLoader>();
            game.AddComponent<AssetBundleManager>();
            // The sounds the code plays by name, with no clips: audio is silent here.
            SoundManager sound = game.AddComponent<SoundManager>();
            sound.sourcesPool = new List<AudioSource> { game.AddComponent<AudioSource>() };
            sound.sounds = Sounds.Select(name => new SoundManager.Sound { name = name }).ToList();
            // Played escalating, which steps through its clips.
            sound.sounds.Add(new SoundManager.Sound { name = "CoinCollect", clips = new AudioClip[1] });
            game.AddComponent<DontDestroyOnLoad>();
            new GameObject("Main").AddComponent<Main>();
            SceneManager scenes = new GameObject("SceneManager").AddComponent<SceneManager>();
            scenes.CoverUpLoaderPrefab = prefabs["CoverUpLoader"];
            scenes.CoverUpLoaderCameraPrefab = prefabs["CoverUpLoaderCamera"].GetComponent<Camera>();
            // Every prefab whose root has a BasePopup becomes a popup prefab. The cast needs the
            // root's transform to be a RectTransform.
            new GameObject("PopupManager").AddComponent<PopupManager>().popupPrefabs = prefabs.Values
                .Where(p => p.GetComponent<BasePopup>() != null).Select(p => (RectTransform)p.transform).ToArray();
            Start.LoaderScene(game, prefabs);
            new GameObject("MiniLoaderController").AddComponent<MiniLoaderController>();
            new GameObject("DDNAManager").AddComponent<DDNAManager>();
            new GameObject("AppsFlyerManager").AddComponent<AppsFlyerManager>();
            new GameObject("ATManager").AddComponent<ATManager>();
            MainScreen.Share();
            // A restart keeps the store object (SceneManager.keepObjects), so it is made once.
            if (IAPManager.Instance == null)
            {
                GameObject store = new GameObject("IAPUtil");
                store.AddComponent<IAPManager>();
                store.AddComponent<DontDestroyOnLoad>();
            }
            new GameObject("StartUp").AddComponent<StartUp>();
        }

        private static void WelcomeScene()
        {
            Camera();
            new GameObject("WelcomeScene").AddComponent<WelcomeScene>();
        }

        // The main scene's objects sit under MultiplayerScene, which keeps them across the
        // Gameplay loads.
        private static void MainScene(Dictionary<string, GameObject> prefabs)
        {
            Transform root = new GameObject("MultiplayerScene").AddComponent<MultiplayerScene>().transform;
            // Putting the camera under the root makes camera.transform.parent the root, so the
            // camera spots that Spaces creates are also children of MultiplayerScene.
            Camera().transform.SetParent(root, false);
            Child<MainScene>(root);
            // SpaceManager and SpaceController are created here so that Spaces can wire the space
            // events to the controller.
            Spaces(Child<SpaceManager>(root), Child<SpaceController>(root));
            Child<MatchFinder>(root);
            Child<GameRestart>(root);
            GameplayLoader loader = Child<GameplayLoader>(root);
            // The loader keeps the components of the shared prefabs, and the lines after this one
            // edit those same components, so every Gameplay load uses these values.
            loader.PogsManagerPrefab = prefabs["PogsManager"].GetComponent<PogsManager>();
            loader.PogsSpawnerPrefab = prefabs["PogsSpawner"].GetComponent<PogsSpawner>();
            loader.PogSlammerPrefab = prefabs["PogSlammer"].GetComponent<PogSlammer>();
            PogsManager manager = loader.PogsManagerPrefab;
            // CoinsController is whatever CoinsCalculator sits on the PogsManager prefab itself.
            manager.CoinsController = manager.GetComponent<CoinsCalculator>();
            manager.PogPrefab = prefabs["Pog"].GetComponent<PogBehaviour>();
            manager.SlammerPrefab = prefabs["Slammer"].GetComponent<SlammerBehaviour>();
            loader.PogSlammerPrefab.MaxDistanceFromStack = 1f;
            loader.PogSlammerPrefab.SlamStrength = 1f;
            // The tutorial's hand slams the middle of the stack; PlayDemoSlam shows it.
            loader.PogSlammerPrefab.DemoHand.SlamStrength = 1f;
            loader.PogSlammerPrefab.DemoHand.gameObject.SetActive(false);
            Child<CoinsManager>(root);
            Child<CouponsManager>(root);
            Child<ClearStackManager>(root).ClearStackAnimPrefab = RewardRig(prefabs["RewardCoinManager"]);
            // The tutorial's Animator controller is an engine asset that is not here: starting
            // solo play enters the state after the tutorial.
            Child<TutorialManager>(root).gameObject.AddComponent<Animator>()
                .AddState("StartSinglePlayer", new SetTutorialComplete { ToSet = true }, new SetTutorialCheckPoint { CheckPoint = "OnboardingFinished" });
            Child<PogsDatabase>(root);
            // Each cap keeps its rarity at least this often (percent), else drops one or two.
            Child<SingleplayerStackData>(root).ChanceData = new float[] { 100, 100, 90, 90, 80, 80, 70 };
            Child<MultiplayerStackData>(root);
            Child<TipsSetting>(root);
            Child<RewardPacksManager>(root);
            Collection.Build(root, prefabs);
            MainScreen.Build(root);
            Social.Build(root);
            Kiosk.Build(root, prefabs);
            Battle.Scene(root, prefabs);
            // Match.Build must come last, because it looks up TutorialManager, the Multi space and
            // the main camera's CameraMovement with its Multi and Clear1 locations, all of which
            // are created above.
            Match.Build(root, prefabs);
        }

        // Each space's camera spot looks down at the table from above its own place; the stack stands
        // at the origin under Solo's.
        private static readonly string[] SpaceIds = { "Collection", "Kiosk", "Solo", "Streets", "Trophy" };

        private static void Spaces(SpaceManager spaces, SpaceController controller)
        {
            // UnityEngine.Camera.main finds the camera made by Camera() through its MainCamera
            // tag.
            CameraMovement camera = UnityEngine.Camera.main.gameObject.AddComponent<CameraMovement>();
            camera.DefaultLocation = "Solo";
            camera.DefaultTransitionCurve = new CameraMovement.TransitionCurve { Id = "Default", Speed = 1f, Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f) };
            // There are eleven locations, and the index counts across the whole list. The x
            // position is (index - 2) * 20, except for Solo and Clear ids, which sit at 0. That
            // gives Collection -40, Kiosk -20, Streets 20, Trophy 40, Multi 60 and Loot 160.
            // Match.Build later moves Multi to 0.
            camera.CameraLocations = SpaceIds.Concat(new[] { "Multi", "Clear1", "Clear2", "Clear3", "Clear4", "Loot" })
                .Select((id, i) => CameraLocation(camera.transform.parent, id, i)).ToArray();

            spaces.DefaultSpace = "Solo";
            // There are six spaces, with Multi at index 5. A space at an end has itself as its
            // neighbour on that side: Collection's left is Collection and Trophy's right is
            // Trophy. Multi has itself on both sides, so left and right moves never lead to it.
            spaces.Spaces = SpaceIds.Concat(new[] { "Multi" }).Select((id, i) => new SpaceManager.Space
            {
                SpaceId = id,
                CameraId = id,
                LeftSpace = i > 0 && i < SpaceIds.Length ? SpaceIds[i - 1] : id,
                RightSpace = i < SpaceIds.Length - 1 ? SpaceIds[i + 1] : id,
                OnEnterSpace = new UnityEngine.Events.UnityEvent(),
                OnExitSpace = new UnityEngine.Events.UnityEvent(),
                OnCameraStop = new UnityEngine.Events.UnityEvent()
            }).ToArray();
            SpaceManager.Space streets = spaces.Spaces.First(space => space.SpaceId == "Streets");
            streets.OnEnterSpace.AddListener(controller.ShowChallengePopup);
            streets.OnExitSpace.AddListener(controller.HideChallengePopup);
            // CollectionController wakes after this builder, so its actions are found when the events come.
            SpaceManager.Space collection = spaces.Spaces.First(space => space.SpaceId == "Collection");
            collection.OnEnterSpace.AddListener(() => CollectionController.Instance.EnterCollection());
            collection.OnExitSpace.AddListener(() => CollectionController.Instance.ExitCollection());
            SpaceManager.Space trophy = spaces.Spaces.First(space => space.SpaceId == "Trophy");
            trophy.OnEnterSpace.AddListener(controller.ShowTrophySpacePopup);
            trophy.OnExitSpace.AddListener(controller.HideTrophySpacePopup);
        }

        private static CameraMovement.CameraLocation CameraLocation(Transform parent, string id, int index)
        {
            // Each spot camera is disabled, so it renders nothing and only its transform is used
            // as a camera position.
            Camera spot = Child<Camera>(parent);
            spot.name = id + "Camera";
            spot.enabled = false;
            spot.transform.position = new Vector3(id == "Solo" || id.StartsWith("Clear") ? 0f : (index - 2) * 20f, 10f, 0f);
            // A pitch of 90 degrees turns the spot's forward axis straight down onto the table.
            spot.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            return new CameraMovement.CameraLocation
            {
                Id = id,
                Location = spot.transform,
                Transitions = new CameraMovement.Transition[0],
                OnStartTransitionIn = new UnityEngine.Events.UnityEvent(),
                OnFinishTransitionIn = new UnityEngine.Events.UnityEvent(),
                OnStartTransitionOut = new UnityEngine.Events.UnityEvent(),
                OnFinishTransitionOut = new UnityEngine.Events.UnityEvent()
            };
        }

        // The stack-clear reward: coins drop on one spot, fly to the coin counter and are counted.
        private static RewardCoinManager RewardRig(GameObject prefab)
        {
            RewardCoinManager rig = prefab.GetComponent<RewardCoinManager>();
            // Amount sets the pace, a coin each SpawnTime / Amount seconds.
            rig.SpawnTime = rig.CoinFlyOutTime = rig.CoinSequenceDuration = rig.CouponFlyOutTime = 1f;
            rig.Amount = 50;
            rig.DistaceToCam = 5f;
            rig.FlyOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            // There is a single drop spot, the prefab's CoinSpot child. If that child is absent,
            // Find returns null and reading gameObject throws.
            rig.posAndProb = new[]
            {
                new RewardCoinManager.PosAndProbability { pos = prefab.transform.Find("CoinSpot").gameObject, probability = new float[] { 10, 10 } }
            };
            return rig;
        }

        private static void Gameplay(Dictionary<string, GameObject> prefabs)
        {
            new GameObject("NetworkManager").AddComponent<UnityEngine.Networking.NetworkManager>().playerPrefab = prefabs["NetworkPogPlayer"];
            // Match.Gameplay finds this object with FindObjectsOfType and copies its Solo entry
            // into Multi, so it has to run after this object exists.
            new GameObject("MatchSettingsData").AddComponent<MatchSettingsData>().Settings = new[]
            {
                new PogsManager.MatchSettings
                {
                    Name = "Solo",
                    MinPogBoostForce = new Vector3(-1f, 2f, -1f),
                    MaxPogBoostForce = new Vector3(1f, 4f, 1f),
                    MinPogBoostTorque = 1f,
                    MaxPogBoostTorque = 5f,
                    ExtraMassOnPogBoost = 1f,
                    FlippedPogsLocations = new[] { new Vector3(2f, 0f, 0f) }
                }
            };
            Match.Gameplay();
        }

        // The builders' helpers: an object under the parent, named after its component unless named.
        internal static T Child<T>(Transform parent, string name = null) where T : Component
        {
            // Without a name, the object is named after the component type, so
            // Child<MainScene>(root) makes an object named MainScene.
            return Panel(parent, name ?? typeof(T).Name).gameObject.AddComponent<T>();
        }

        internal static RectTransform Panel(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        // Serialized fields the code keeps private, set as the scene file would.
        internal static void Set(object target, string field, object value)
        {
            // The walk goes from the most derived type up the base types, with DeclaredOnly set.
            // This finds private fields declared on a base class, which GetField on the derived
            // type does not return. The first match wins.
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            // If no class in the chain declares the field, the build stops with
            // MissingFieldException instead of leaving the value unset.
            throw new System.MissingFieldException(target.GetType().Name, field);
        }

        private static Camera Camera()
        {
            GameObject camera = new GameObject("Main Camera");
            // The MainCamera tag is what lets Camera.main return this camera.
            camera.tagValue = "MainCamera";
            return camera.AddComponent<Camera>();
        }
    }
}
