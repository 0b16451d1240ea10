/*
 * Sells and opens collectible packs and relays real-money purchase results. BuyStandardPack and
 * BuyPremiumPack take the isOpeningPack lock, check the price against the user's balance and ask
 * the backend to open packs. The backend callback spawns a VendingRig, queues one cap array per
 * pack and opens the first. OpenPackRoutine waits for the collection and the rig, then plays the
 * pack. Its animation-complete listener opens the next queued pack, premium before standard, or,
 * when none remain, undoes the popup, lock, rig and music change. IAPManager results are forwarded
 * to CompletePurchasing subscribers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using backend;
using System;

public class StoreManager : MonoBehaviour
{
    public const string PACK_TYPE_NORMAL = "mvp_normal_pack";
    public const string PACK_TYPE_PREMIUM = "mvp_premium_pack";

    public static StoreManager Instance;

    public GameObject VendingRigGameObject;
    public bool EnableTutorialPurchase = false;      // only for first pack
    /// <summary>
    /// Packs still to open in the current chain. The animation-complete listener continues only
    /// while one of these is above zero, so negative values, which TestOpenPack can produce, count
    /// as done.
    /// </summary>
    int standardPackToOpen = 0;
    int premiumPacksToOpen = 0;
    /// <summary>
    /// FIFO queues of cap id arrays, one array per pack. The backend callbacks fill them, and
    /// TryOpenPremiumPack and TryOpenStandardPack consume them from index 0.
    /// </summary>
    List<string[]> receivedPremiumPack = new List<string[]>();
    List<string[]> receivedStandardPack = new List<string[]>();
    /// <summary>
    /// Blocks overlapping purchases. It is set when a purchase starts and cleared when the backend
    /// refuses, funds are short, or the last pack of the chain finishes.
    /// </summary>
    bool isOpeningPack = false;
    /// <summary>
    /// Holds only the most recently spawned rig; each vendingRigPurchase call replaces it.
    /// </summary>
    private VendingRig vendingRig;

    public int seriesId = 1;

    event Action<string, string> startPurchasingHandler;
    public event Action<string, string> StartPurchasing
    {
        add
        {
            // Delegate.Combine and Delegate.Remove behave like += and -= on a plain event.
            // Removing the last handler leaves null, which is why invokers check before calling.
            startPurchasingHandler = (Action<string, string>)Delegate.Combine(this.startPurchasingHandler, value);
        }
        remove
        {
            startPurchasingHandler = (Action<string, string>)Delegate.Remove(this.startPurchasingHandler, value);
        }
    }

    event Action<string, string> completePurchasingHandler;
    public event Action<string, string> CompletePurchasing
    {
        add
        {
            completePurchasingHandler = (Action<string, string>)Delegate.Combine(this.completePurchasingHandler, value);
        }
        remove
        {
            completePurchasingHandler = (Action<string, string>)Delegate.Remove(this.completePurchasingHandler, value);
        }
    }

    void Awake()
    {
        receivedPremiumPack = new List<string[]>();
        receivedStandardPack = new List<string[]>();
        Instance = this;
    }

    void Start()
    {
        // Needs IAPManager.Instance to exist by this Start call.
        RegisterIAPCallbacks();
    }

    void OnDestroy()
    {
        // Unsubscribing goes through Instance, so it must run before Instance is cleared on the
        // next line.
        UnregisterIAPCallbacks();
        Instance = null;
    }

    public void RegisterIAPCallbacks()
    {
        // Instance was set to this in Awake, so these bind this component's own handlers.
        IAPManager.Instance.PurchaseComplete += Instance.onDidPurchaseComplete;
        IAPManager.Instance.PurchaseFailed += Instance.onDidPurchaseFailed;
    }

    public void UnregisterIAPCallbacks()
    {
        IAPManager.Instance.PurchaseComplete -= Instance.onDidPurchaseComplete;
        IAPManager.Instance.PurchaseFailed -= Instance.onDidPurchaseFailed;
    }

    public void MakePurchase(string productId)
    {
        Debug.Log("Make Purchase - product id: " + productId);
        // Only starts the store purchase; success or failure arrives later through
        // onDidPurchaseComplete or onDidPurchaseFailed.
        IAPManager.Instance.BuyProductID(productId);

        if (startPurchasingHandler != null)
        {
            startPurchasingHandler(IAPManager.Instance.GetProductType(productId), productId); // Start-purchase
        }
    }

    public void GetPrice(int count, bool premiumPack, out int coinCost, out int couponCost)
    {
        // Missing user or global data, or no matching kiosk entry, leaves both costs at zero.
        coinCost = 0;
        couponCost = 0;
        if (backend.UserManager.Instance == null || backend.UserManager.Instance.User == null || backend.GlobalDataManager.Data == null)
        {
            return;
        }

        foreach (backend.GlobalData.Kiosk kiosk in backend.GlobalDataManager.Data.Kiosks)
        {
            // Takes the first kiosk whose pack_amount equals count and whose pack_type matches.
            // For example, count 5 with premiumPack true matches the first entry with pack_amount
            // 5 and type mvp_premium_pack.
            if (kiosk.pack_amount == count && ((premiumPack && kiosk.pack_type == PACK_TYPE_PREMIUM) || (!premiumPack && kiosk.pack_type == PACK_TYPE_NORMAL)))
            {
                coinCost = kiosk.price_coin;
                couponCost = kiosk.price_coupon;
                return;
            }
        }
    }

    public void BuyStandardPack(string productID)
    {
        if(isOpeningPack)
        {
            return;
        }

        isOpeningPack = true;
        backend.GlobalData.Kiosk product = backend.GlobalDataManager.Data.GetProductByID(productID);
        // Without a UserManager the purchase runs in test mode, with no price check or backend
        // call. TestOpenPack fills each pack with random pogs, and the chain continues through
        // TryOpenStandardPack's test branch until standardPackToOpen reaches zero. For example,
        // pack_amount 3 opens three packs.
        if (backend.UserManager.Instance == null)
        {
            standardPackToOpen = product.pack_amount;
            vendingRigPurchase(product.pack_amount);
            TestOpenPack();
            return;
        }


        // Evaluated now and captured by the callbacks, so analytics records the tutorial state at
        // the time of the tap.
        bool isTutorial = (TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete);

        if (EnableTutorialPurchase)
        {
            // only for tutorial
            backend.UserManager.Instance.User.OpenTutorialBooster(productID, (string[] caps) => {
                // A refused purchase opens nothing and releases the lock.
                if (caps == null)
                {
                    isOpeningPack = false;
                    return;
                }

                if (ATManager.Instance != null)
                {
                    ATManager.Instance.RecordTapPackButton(isTutorial, product, true);
                }

                vendingRigPurchase(1);
                PreOpenPack();
                // The tutorial path opens exactly one pack from a single cap array.
                standardPackToOpen = 1;
                receivedStandardPack.Add(caps);
                TryOpenStandardPack();
            });
            // Cleared as soon as the request is sent, not in the callback, so only the first call
            // takes the tutorial path even if that request is refused.
            EnableTutorialPurchase = false;
        }
        else
        {
            int coinCost;
            int couponCost;
            GetPrice(product.pack_amount, false, out coinCost, out couponCost);
            // If either currency falls short, the store popup opens on its coins view and the lock
            // is released, without any backend call.
            if (coinCost > GetCurrentCoins() || couponCost > GetCurrentCoupons())
            {
                RectTransform storePopupGO = PopupManager.Instance.SpawnPopup("StorePopup", false, false, false);
                StorePopup storePopup = storePopupGO.GetComponent<StorePopup>();

                if (ATManager.Instance != null)
                {
                    ATManager.Instance.RecordTapPackButton(isTutorial, product, false);
                }

                storePopup.ShowCoins(true);
                isOpeningPack = false;
                return;
            }
            else
            {
                Debug.Log("Buy Standard Packs: " + product.pack_amount);
                // PVP is marked unavailable while packs open and restored on refusal or at the end
                // of the chain.
                backend.UserManager.Instance.User.PVP.IsAvailable = false;
                // regular
                backend.UserManager.Instance.User.OpenBoosterPack(productID, seriesId.ToString(), false, (List<string[]> caps) =>
                {
                    // A refused purchase opens nothing and releases the lock.
                    if (caps == null)
                    {
                        isOpeningPack = false;
                        backend.UserManager.Instance.User.PVP.IsAvailable = true;
                        return;
                    }

                    if (ATManager.Instance != null)
                    {
                        ATManager.Instance.RecordTapPackButton(isTutorial, product, true);
                    }

                    // The rig must exist before TryOpenStandardPack runs, because OpenPackRoutine
                    // reads vendingRig.
                    vendingRigPurchase(product.pack_amount);
                    PreOpenPack();
                    standardPackToOpen = product.pack_amount;
                    receivedStandardPack.AddRange(caps);
                    TryOpenStandardPack();
                });
            }
        }
    }

    public void BuyPremiumPack(string productID)
    {
        if(isOpeningPack)
        {
            return;
        }

        isOpeningPack = true;

        backend.GlobalData.Kiosk product = backend.GlobalDataManager.Data.GetProductByID(productID);

        if (backend.UserManager.Instance == null)
        {
            standardPackToOpen = product.pack_amount;
            // The test count goes into standardPackToOpen, so the test chain runs through
            // TryOpenStandardPack even for premium packs.
            vendingRigPurchase(product.pack_amount, true);
            TestOpenPack();
            return;
        }
        

        bool isTutorial = (TutorialManager.Instance != null && !TutorialManager.Instance.IsTutorialComplete);

        int coinCost;
        int couponCost;
        GetPrice(product.pack_amount, true, out coinCost, out couponCost);
        if (coinCost > GetCurrentCoins() || couponCost > GetCurrentCoupons())
        {
            RectTransform storePopupGO = PopupManager.Instance.SpawnPopup("StorePopup", false, false, false);
            StorePopup storePopup = storePopupGO.GetComponent<StorePopup>();

            if (ATManager.Instance != null)
            {
                ATManager.Instance.RecordTapPackButton(isTutorial, product, false);
            }
            
            // A premium shortfall opens the popup on its coupons view instead.
            storePopup.ShowCoupons(true);
            isOpeningPack = false;
            return;
        }
        else
        {
            backend.UserManager.Instance.User.PVP.IsAvailable = false;
            Debug.Log("Buy Premium Packs: " + product.pack_amount);
            backend.UserManager.Instance.User.OpenBoosterPack(productID, seriesId.ToString(), true, (List<string[]> caps) =>
            {
                // A refused purchase opens nothing and releases the lock.
                if (caps == null)
                {
                    isOpeningPack = false;
                    backend.UserManager.Instance.User.PVP.IsAvailable = true;
                    return;
                }

                if (ATManager.Instance != null)
                {
                    ATManager.Instance.RecordTapPackButton(isTutorial, product, true);
                }

                vendingRigPurchase(product.pack_amount, true);
                PreOpenPack();
                premiumPacksToOpen = product.pack_amount;
                receivedPremiumPack.AddRange(caps);
                TryOpenPremiumPack();
            });
        }
    }

    private void vendingRigPurchase(int count, bool IsPremium = false)
    {        
        // A new rig is instantiated per purchase and destroyed when the chain's last pack
        // finishes.
        vendingRig = Instantiate(VendingRigGameObject).GetComponent<VendingRig>();
        vendingRig.amount = count;
        vendingRig.Purchase(IsPremium);
    }

    private void PreOpenPack()
    {
        // This EmptyPopup stays up for the whole chain and is closed by the final
        // animation-complete listener.
        PopupManager.Instance.SpawnPopup("EmptyPopup", false, true, false);

        MainSceneUIManager.Instance.UpdateAllUIElements(false);
    }

    public void TestOpenPack()
    {
        standardPackToOpen--;
        premiumPacksToOpen--;
        // Each test pack holds five ids drawn by PogsDatabase.GetRandomPog.
        string[] receivedCaps = new string[5];
        for (int i = 0; i < receivedCaps.Length; ++i)
        {
            receivedCaps[i] = PogsDatabase.Instance.GetRandomPog();
        }

        OpenPack(receivedCaps);
    }
    
    public void TryOpenStandardPack()
    {
        Debug.Log("<color=red>Trying to open standart pack: To open </color>" + standardPackToOpen);
        // With no UserManager the queue is empty, so test mode builds caps locally instead of
        // dequeuing.
        if (UserManager.Instance == null || UserManager.Instance == null)
        {
            Debug.Log("<color=red>TEST MODE</color>");
            TestOpenPack();
            return;
        }
        standardPackToOpen--;
        // Dequeues the oldest pack; the queue must be non-empty, or indexing 0 throws
        // ArgumentOutOfRangeException.
        string[] receivedCaps = receivedStandardPack[0];
        receivedStandardPack.RemoveAt(0);
        OpenPack(receivedCaps);
    }

    public void TryOpenPremiumPack()
    {
        // Has no test branch, so it relies on a backend-filled queue.
        premiumPacksToOpen--;
        string[] receivedCaps = receivedPremiumPack[0];
        receivedPremiumPack.RemoveAt(0);
        OpenPack(receivedCaps);
    }

    void OpenPack(string[] receivedCaps)
    {
        // An empty array starts no routine, so no listener is added and the chain does not advance
        // from this pack.
        if (receivedCaps.Length > 0)
        {
            StartCoroutine(OpenPackRoutine(receivedCaps));
        }
        else
        {
            Debug.LogError("fail to open pack");
        }
    }

    IEnumerator OpenPackRoutine(string[] receivedCaps)
    {
        // Background music is halved for the whole chain and restored to full only after the last
        // pack.
        SoundManager.Instance.SetBGMVolumeMultiplier(0.5f);
        while (CollectionController.Instance.Loading)
        {
            yield return new WaitForSeconds(0.5f);
        }

        // Yields every frame until the rig's purchase animation has finished, then loads caps.
        while (vendingRig.IsAnimating)
        {
            yield return null;
        }

        vendingRig.loadCaps(receivedCaps);

        vendingRig.Caps.GetComponentInChildren<UnpackingCapsController>().OnAnimationComplete.AddListener(() =>
        {
            Debug.Log("<color=red>StartListener. standardPackToOpen is </color>" + standardPackToOpen);
            // Premium packs are drained before standard ones.
            if (premiumPacksToOpen > 0)
            {
                TryOpenPremiumPack();
            }
            else if (standardPackToOpen > 0)
            {
                TryOpenStandardPack();
            }
            else
            {
                // Runs once both counters are at or below zero, ending the chain.
                if (AchievementManager.GetInstance() != null)
                {
                    AchievementManager.GetInstance().SaveAndUnlockAchievement(AchievementEventDefinition.EventDataType.SlammerCount);
                }

                // Receives only the caps of the last pack opened in the chain.
                displayRateUs(receivedCaps);

                SoundManager.Instance.SetBGMVolumeMultiplier(1.0f);
                PopupManager.Instance.SpecialClosePopup("EmptyPopup");
                isOpeningPack = false;
                // Unity's object bool check covers test mode, where there is no user to update.
                if(UserManager.Instance)
                {
                    UserManager.Instance.User.PVP.IsAvailable = true;
                }

                CollectionController.Instance.RefreshData();

                Debug.Log("<color=red>Destroying VendingRig</color>");
                Destroy(vendingRig.gameObject);
            }
        });

        StartCoroutine(vendingRig.OpenPack());

        // Keeps the routine alive until the rig's opening animation ends.
        while (vendingRig.IsAnimating)
        {
            yield return null;
        }
    }

    private void displayRateUs(string[] receivedCaps)
    {
        List<string> newSlammers = new List<string> ();
        newSlammers.AddRange(receivedCaps);
        // The copied list is handed to RateUsController, which decides from it whether the new-cap
        // condition holds.
        RateUsController.Instance.SetNewCapCondition(newSlammers);

        if (RateUsController.Instance.NewCapCondition)
        {
            RateUsController.Instance.SetWaitToSpawnPopup(true);
            // The popup appears only if the condition holds and CheckShouldRateUs also agrees.
            if (RateUsController.Instance.CheckShouldRateUs())
                RateUsController.Instance.SpawnRateUsPopup();
        }
    }

    public void OpenBuyCoinPopup()
    {
        RectTransform storePopupGO = PopupManager.Instance.SpawnPopup("StorePopup", false, false, false);
        StorePopup storePopup = storePopupGO.GetComponent<StorePopup>();
        storePopup.ShowCoins(true);
    }

    public void OpenBuyCouponPopup()
    {
        RectTransform storePopupGO = PopupManager.Instance.SpawnPopup("StorePopup", false, false, false);
        StorePopup storePopup = storePopupGO.GetComponent<StorePopup>();
        storePopup.ShowCoupons(true);
    }

    public void OpenBuySlamPopup()
    {
        RectTransform storePopupGO = PopupManager.Instance.SpawnPopup("StorePopup", false, false, false);
        StorePopup storePopup = storePopupGO.GetComponent<StorePopup>();
        storePopup.ShowSlams(true);
    }

    private int GetCurrentCoins()
    {
        if (backend.UserManager.Instance == null || backend.UserManager.Instance.User == null)
        {
            return 0;
        }
        return backend.UserManager.Instance.User.Coins;
    }

    private int GetCurrentCoupons()
    {
        if (backend.UserManager.Instance == null || backend.UserManager.Instance.User == null)
        {
            return 0;
        }
        // Coupons are read from the user's Bills balance, and are zero without a user.
        return backend.UserManager.Instance.User.Bills;
    }

    private void onDidPurchaseComplete(string _productId)
    {
        Debug.Log(string.Format("Successfully purchased {0}.", _productId));
        // The blocking popup is closed on both success and failure.
        PopupManager.Instance.SpecialClosePopup("EmptyPopup");

        // A store purchase shows what it gave; a slam refill shows its own popup (SlamsRefillHandler).
        if (!MainScene.Instance.IsOutOfSlamPurchase)
        {
            PopupManager.Instance.SpawnPopup("PurchaseConfirmationPopup", false, true, false).GetComponent<PurchaseConfirmationPopup>()
                .Init(IAPManager.Instance.GetProductType(_productId), _productId);
        }

        if (completePurchasingHandler != null)
        {
            // Subscribers get the product type from IAPManager along with the id, the same
            // arguments StartPurchasing receives.
            completePurchasingHandler(IAPManager.Instance.GetProductType(_productId), _productId);
        }
    }

    private void onDidPurchaseFailed(string _productId, int errorCode)
    {
        // Failures raise no CompletePurchasing event; only the popup is closed.
        Debug.Log(string.Format("Failed to purchase {0}.", _productId));
        PopupManager.Instance.SpecialClosePopup("EmptyPopup");
    }
}
