/*
 * Loads the gameplay scene, through the project's SceneManager singleton when present or through
 * Unity's by name otherwise, then starts a solo game. Separately, it instantiates and
 * network-spawns the three gameplay system prefabs.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GameplayLoader : MonoBehaviour {
    public static GameplayLoader Instance;

    public PogsManager PogsManagerPrefab;
    public PogsSpawner PogsSpawnerPrefab;
    public PogSlammer PogSlammerPrefab;

    public string GameplaySceneName = "Gameplay";

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        // SceneManager here is the project's class, not Unity's.
        if (SceneManager.Instance != null)
        {
            SceneManager.Instance.LoadScene(SceneManager.SceneToLoad.Gameplay, true);
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(GameplaySceneName);
        }

        SpaceController.Instance.StartSoloGame();
    }

    public void SpawnGameplaySystems()
    {
        var pogsManager = Instantiate(PogsManagerPrefab);
        var pogsSpawner = Instantiate(PogsSpawnerPrefab);
        var pogSlammer = Instantiate(PogSlammerPrefab);

        // Spawning after instantiation replicates each object to clients, so this needs an active
        // server.
        NetworkServer.Spawn(pogsManager.gameObject);
        NetworkServer.Spawn(pogsSpawner.gameObject);
        NetworkServer.Spawn(pogSlammer.gameObject);
    }
}
