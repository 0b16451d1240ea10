/*
 * Plays a reward show for coins and optionally a coupon. Sequence starts a coroutine that moves
 * the camera through preset locations, spawns title and counter UI, stacks coin prefabs at
 * configured positions and flies each coin along a curve to the top-panel coin display. CleanUp
 * then destroys all of it, this GameObject included. Each running spawn or fly coroutine holds one
 * count in `animating`, and the sequence polls that count so it finishes only after the coins
 * land. A click during a sequence sets the shared `waitTime` to -1, which ends the current wait
 * and sends later steps down their skip path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardCoinManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start only when both UI targets are found; a later instance cleans up the one held
    /// here before taking its place.
    /// </summary>
    public static RewardCoinManager Instance;
    /// <summary>
    /// Total seconds meant for spawning the coins; Start divides it by the inspector Amount to get
    /// the pause per coin.
    /// </summary>
    public float SpawnTime;
    public bool respawn;
    public GameObject Coin;
    /// <summary>
    /// Overwritten by each Sequence call with the main coin count, and Bonus with the bonus count;
    /// the fly-out pause divides by their sum.
    /// </summary>
    public int Amount;
    public int Bonus;
    public float CoinFlyOutTime;
    /// <summary>
    /// Seconds over which the fly-out releases all Amount + Bonus coins; a skipped fly-out uses a
    /// tenth of that.
    /// </summary>
    public float CoinSequenceDuration;
    /// <summary>
    /// Found in Start; flyOut treats its transform.position as a screen position when working out
    /// the world target.
    /// </summary>
    [HideInInspector]
    public GameObject UICoinsAim;
    [HideInInspector]
    public GameObject UICouponsAim;
    /// <summary>
    /// Used as the z of the screen point, so a flying item ends this far in front of the camera;
    /// the coupon goes 3 units further.
    /// </summary>
    public float DistaceToCam;
    public AnimationCurve FlyOutCurve;
    [Space(20)]
    public GameObject Coupon;
    public float CouponFlyOutTime;
    [Space(20)]  
    public GameObject UIPartMesh;
    public GameObject UIPartCam;
    public GameObject UIPartTitle;
    [Space(40)]    
    
    public PosAndProbability[] posAndProb;
    [System.Serializable]
    public struct PosAndProbability
    {
        public GameObject pos;
        public float[] probability;
    }


    /// <summary>
    /// Every spawned coin, in spawn order; coinsFlyOut sends them from the end back, so the latest
    /// coins leave first.
    /// </summary>
    private List<GameObject> objs = new List<GameObject>();

    /// <summary>
    /// Pause per spawned coin, set once in Start from the inspector Amount. The skip path sets it
    /// to 0. spawnCoins reads it on every loop, so that change also speeds up a spawn already
    /// running.
    /// </summary>
    private float oneCoinTime;
    /// <summary>
    /// Number of spawn and fly coroutines now running, next to the number of running sequences;
    /// IsAnimating and IsSequence test these for zero.
    /// </summary>
    private int animating;
    private int sequenceing;
    private GameObject couponInst;
    private GameObject UIPartMeshInst;
    private GameObject UIPartCamInst;
    private GameObject UIPartTitleInst;

    private Text counterText;
    private int coinCounter;
    /// <summary>
    /// Seconds left in the current wait(). It is 0 after a normal finish and -1 once the player
    /// clicks, which is what playerSkipping reads.
    /// </summary>
    private float waitTime;

    private string coinCollectedSoundId;
    /// <summary>
    /// Bonus sound tiers in ascending order; playCoinBonusSound picks the first one at or above the
    /// coin count.
    /// </summary>
    private int[] coinSounds = { 18, 30, 35, 40, 45, 55 };

    public bool IsSequence { get { return sequenceing > 0; } }

    public bool IsAnimating { get { return animating > 0; } }

    void Start()
    {
        // Both targets are the child at index 1 under the parent of a top-panel add button.
        UICoinsAim = MainSceneUIManager.Instance.GetButtonByButtonName("TopPanel", "CoinCounterAddCoinButton").gameObject.transform.parent.GetChild(1).gameObject;
        UICouponsAim = MainSceneUIManager.Instance.GetButtonByButtonName("TopPanel", "CouponDisplayAddCouponButton").gameObject.transform.parent.GetChild(1).gameObject;
        // Missing targets end here: CleanUp destroys this GameObject before Instance is ever set.
        if (UICoinsAim == null || UICouponsAim == null)
        {
            CleanUp();
            return;
        }

        // Only one manager is kept; the previous one is destroyed along with its coins and UI.
        if (Instance != null)
        {
            Instance.GetComponent<RewardCoinManager>().CleanUp();
        }
        Instance = this;

        // Uses the inspector Amount, since Sequence has not run yet; for example SpawnTime 2 and
        // Amount 20 give 0.1 s per coin.
        oneCoinTime = SpawnTime / Amount;
    }

    void Update()
    {
        // Clicks count only while a sequence runs. The -1 stops wait() on its next check and stays
        // until the next wait() call overwrites it.
        if(IsSequence && Input.GetMouseButtonDown(0))
        {
            waitTime = -1;
        }
    }

    /// <summary>
    /// Skippable delay. It counts waitTime down by frame time and clamps it at 0, so only a click
    /// can leave it negative and a normal finish never reads as a skip.
    /// </summary>
    IEnumerator wait(float seconds)
    {
        waitTime = seconds;
        while (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            if (waitTime < 0)
            {
                waitTime = 0;
            }
            yield return null;
        }
    }

    bool playerSkipping()
    {
        if (waitTime >= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Ends a sequence at once. It stops every coroutine on this component, including sounds still
    /// waiting to play, destroys the spawned objects and this GameObject, returns the camera to
    /// Solo and clears the coins and coupons held by the managers.
    /// </summary>
    void SkipSequence()
    {
        StopAllCoroutines();
        CleanUp();

        changeCameraLocation("Solo");
       

        CoinsManager.Instance.RemoveAllCoins();
        CouponsManager.Instance.RemoveAllCoupons();
        CouponsManager.Instance.EndSpawningCoupon();
        CoinCounter.Instance.AnimTrigger.Stop();
        CouponCounter.Instance.AnimTrigger.Stop();

        sequenceing = 0;
    }

    /// <summary>
    /// Entry point; each call adds one to sequenceing for as long as its coroutine runs.
    /// </summary>
    public void Sequence(int amount, int bonus, bool isCoupon = false)
    {
        StartCoroutine(sequence(amount, bonus, isCoupon));
    }
    

    IEnumerator sequence(int amount, int bonus, bool isCoupon = false)
    {
        sequenceing++;

        // Stored in the fields so that the spawn counters and the coinsFlyOut timing use this
        // call's counts.
        Amount = amount;
        Bonus = bonus;

        changeCameraLocation("Clear1");

        // Fixed WaitForSeconds delays like this cannot be cut short by a click; only wait() reacts
        // to one.
        yield return new WaitForSeconds(0.5f);

        UIPartTitleInst = (GameObject)Instantiate(UIPartTitle, Camera.main.transform.position, Quaternion.identity);
        UIPartTitleInst.transform.SetParent(Camera.main.transform);

        UIPartCamInst = Instantiate(UIPartCam);
        var UIPart = UIPartCamInst.GetComponent<StackClearedBonusUI>();
        Animator UIPartCamAnimator = UIPartCamInst.GetComponent<Animator>();
        Animator UIPartTitleAnimator = UIPartTitleInst.GetComponent<Animator>();
        
        SoundManager.Instance.Play("ClearedStackClearedIn");
        StartCoroutine(playSoundWithDelay("ClearedStackClearedOut", 5.6f));
        StartCoroutine(playSoundWithDelay("ClearedStackYellowBar", 6f));

        yield return new WaitForSeconds(6.8f);

        // Close is sent only while the title is still in its In state, so a title that has already
        // moved on is left alone.
        AnimatorStateInfo stateInfo = UIPartTitleAnimator.GetCurrentAnimatorStateInfo(0);
        if (stateInfo.IsName("In"))
        {
            UIPartTitleAnimator.SetTrigger("Close");
        }

        counterText = UIPart.CounterText;
        UIPart.FirstBonusText.text = Amount.ToString();
        UIPart.SecondBonusText.text = Bonus.ToString();

        UIPartMeshInst = (GameObject)Instantiate(UIPartMesh, Camera.main.transform.position, Quaternion.identity);
        UIPartMeshInst.transform.SetParent(Camera.main.transform); 

        Animator UIPartMeshAnimator = UIPartMeshInst.GetComponent<Animator>();

        // The mesh and camera UI play the one-stack animation when there is no bonus and the
        // two-stack one otherwise.
        string trigger;
        if (bonus == 0)
        {
            trigger = "BonusCoins1";
        }
        else
        {
            trigger = "BonusCoins2";
        }
        UIPartMeshAnimator.SetTrigger(trigger);
        UIPartCamAnimator.SetTrigger(trigger);

        // Shared by both spawn passes, so bonus coins stack on top of the main ones at each
        // position.
        int[] height = new int[posAndProb.Length];

        yield return new WaitForSeconds(1f);

        changeCameraLocation("Clear2");

        // Not awaited: coins keep spawning while the skippable 6.8 s wait runs.
        StartCoroutine(spawnCoins(Amount, height));
        playCoinBonusSound(amount);

        yield return StartCoroutine(wait(6.8f));

        // A click during that wait sends the camera straight to Solo.
        if (playerSkipping())
        {
            changeCameraLocation("Solo");
        }
        else
        {
            changeCameraLocation("Clear3");
        }

        if (bonus != 0)
        {
            playCoinBonusSound(bonus);

            // A zero pause makes the bonus coins appear without waits. The check is repeated after
            // the wait, because a click during it must also speed up the spawn already started.
            if (playerSkipping())
            {
                oneCoinTime = 0;
            }

            StartCoroutine(spawnCoins(Bonus, height, 1));

            // When already skipping, the bonus wait is left out, which also keeps waitTime at -1
            // for the checks that follow.
            if (!playerSkipping())
            {
                yield return StartCoroutine(wait(7.2f));
            }

            if (playerSkipping())
            {
                oneCoinTime = 0;
            }
        }

        // The panels close only if the mesh is still in the bonus state that was triggered.
        AnimatorStateInfo UIPartMeshAnimatorStateInfo = UIPartMeshAnimator.GetCurrentAnimatorStateInfo(0);
        if (UIPartMeshAnimatorStateInfo.IsName(trigger))
        {
            UIPartMeshAnimator.SetTrigger("Close");
            UIPartCamAnimator.SetTrigger("Close");
        }

        if (!playerSkipping())
        {
            changeCameraLocation("Clear4");
        }

        yield return new WaitForSeconds(0.5f);

        // Picks the collected sound by total coins; its id is kept so the skip path can stop it.
        playCoinCollectedSound(amount + bonus);

        // After a skip the coins leave ten times faster.
        if (playerSkipping())
        {
            StartCoroutine(coinsFlyOut(true));
        }
        else
        {
            StartCoroutine(coinsFlyOut(false));
        }

        // With a coupon the fly-out wait is fixed. Without one it can be cut short, and if the
        // player is already skipping the collected sound is stopped at once.
        if (isCoupon)
        {
            yield return new WaitForSeconds(CoinFlyOutTime + 4);
        }
        else if (!playerSkipping())
        {
            yield return StartCoroutine(wait(CoinFlyOutTime + 4));
            {
                if (playerSkipping())
                {
                    changeCameraLocation("Solo");
                }
            }
        }
        else
        {
            StartCoroutine(stopSoundWithDelay(coinCollectedSoundId, 0f));
        }

        // Keeps the coin icon animating while any spawn or fly coroutine is still running.
        CoinCounter.Instance.AnimTrigger.TriggerAnimWhile("AnimateIcon", 0.2f, () => {
            return IsAnimating;
        });

        if (isCoupon)
        {
            // The coupon part starts only after every coin has landed.
            while (IsAnimating)
            {
                yield return new WaitForSeconds(0.1f);
            }

            yield return new WaitForSeconds(1f);

            changeCameraLocation("Clear3");

            StartCoroutine(playSoundWithDelay("ClearedStackYellowBar", 0.5f));
            yield return new WaitForSeconds(1f);

            UIPartMeshAnimator.SetTrigger("BonusCoupon1");
            UIPartCamAnimator.SetTrigger("BonusCoupon1");

            yield return new WaitForSeconds(0.5f);

            StartCoroutine(playSoundWithDelay("ClearedStackDollarBillAppear", 0f));
            
            // Each wait() here sets waitTime afresh, so a skip made during the coin part is
            // cleared and the coupon steps need their own click.
            yield return StartCoroutine(wait(0.8f));
            StartCoroutine(couponFlyIn());

            yield return StartCoroutine(wait(8));

            if (playerSkipping())
            {
                changeCameraLocation("Solo");
            }
            else
            {
                changeCameraLocation("Clear4");
            }

            yield return new WaitForSeconds(0.6f);

            if( UIPartMeshAnimator.GetCurrentAnimatorStateInfo(0).IsName("BonusCoupon1") )
            {
                UIPartMeshAnimator.SetTrigger("Close");
                UIPartCamAnimator.SetTrigger("Close");
            }            

            StartCoroutine(couponFlyOut());
            SoundManager.Instance.Play("ClearedStackDollarBillFlyUp");
            yield return StartCoroutine(wait(CouponFlyOutTime + 5));
        }

        changeCameraLocation("Solo");

        // The last fly-outs must finish before CleanUp destroys this object and sequenceing drops.
        while (IsAnimating)
        {
            yield return new WaitForSeconds(0.1f);
        }

        CleanUp();
        sequenceing--;
    }

    /// <summary>
    /// Walks the positions in turn (j modulo their count) and rolls 0–9 at each, placing a coin
    /// when the roll is below that position's chance for probSet. The loop ends only after amount
    /// coins are placed, so the chosen set needs a positive chance somewhere. Each coin is lifted
    /// 0.4 units for every coin already on that spot.
    /// </summary>
    IEnumerator spawnCoins(int amount, int[] height, int probSet = 0)
    {
        animating += 1;

        float t = 0;
        int i = 0;
        int j = 0;
        GameObject[] tops = new GameObject[posAndProb.Length];        

        while (i < amount)
        {
            int currentPosIndex = j % posAndProb.Length;
            // Random.Range with ints leaves out 10, so a chance of 3 places a coin on rolls 0 to
            // 2, which is 30%.
            int rnd = Random.Range(0, 10);
            if (rnd < posAndProb[currentPosIndex].probability[probSet])
            {
                GameObject o = (GameObject)Instantiate(Coin, posAndProb[currentPosIndex].pos.transform.position + new Vector3(Rnd.Range(0.1f), height[currentPosIndex] * 0.4f, Rnd.Range(0.1f)),
                Quaternion.Euler(new Vector3(0, Rnd.Range(180f), 0)));
                objs.Add(o);
                // Registers the coin with CoinsManager; handleCoinFlyOutFinished removes it when
                // it lands.
                CoinsManager.Instance.AddFlippedCoin(false, 1);

                tops[currentPosIndex] = o;

                height[currentPosIndex]++;
                i++;

                coinCounter++;
                counterText.text = coinCounter.ToString();

                // Pauses are batched: t grows by oneCoinTime, and the wait happens once t passes
                // the frame time. With 0.005 s per coin and 0.016 s frames, four coins appear,
                // then a 0.02 s wait follows. With 0 there is no wait at all.
                t += oneCoinTime;
                if (Time.deltaTime < t)
                {
                    yield return new WaitForSeconds(t);
                    t = 0;
                }
            }

            j++;
        }

        animating -= 1;
    }

    IEnumerator couponFlyIn()
    {
        // Spawns the coupon and registers it as flying with CouponsManager; couponFlyOut later
        // moves this same instance.
        couponInst = Instantiate(Coupon);
        CouponsManager.Instance.AddFlyingCoupon(true, 1);
        
        yield return null;
    }

    IEnumerator couponFlyOut()
    {
        // Starts the coupon's FlyOut animation and its curve flight to the coupon display. The
        // coupon shrinks to 0.1, keeps its rotation, and its duration is scaled by Time.timeScale.
        couponInst.GetComponent<Animator>().SetTrigger("FlyOut");
        StartCoroutine(flyOut(couponInst, UICouponsAim, DistaceToCam + 3, 1.533333f * Time.timeScale, 0, 2, 5,
         new Vector3(-2, 0, 2), new Vector3(0, -1, 1.5f), FlyOutCurve, 0.1f, false, () => { handleCouponFlyOutFinished(); }));

        yield return null;
    }

    /// <summary>
    /// Launches one flyOut per coin, newest first, spaced over CoinSequenceDuration with the same
    /// batching as spawnCoins. For example, 3 s for 30 coins gives 0.1 s per coin, or 0.01 s when
    /// fast. Coins shrink to 0.3 and turn to a random angle.
    /// </summary>
    IEnumerator coinsFlyOut(bool fast = false)
    {
        animating += 1;
        float t = 0;
        float oneCoinTime;

        if (fast)
        {
            oneCoinTime = CoinSequenceDuration / (Amount + Bonus) / 10;
        }
        else
        {
            oneCoinTime = CoinSequenceDuration / (Amount + Bonus); 
        }
        
        for(int i = objs.ToArray().Length - 1; i >= 0; i--)
        {
            StartCoroutine(flyOut(objs[i], UICoinsAim, DistaceToCam, CoinFlyOutTime, 0.1f, 2, 5,
            new Vector3(0, 10, 0), new Vector3(0, -10, 0), FlyOutCurve, 0.3f, true, () => { handleCoinFlyOutFinished(); }));
            t += oneCoinTime;
            if (t > Time.deltaTime)
            {
                yield return new WaitForSeconds(t);
                t = 0;
            }
        }

        animating -= 1;
    }

    /// <summary>
    /// Moves one object with Bezier.GetPoint from its start to the aim. The control points are
    /// offset by p1Vec and p2Vec plus random offsets from Rnd, and Cur maps elapsed time to
    /// progress. When done, the object is destroyed, the callback runs and the animating count
    /// drops.
    /// </summary>
    IEnumerator flyOut(GameObject itemToFly, GameObject aim, float camDist, float duration, float durationRndPow, float p1RndPow, float p2RndPow,
    Vector3 p1Vec, Vector3 p2Vec, AnimationCurve Cur, float endScale = 1, bool isRndAngle = true, System.Action onAnimFinished = null)
    {
        animating += 1;

        float t = 0;
        float e = 0;
        float timeRnd = duration + Rnd.Range(durationRndPow);
                
        Vector3 startPoint = itemToFly.transform.position;
        Vector3 rndP1 = Rnd.V3RndPow(p1RndPow);
        Vector3 rndP2 = Rnd.V3RndPow(p2RndPow);

        Vector3 startAngle = itemToFly.transform.rotation.eulerAngles;
        Vector3 startScale = itemToFly.transform.localScale;

        Vector3 endAngle = Rnd.V3RndPow(180f);

        while (t < timeRnd)
        {
           
            t += Time.deltaTime;
            e = Cur.Evaluate(t / timeRnd);

            // Recomputed every frame from the aim's screen position, so the target follows camera
            // moves.
            Vector3 endPoint = Camera.main.ScreenToWorldPoint(aim.transform.position + new Vector3(0, 0, camDist));
            itemToFly.transform.position = Bezier.GetPoint(startPoint,
                                                               startPoint + p1Vec + rndP1,
                                                               endPoint + p2Vec + rndP2,
                                                               endPoint,
                                                               e);
            if (isRndAngle)
            {
                itemToFly.transform.rotation = Quaternion.Euler(Vector3.Lerp(startAngle, endAngle, e));
            }

            // Scale is left untouched when endScale is 1.
            if (endScale != 1)
            {
                itemToFly.transform.localScale = Vector3.Lerp(startScale, new Vector3(endScale, endScale, endScale), e);
            }

            yield return null;
        }

        Destroy(itemToFly);
        if (onAnimFinished != null)
        {
            onAnimFinished();
        }

        animating -= 1;
    }

    IEnumerator playSoundWithDelay(string soundId, float delay)
    {
        yield return new WaitForSeconds(delay);
        SoundManager.Instance.Play(soundId);
        yield return null;
    }

    IEnumerator stopSoundWithDelay(string soundId, float delay)
    {
        yield return new WaitForSeconds(delay);
        Debug.Log("sound stopped " + soundId);
        SoundManager.Instance.Stop(soundId);
        yield return null;
    }

    void changeCameraLocation(string cameraId)
    {
        // Skips the request when the camera is already there or heading there, so repeated calls
        // do not restart the move.
        if (!CameraMovement.Instance.IsAlreadyAtOrMovingTo(cameraId))
        {
            CameraMovement.Instance.ChangeLocation(cameraId);
        }
    }

    IEnumerator waitOneFrame()
    {
        yield return null;
    }
    
    /// <summary>
    /// For example, 25 coins play ClearedStackCoinBonus30; counts above 55 match no tier and play
    /// nothing.
    /// </summary>
    void playCoinBonusSound(int coinAmount)
    {
        for (int i = 0; i < coinSounds.Length; i++)
        {
            if (coinAmount <= coinSounds[i])
            {
                SoundManager.Instance.Play("ClearedStackCoinBonus" + coinSounds[i]);
                break;
            }
        }
    }

    void playCoinCollectedSound(int coinAmount)
    {
        // Over 50 coins picks the 110 id; for example 40 + 20 = 60 does.
        coinCollectedSoundId = coinAmount > 50 ? "ClearedStackCoinCollected110" : "ClearedStackCoinCollected30";
        SoundManager.Instance.Play(coinCollectedSoundId);
    }

    /// <summary>
    /// Runs once per landed coin, matching the AddFlippedCoin made at spawn.
    /// </summary>
    void handleCoinFlyOutFinished()
    {
        CoinsManager.Instance.HandleUpdateCoinCount();
        CoinsManager.Instance.RemoveFlippedCoin(false);
    }

    /// <summary>
    /// Runs when the coupon lands: animates the coupon icon, updates the count and drops the flying
    /// coupon registered in couponFlyIn.
    /// </summary>
    void handleCouponFlyOutFinished()
    {
        CouponCounter.Instance.AnimTrigger.TriggerAnim("AnimateIcon");
        CouponsManager.Instance.HandleUpdateCouponCount();
        CouponsManager.Instance.RemoveFlyingCoupon(true);

        if (SoundManager.Instance!=null)
        {
            SoundManager.Instance.Play("ClearedStackDollarBillCollected");
        }
    }

    /// <summary>
    /// Destroys every tracked coin, the coupon, the UI instances and this GameObject, so each
    /// manager serves one sequence; CoinsManager then drops all coins it holds.
    /// </summary>
    void CleanUp()
    {
        if(objs.ToArray().Length > 0)
        {
            foreach (var obj in objs)
            {
                Destroy(obj);
            }
        }
        objs.Clear();

        Destroy(couponInst);
        Destroy(UIPartMeshInst);
        Destroy(UIPartCamInst);
        Destroy(UIPartTitleInst);

        Destroy(this.gameObject);

        CoinsManager.Instance.RemoveAllCoins();
    }

}
