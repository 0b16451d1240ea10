/*
 * Bootstraps the app. Awake registers the singleton, keeps it across scene loads and starts the
 * init analytics timer. Start can wipe PlayerPrefs, wires the loader and popup canvas, and raises
 * GameStart. It then waits for UserManager.Initialize, whose callback fetches IAP products, sets
 * up achievement and Play services, starts asset bundle downloads and loads the main scene.
 * OnApplicationPause passes pause and resume to the ads controller when one exists.
 */
using System;
using backend;
using UnityEngine;


public class Main : MonoBehaviour
{
    #region Constants

    public static string appStore = "GooglePlay";

    #endregion

    #region Start up events

    /// <summary>
    /// Invoked in Start without a null check, so it throws if nothing has subscribed by then.
    /// </summary>
    public event Action GameStart;
    [SerializeField]
    private Canvas Canvas;

    #endregion

    #region Variables

    public static Main Instance;

    #region Test values

    /// <summary>
    /// Inspector toggle; when set, Start clears every saved preference before anything else reads
    /// them.
    /// </summary>
    public bool DeletePlayerPrefs = false;
    public bool AccountLogin = false;
    #endregion

    #endregion

    #region Unity Functions

    private void Awake()
    {
        Instance = this;
        // Keeps this object alive through the main-scene load that Start triggers.
        DontDestroyOnLoad(this);

        AnalyticsHelper.Instance.StartTimer(AnalyticsHelper.TimerReason.Init);
    }

    private void Start()
    {
        if (DeletePlayerPrefs)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        MiniLoaderController.Instance.AttachGameStartEventListener();                                                                       // called by game start
        PopupManager.Instance.setupPopupCanvas(Canvas);
        GameStart();

         // These steps run only once the user data has been initialized, so everything in the
         // callback can rely on the user.
         UserManager.Instance.Initialize(() => {                                                                                            // called after specific game start
             IAPManager.Instance.FetchProducts();
             initAchievementAndGPService();
             AssetBundleLoader.Instance.WaitForCacheAndStartDownload();
             SceneManager.Instance.LoadScene(SceneManager.SceneToLoad.MainScene, true);});
    }

    /// <summary>
    /// Each manager is created only when its instance is missing, so repeated calls do not
    /// initialize a service twice.
    /// </summary>
    private void initAchievementAndGPService(){
         Debug.Log("Main:initAchievementAndGPService" );
        if(AchievementManager.GetInstance() == null){
            AchievementManager.Init();
        }
        if(GooglePlayServiceManager.Getinstance() == null){
            GooglePlayServiceManager.Init();
        }
    }

    /// <summary>
    /// Both branches check for a controller first, because none may exist yet when the app pauses.
    /// </summary>
    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            if (AbstractAdsController.GetInstance() != null)
            {
                AbstractAdsController.GetInstance().Pause();
            }
        }
        else
        {
            if (AbstractAdsController.GetInstance() != null)
            {
                AbstractAdsController.GetInstance().Resume();
            }
        }
    }

    #endregion
}
