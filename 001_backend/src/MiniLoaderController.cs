/*
 * Spawns and removes loading indicators from a controller that survives scene loads.
 * latestSpawnedMiniLoader records which kind of loader was spawned last, and
 * HandleDestroyMiniLoader destroys that kind. Spawn positions come from the main camera's
 * position, taken in Start, combined with serialized offsets. SceneManager events are attached by
 * AttachEventListener and detached on destroy, and a MainScene load spawns the in-game loader.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniLoaderController : MonoBehaviour {

    public Transform miniLoaderPrefab;
    public Transform inGameLoaderPrefab;
    Vector3 miniLoaderPos = Vector3.zero;
    Transform miniLoader;
    Transform inGameLoader;
    static MiniLoaderController instance;
    [SerializeField] private float miniLoaderXPosition;
    [SerializeField] private float miniLoaderYPosition;
    [SerializeField] private float miniLoaderZPosition;
    /// <summary>
    /// Holds "AppLoader", "InGameLoader" or empty. Empty means nothing has been spawned yet.
    /// </summary>
    string latestSpawnedMiniLoader = string.Empty;

    public static MiniLoaderController Instance { 
        get { return instance; } 
    }

    void Awake () {
        instance = this;

        // Keeps the controller alive across scene loads, so its loaders and listeners outlive the
        // scene that created it.
        DontDestroyOnLoad(this);          
    }                

    // Use this for initialization
    void Start () {
        // Read once in Start. A spawn that happens before Start places the loader at the origin.
        miniLoaderPos = Camera.main.transform.position;
	}

    /// <summary>
    /// Only a MainScene load does any work here; the other cases just log.
    /// </summary>
    void handleLoadNewScene (SceneManager.SceneToLoad sceneName) {
        switch(sceneName) {
            case SceneManager.SceneToLoad.WelcomeScene:
                Debug.Log("<color=white>HANDLE LOADING MAINSCENE</color>");
                break;
            case SceneManager.SceneToLoad.MainScene:
                SpawnInGameLoader();
                Debug.Log("<color=white>HANDLE LOADING MAINSCENE</color>");
                break;
            case SceneManager.SceneToLoad.Gameplay:                        
                Debug.Log("<color=white>HANDLE LOADING GAMEPLAYSCENE</color>");
                break;
        }  
    }

    public void HandleDestroyMiniLoader () {
        // Only the loader of the last-spawned kind is destroyed. The other reference, if any, is
        // left alone.
        switch(latestSpawnedMiniLoader) {
            case "AppLoader":
                if(miniLoader != null) {
                    StartCoroutine(destroyMiniLoader(miniLoader.gameObject, 0f));
                }
                break;
            case "InGameLoader":
                if(inGameLoader != null) {
                    StartCoroutine(destroyMiniLoader(inGameLoader.gameObject, 0f));
                }
                break;
            default:
                Debug.Log("<color=yellow>No need to clean mini loader</color>");
                break;
        }
    }

    IEnumerator destroyMiniLoader (GameObject obj, float delay = 0f) {    
        yield return new WaitForSeconds(delay);
        Destroy(obj);
    }

    public string GetLastSpawnMiniLoaderName () {        
        return latestSpawnedMiniLoader;
    }

    public void SpawnMiniLoader (bool specialSpawn = false) {
        // The previous app loader is destroyed before a new one is spawned, so at most one is
        // referenced at a time.
        if(latestSpawnedMiniLoader != string.Empty) {
            if(miniLoader != null) {
                Destroy(miniLoader.gameObject);
            }
        }

        // Applied to a copy on every call; for example, an offset of 10 always gives camera z
        // plus 10.
        Vector3 spawnPos = miniLoaderPos;
        spawnPos.z += miniLoaderZPosition;
        miniLoader = Instantiate(miniLoaderPrefab, spawnPos, Quaternion.identity) as Transform;
        miniLoader.name = "AppLoader";
        latestSpawnedMiniLoader = miniLoader.name;

        // A special spawn stays tied to the current scene. handleGameStart uses this mode.
        if(!specialSpawn) {
            DontDestroyOnLoad(miniLoader);
        }
    }

    public void SpawnInGameLoader (bool specialSpawn = false) {
        if(latestSpawnedMiniLoader != string.Empty) {
            if(inGameLoader != null) {
                Destroy(inGameLoader.gameObject);
            }
        }

        inGameLoader = Instantiate(inGameLoaderPrefab, miniLoaderPos, Quaternion.identity) as Transform;
        inGameLoader.name = "InGameLoader";

        // The camera-based spawn position is replaced by the absolute serialized x, y and z, so
        // the camera position does not affect where the in-game loader ends up.
        Vector3 position = inGameLoader.transform.position;
        position.x = miniLoaderXPosition;
        position.y = miniLoaderYPosition;
        position.z = miniLoaderZPosition;
        inGameLoader.transform.position = position;

        latestSpawnedMiniLoader = inGameLoader.name;

        if(!specialSpawn) {
            DontDestroyOnLoad(inGameLoader);
        }
    }

    public void AttachGameStartEventListener () {
        Main.Instance.GameStart += handleGameStart;
    }

    public void handleGameStart () {
        SpawnMiniLoader(true);
    }

    /// <summary>
    /// Must run after SceneManager exists. Until then, scene loads spawn and destroy nothing here.
    /// </summary>
    public void AttachEventListener () {
        SceneManager.Instance.LoadNewScene += handleLoadNewScene;
        SceneManager.Instance.DestroyMiniLoader += HandleDestroyMiniLoader;
    }

    public void DettachEventListener () {
        SceneManager.Instance.LoadNewScene -= handleLoadNewScene;
        SceneManager.Instance.DestroyMiniLoader -= HandleDestroyMiniLoader;
    }

    void OnDestroy () {
        DettachEventListener();
    }
}
