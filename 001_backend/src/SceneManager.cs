/*
 * Drives scene changes and full-game resets through one persistent instance reached by the static
 * Instance. LoadScene picks the real target scene. loadSceneAsync then raises LoadNewScene, loads
 * the scene by its enum name, can wait for ShouldDestroyMiniLoader(true), raises DestroyMiniLoader
 * and removes the cover-up loader. Reset and RestartGame spawn the cover-up loader, reset network
 * state, destroy scene objects except a kept set and then load a new scene. The cover-up loader
 * and its camera live in static fields shared by the spawn, remove and IsCoverUpLoader helpers,
 * which keeps them out of those deletions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using backend;
using System;
using System.Linq;
using UnityEngine.SceneManagement;

public class SceneManager : MonoBehaviour
{
	public List<GameObject> DoNotDestroyObjects;
	public static SceneManager Instance;
	public enum SceneToLoad
	{
		LoaderScene,
		WelcomeScene,
		MainScene,
		Gameplay
	}

	public enum RestartReason
	{
		Unknown,
		Logout,
		GuestLinkWithFacebook,
		ChooseFacebookProgress,
		ChooseGuestProgress,
		DoubleLogin,
		ForceUpdate,
		MaintenanceMode,
		SessionTimeout,
		DisconnectedFromServer,
		ConnectionTimeout,
		CustomFatalError,
		ConnectionSevered,
		ServerShuttingDown
	}

	/// <summary>
	/// Set by ShouldDestroyMiniLoader. A special load polls it and sets it back to false once it is
	/// seen, so each special load needs its own true signal.
	/// </summary>
	private bool shouldDestroyMiniLoader;
	private bool newSceneLoaded;
	private GameObject currentCamera;
	public GameObject CoverUpLoaderPrefab;
	public Camera CoverUpLoaderCameraPrefab;
	private static GameObject coverUpLoader;
	private static Camera coverUpLoaderCamera;
	/// <summary>
	/// Objects whose GameObject name equals one of these strings survive Reset and RestartGame. The
	/// typeof entries give full type names, so the matching GameObjects must carry exactly those
	/// names.
	/// </summary>
	private string[] keepObjects = new string[] {typeof(DeltaDNA.DDNA).ToString(), typeof(DeltaDNA.IosNotifications).ToString(), typeof(DeltaDNA.AndroidNotifications).ToString(), typeof(NPBinding).ToString(), "IAPUtil"};

	public event Action<SceneToLoad> LoadNewScene;
	public event Action DestroyMiniLoader;

	public string CurrentScene { get; private set; }

	void Awake()
	{
		// Each Awake overwrites Instance, and DontDestroyOnLoad keeps this object alive across the
		// scene loads it starts.
		Instance = this;
		DontDestroyOnLoad(this);
	}

	public void ShouldDestroyMiniLoader(bool destroy)
	{
		shouldDestroyMiniLoader = destroy;
	}

	public void LoadScene(SceneToLoad sceneName, bool specialLoad = false)
	{
		// MainScene loads only for a logged-in account, after Google Play sign-in and achievement
		// and ads setup; otherwise WelcomeScene loads. Any other value except Gameplay,
		// LoaderScene included, also ends in WelcomeScene.
		if (sceneName == SceneToLoad.MainScene)
		{
			if (Main.Instance.AccountLogin)
			{
				signinGooglePlay();
				initAchievementManager();
				initAdsManager();
				Instance.StartCoroutine(Instance.loadSceneAsync(SceneToLoad.MainScene, specialLoad));
			}
			else
			{
				Instance.StartCoroutine(Instance.loadSceneAsync(SceneToLoad.WelcomeScene, specialLoad));
			}
		}
		else if (sceneName == SceneToLoad.Gameplay)
		{
			Instance.StartCoroutine(Instance.loadSceneAsync(SceneToLoad.Gameplay, specialLoad));
		}
		else
		{
			Instance.StartCoroutine(Instance.loadSceneAsync(SceneToLoad.WelcomeScene, specialLoad));
		}
	}

	private void initAchievementManager()
	{
		if(AchievementManager.GetInstance() == null)
		{
			AchievementManager.Init();
		}

		AchievementManager.GetInstance().LoadAchievementStatus();
	}

	private void initAdsManager()
	{
		if(AbstractAdsController.GetInstance() == null)
		{
			AdsController.Init();
		}
	}

	private void signinGooglePlay()
	{
		if(GooglePlayServiceManager.Getinstance() != null)
		{
			GooglePlayServiceManager.Getinstance().SignIn();
		}
	}

	/// <summary>
	/// Coroutine behind every LoadScene call. CurrentScene and LoadNewScene are updated before
	/// loading starts, so listeners see the new name while the old scene is still shown.
	/// </summary>
	IEnumerator loadSceneAsync(SceneToLoad sceneName, bool specialLoad = false)
	{
		// Only for main scene
		if (sceneName == SceneToLoad.MainScene) {
		}

		MiniLoaderController.Instance.AttachEventListener();
		Instance.CurrentScene = sceneName.ToString();

		if (Instance.LoadNewScene != null) {
			Instance.LoadNewScene(sceneName);
		}

		// Unity loads by name, so each SceneToLoad value must match a scene name in the build.
		AsyncOperation asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName.ToString());
		yield return asyncOp;

		if (specialLoad) {
			// A special load keeps the mini loader up and checks every half second until
			// ShouldDestroyMiniLoader(true) is called. Until that call arrives, this coroutine
			// does not continue.
			while(!shouldDestroyMiniLoader){
				yield return new WaitForSeconds(0.5f);
			}

			ShouldDestroyMiniLoader(false);
		}

		if (Instance.DestroyMiniLoader != null) {
			Instance.DestroyMiniLoader();
		}

		MiniLoaderController.Instance.DettachEventListener();
		// Clears a cover-up loader spawned by Reset. It does nothing when none exists.
		RemoveCoverUpLoader();
	}

	/// <summary>
	/// Destroys every active object except those in DoNotDestroyObjects and the cover-up loader
	/// with its children and camera.
	/// </summary>
	void deleteAllObjects()
	{
		GameObject[] gameObjs = FindObjectsOfType<GameObject>();
		List<GameObject> gameObjsList = new List<GameObject>(gameObjs);

		if(gameObjsList.Count == 0 || gameObjsList == null)
		{
			return;
		}

		// Remove from back or it will throw an exception
		for(int i = gameObjsList.Count - 1; i >= 0; i--)
		{
			if(DoNotDestroyObjects.Contains(gameObjsList[i]) || IsCoverUpLoader(gameObjsList[i]))
			{
				gameObjsList.RemoveAt(i);
			}
		}

		foreach(GameObject gameObj in gameObjsList)
		{
			Destroy(gameObj);
		}
	}

	public void Reset()
	{
		// The cover-up loader is spawned before anything is destroyed. It is removed only at the
		// end of the loadSceneAsync run that LoadScene starts below.
		SpawnCoverUpLoader();
		PogsSpawner.ClearTextureFromCache();

		// Kept objects are looked up by name and added by reference: only the first match per
		// name, and only if one is found.
		addObjectToDoNotDestroy("UnityFacebookSDKPlugin");
		foreach(string goString in keepObjects)
		{
			addObjectToDoNotDestroy(goString);
		}

		GameRestart.Instance.ResetNetwork();

		deleteAllObjects();
		// WelcomeScene falls to LoadScene's default branch, which loads WelcomeScene.
		Instance.LoadScene(SceneToLoad.WelcomeScene);
	}

	/// <summary>
	/// To restart the game because server side trigger (after singleplayer closed)
	/// </summary>
	public void RestartGame(RestartReason reason)
	{
		// Unlike Reset, kept objects are picked here by name match. LoaderScene is loaded through
		// Unity's own SceneManager, so LoadNewScene and DestroyMiniLoader are not raised and
		// CurrentScene stays unchanged.
		SpawnCoverUpLoader();
		PogsSpawner.ClearTextureFromCache();

		if(ATManager.Instance != null){
			ATManager.Instance.RecordSessionRestart(reason.ToString());
			// The reason is recorded as a restart and again as the session end tag, for example
			// "Restart:Logout".
			ATManager.Instance.RecordSessionEnd ("Restart:"+reason.ToString(), ATManager.Instance.CustomSessionID);
		}

		if (GameRestart.Instance != null)
		{
			GameRestart.Instance.ResetNetwork();
		}

		if(backend.BackendService.Instance)
		{
			backend.BackendService.Instance.Disconnect();
		}

		GameObject[] gameObjects = FindObjectsOfType<GameObject>();
		foreach (GameObject gameObject in gameObjects)
		{
			if(keepObjects.Contains(gameObject.name) || gameObject.name == "UnityFacebookSDKPlugin" || IsCoverUpLoader(gameObject))
			{
				continue;
			}

			Destroy(gameObject);
		}

		UnityEngine.SceneManagement.SceneManager.LoadScene("LoaderScene");
		RemoveCoverUpLoader();
	}

	public void ExitGame()
	{
		Debug.Log ("Exit the game");
		Application.Quit ();
	}

	private void addObjectToDoNotDestroy(string objectName)
	{
		GameObject gameObj = findObjectInScene(objectName);
		if(gameObj != null && !DoNotDestroyObjects.Contains(gameObj))
		{
			DoNotDestroyObjects.Add(gameObj);
		}
	}

	/// <summary>
	/// Logs each name wrapped in rich text color tags. With no argument it lists every active
	/// object.
	/// </summary>
	private void debugGameObjects(GameObject[] gameObjs = null)
	{
		if(gameObjs == null)
		{
			gameObjs = FindObjectsOfType<GameObject>();
		}

		for(int i = 0; i < gameObjs.Length; i ++)
		{
			Debug.Log("<color=green>" + gameObjs[i].name + "</color>");
		}
	}

	/// <summary>
	/// Linear scan over all active objects that returns the first exact name match, or null.
	/// </summary>
	private GameObject findObjectInScene(string objectName)
	{
		GameObject[] gameObjs = FindObjectsOfType<GameObject>();

		for(int i = 0; i < gameObjs.Length; i ++)
		{
			if(gameObjs[i].name == objectName)
			{
				return gameObjs[i];
			}
		}

		return null;
	}

	public static void SpawnCoverUpLoader()
	{
		// Both copies are stored in static fields; a second spawn replaces the stored references.
		coverUpLoader = Instantiate(Instance.CoverUpLoaderPrefab);
		coverUpLoaderCamera = Instantiate(Instance.CoverUpLoaderCameraPrefab);
	}

	public static void RemoveCoverUpLoader()
	{
		// Only the loader field is checked. Both prefabs must carry a DelayedAction component,
		// which destroys each object after 0.5 seconds.
		if (coverUpLoader == null)
		{
			return;
		}

		coverUpLoader.GetComponent<DelayedAction>().Trigger(0.5f, (gob) => { Destroy(gob); });
		coverUpLoaderCamera.GetComponent<DelayedAction>().Trigger(0.5f, (gob) => { Destroy(gob); });

		// Clearing the fields makes repeat calls do nothing and stops IsCoverUpLoader from
		// matching these objects.
		coverUpLoader = null;
		coverUpLoaderCamera = null;
	}

	private static bool IsCoverUpLoader(GameObject gameObject)
	{
		// && binds before ||. IsChildOf is also true for the loader root itself, so the root, its
		// descendants and the camera object all match.
		return coverUpLoader != null && gameObject.transform.IsChildOf(coverUpLoader.transform) ||
			coverUpLoaderCamera != null && coverUpLoaderCamera.gameObject == gameObject;
	}
}
