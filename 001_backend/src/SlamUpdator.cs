/*
 * Tracks the countdown to the next slam refill using a local copy of server time. Start and
 * UpdateSlamTimeFromServer request the slam state through RefreshSlammer, and their callbacks set
 * NextRefillTime and serverTime. Update advances serverTime each frame in real seconds. Once the
 * countdown reaches zero, Update asks the server again, and isBusy and nextUpdateDelay space out
 * those requests.
 */
using System;
using UnityEngine;


public class SlamUpdator : MonoBehaviour {

    public static SlamUpdator Instance;

    private bool isReady = false;
    private bool isBusy = false;
    private float nextUpdateDelay;

    public int SecondsPerSlam = 180; // 3 minute
    
    public double SecondsUntilNextSlam{
        get
        {
            // Below the cap this is NextRefillTime minus the tracked server time, and it can go
            // negative while a refresh is pending. At or above the cap it reports one full
            // interval.
            return backend.UserManager.Instance.User.Slams < MainScene.Instance.MaximumAvailableSlam ? (NextRefillTime - serverTime).TotalSeconds : SecondsPerSlam;
        }
    }

    public double SecondsUntilFullSlam {
        get
        {
            int slam = backend.UserManager.Instance.User.Slams;
            int maximumSlam = MainScene.Instance.MaximumAvailableSlam;

            backend.GlobalData.GameConfig gameConfig = backend.GlobalDataManager.Data.Config;
            int amountPerRefill = gameConfig.slam_amount_per_refill;

            if (slam >= maximumSlam)
            {
                return 0;
            }

            int neededSlam = maximumSlam - slam;

            // SecondsUntilNextSlam already covers the next refill, so only the rest are added.
            // Needing 5 with 2 per refill gives 5/2 = 2 more; needing 4 gives 4/2-1 = 1. With 60
            // seconds to go and a 180-second refill time, needing 5 returns 60 + 2*180 = 420.
            int numberOfRefill = neededSlam % amountPerRefill != 0 ? neededSlam / amountPerRefill : (neededSlam / amountPerRefill) - 1;

            return SecondsUntilNextSlam + (numberOfRefill * gameConfig.slam_refill_time);
        }
    }

    public DateTime NextRefillTime { get; private set; }
    private DateTime serverTime;
    
    void Awake() {
        Instance = this;
    }
    
    void OnDestroy () {
        Instance = null;
    }

    void Start()
    {
        if((UnityEngine.Object)backend.UserManager.Instance == null || backend.UserManager.Instance.User == null)
        {
            return;
        }
        backend.UserManager.Instance.User.RefreshSlammer((int numberOfSlam, DateTime lastUpdatTime, DateTime serverTimestamp) =>
        {
            SecondsPerSlam = backend.GlobalDataManager.Data.Config.slam_refill_time;
            NextRefillTime = lastUpdatTime.AddSeconds(SecondsPerSlam);
            serverTime = serverTimestamp;
            // Update does nothing until this first reply sets isReady.
            isReady = true;
        });
    }

    /// <summary>
    /// Holds the last nonzero time scale. It stays 0 until a frame runs with a positive scale,
    /// which keeps Update idle until then.
    /// </summary>
    float lastPositiveTimeScale;
    
    void Update() {
        if(Time.timeScale > 0)
        {
            lastPositiveTimeScale = Time.timeScale;
        }
        
        if(!isReady || lastPositiveTimeScale <= 0 || (UnityEngine.Object)backend.UserManager.Instance == null || backend.UserManager.Instance.User == null)
        {
            return;
        }
        
        // Dividing by the time scale turns scaled frame time into real seconds: at scale 0.5, a
        // 0.01 delta adds 0.02 seconds. At scale 0 the delta is zero, so nothing is added.
        serverTime = serverTime.AddSeconds(Time.deltaTime / lastPositiveTimeScale);
        if (backend.UserManager.Instance.User.Slams >= MainScene.Instance.MaximumAvailableSlam) {
            // At the cap the countdown is held one full interval ahead, so it starts fresh once a
            // slam is spent.
            NextRefillTime = serverTime.AddSeconds(SecondsPerSlam);
            return;
        }
        
        if (isBusy) {
            return;
        }

        nextUpdateDelay -= Time.deltaTime / lastPositiveTimeScale;

        if (SecondsUntilNextSlam <= 0 && nextUpdateDelay <= 0) {
            UpdateSlamTimeFromServer ();
        }
    }

    public void UpdateSlamTimeFromServer()
    {
        isBusy = true;

        backend.UserManager.Instance.User.RefreshSlammer((int numberOfSlam, DateTime lastUpdatTime, DateTime serverTimestamp) => {
            NextRefillTime = lastUpdatTime.AddSeconds(SecondsPerSlam);
            Debug.Log(string.Format("UpdateSlamCounter({0},{1})", numberOfSlam, lastUpdatTime.ToLocalTime()));
            serverTime = serverTimestamp;
            isBusy = false;
            // After each reply, the next request waits at least one real second, even if the
            // countdown is still at or below zero.
            nextUpdateDelay = 1;
        });
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
		if( (UnityEngine.Object)backend.UserManager.Instance == null || backend.UserManager.Instance.User == null)
		{
			return;
		}

        if(!pauseStatus)
        {
            // On resume the delay is cleared and the server is asked at once, because time spent
            // paused was not counted.
            nextUpdateDelay = 0;
            UpdateSlamTimeFromServer();
        }
    }
}
