// The start: a builder for each scene the code loads by name, creating the scene's root objects
// with the project's classes and the inspector values the code leaves to the scene.
using System.Collections.Generic;
using System.Linq;
using backend;
using UnityEngine;

namespace Player
{
    public static class Scenes
    {
        private static readonly string[] Sounds =
        {
            "ButtonClick", "LevelUp", "ClearedStackClearedIn", "ClearedStackCoinBonus",
            "ClearedStackDollarBillCollected", "ClearedStackDollarBillFlyUp"
        };

        public static void Register(string host, int port)
        {
            Dictionary<string, GameObject> prefabs = Prefabs.Load();
            Engine.RegisterScene("LoaderScene", () => LoaderScene(host, port, prefabs));
            Engine.RegisterScene("WelcomeScene", WelcomeScene);
            Engine.RegisterScene("MainScene", MainScene);
            Engine.RegisterScene("Gameplay", Gameplay);
        }

        private static void LoaderScene(string host, int port, Dictionary<string, GameObject> prefabs)
        {
            Camera();
            // BackendService wakes first: it sets the local data paths the others use.
            GameObject game = new GameObject("Game");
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
            game.AddComponent<DontDestroyOnLoad>();
            new GameObject("Main").AddComponent<Main>();
            SceneManager scenes = new GameObject("SceneManager").AddComponent<SceneManager>();
            scenes.CoverUpLoaderPrefab = prefabs["CoverUpLoader"];
            scenes.CoverUpLoaderCameraPrefab = prefabs["CoverUpLoaderCamera"].GetComponent<Camera>();
            new GameObject("PopupManager").AddComponent<PopupManager>().popupPrefabs = prefabs.Values
                .Where(p => p.GetComponent<BasePopup>() != null).Select(p => (RectTransform)p.transform).ToArray();
            new GameObject("MiniLoaderController").AddComponent<MiniLoaderController>();
            new GameObject("DDNAManager").AddComponent<DDNAManager>();
            new GameObject("AppsFlyerManager").AddComponent<AppsFlyerManager>();
            new GameObject("ATManager").AddComponent<ATManager>();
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
        private static void MainScene()
        {
            Camera();
            Transform root = new GameObject("MultiplayerScene").AddComponent<MultiplayerScene>().transform;
            Child<MainScene>(root);
            Child<SpaceManager>(root);
            Child<SpaceController>(root);
            Child<MatchFinder>(root);
            Child<GameRestart>(root);
            Child<GameplayLoader>(root);
            Child<CoinsManager>(root);
            Child<CouponsManager>(root);
        }

        private static void Gameplay()
        {
            Camera();
            new GameObject("NetworkManager").AddComponent<UnityEngine.Networking.NetworkManager>();
        }

        private static T Child<T>(Transform parent) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        private static void Camera()
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tagValue = "MainCamera";
            camera.AddComponent<Camera>();
        }
    }
}
