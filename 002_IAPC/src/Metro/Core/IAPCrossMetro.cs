using System;
using System.Collections.Generic;
using System.Linq;
using IAPC.Metro.Util;
using UnityEngine;

namespace IAPC.Metro.Core
{
    /// <summary>
    /// Placeholder facade used in the editor and simulator: every store operation returns at once,
    /// never invokes its callback and never raises an event.
    /// </summary>
    public class IAPCrossMetro : IDisposable
    {
        public const string Version = "1.0.0";

        #region Singelton
        private static IAPCrossMetro instance;

        public static IAPCrossMetro Instance
        {
            get
            {
                // Lazy creation without a lock, so the instance must first be touched from one
                // thread, normally Unity's main thread.
                if (instance == null)
                {
                    instance = new IAPCrossMetro();
                    Debug.Log("IAPCross Initialized. Version : " + Version);
                    // Settings.Instance is null in the editor when no settings asset exists, and
                    // the simulator flag then keeps its default of false.
                    if (Settings.Instance != null)
                        instance.SetSimulater(Settings.Instance.isSimulator);
                }
                return instance;
            }
        }
        /// <summary>
        /// Private so that Instance is the only way to get the facade.
        /// </summary>
        private IAPCrossMetro() { } 
        #endregion
        #region Properties

        /// <summary>
        /// Use IsLoaded
        /// </summary>
        [Obsolete("Use IsLoaded", true)]
        public bool IsInitialized { get { return isStoreLoaded; } }
        /// <summary>
        /// Use IsLoadInProgress
        /// </summary>
        [Obsolete("Use IsLoadInProgress", true)]
        public bool IsInitializeInProgress { get { return isStoreLoadInProgress; } }
        public bool IsLoaded { get { return isStoreLoaded; } }
        public bool IsLoadInProgress { get { return isStoreLoadInProgress; } }
        /// <summary>
        /// Returns the live list, not a copy; here it stays empty because nothing ever fills it.
        /// </summary>
        public List<ProductTemplate> Products { get { return products; } }
        public bool IsPurchaseInProgress { get { return isPurchaseInProgress; } }
        /// <summary>
        /// Always reads false and ignores writes, so debug output cannot be switched on through
        /// this property.
        /// </summary>
        public bool IsDebug { get { return false; } set { } }
        /// <summary>
        /// Never set in this class, so it stays false.
        /// </summary>
        public bool IsSimulatorReady { get; private set; }
        #region NOT IMPLEMENTED
        /// <summary>
        /// The members in this region return fixed defaults: an empty Guid, a null Uri,
        /// DateTimeOffset.MinValue and false.
        /// </summary>
        public Guid AppID { get { return Guid.Empty; } }

        public Uri AppLinkUri { get { return null; } }

        public DateTimeOffset AppExpirationDate { get { return DateTimeOffset.MinValue; } }

        public bool IsAppActive { get { return false; } }

        public bool IsAppTrial { get { return false; } }
        #endregion

        #endregion

        #region Events
        public delegate void OnLoadCompleteDelegate(LoadCompleteTemplate loadComplete);
        public delegate void OnPurchaseCompleteDelegate(PurchaseTemplate purchaseComplete);
        public delegate void LicenceChangeDel();
        private event OnLoadCompleteDelegate onLoadComplete;
        /// <summary>
        /// Only the obsolete OnInitCompleteEvent writes to this field, and nothing here ever raises
        /// it.
        /// </summary>
        private event OnLoadCompleteDelegate onInitComplete;
        private event OnPurchaseCompleteDelegate onPurchaseComplete;
        private event LicenceChangeDel onLicenceChange;

        /// <summary>
        /// Use OnLoadCompleteEvent . Renamed from v1.0.0
        /// </summary>
        [Obsolete("Use OnLoadCompleteEvent . Renamed from v1.0.0", true)]
        public event OnLoadCompleteDelegate OnInitCompleteEvent
        {
            add { onInitComplete = (OnLoadCompleteDelegate)Delegate.Combine(onInitComplete, value); }
            remove { onInitComplete = (OnLoadCompleteDelegate)Delegate.Remove(onInitComplete, value); }
        }
        /// <summary>
        /// Event trigger after load complete.
        /// </summary>
        public event OnLoadCompleteDelegate OnLoadCompleteEvent
        {
            // Delegate.Combine and Delegate.Remove return new delegates, so a handler added twice
            // is called twice and removing it takes out one copy at a time.
            add { onLoadComplete = (OnLoadCompleteDelegate)Delegate.Combine(onLoadComplete, value); }
            remove { onLoadComplete = (OnLoadCompleteDelegate)Delegate.Remove(onLoadComplete, value); }
        }
        /// <summary>
        /// Event trigger after purchase complete. (consumable, unlockable, trial-to-full)
        /// </summary>
        public event OnPurchaseCompleteDelegate OnPurchaseCompleteEvent
        {
            add { onPurchaseComplete = (OnPurchaseCompleteDelegate)Delegate.Combine(onPurchaseComplete, value); }
            remove { onPurchaseComplete = (OnPurchaseCompleteDelegate)Delegate.Remove(onPurchaseComplete, value); }
        }
        /// <summary>
        /// Not yet Implemented.
        /// </summary>
        public event LicenceChangeDel OnLicenceChangeEvent
        {
            add { onLicenceChange = (LicenceChangeDel)Delegate.Combine(onLicenceChange, value); }
            remove { onLicenceChange = (LicenceChangeDel)Delegate.Remove(onLicenceChange, value); }
        }
        #endregion

        #region private variable
        /// <summary>
        /// Internal so other code in the assembly can fill the list that Products exposes.
        /// </summary>
        internal List<ProductTemplate> products = new List<ProductTemplate>();
        private bool isSimulator = false;
        private bool isStoreLoaded = false;
        private bool isStoreLoadInProgress = false;
        private bool isPurchaseInProgress = false;
        #endregion

        #region Interface Function

        /// <summary>
        /// This dispose function is for interface compatible only. No code there
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer and nothing to release, so this call has no effect.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Call this function on Game Start
        /// </summary>
        /// <param name="callBack"></param>
        /// <remarks>Use for initializing iAppCross</remarks>
        /// <example>
        /// IAPCrossMetro.Instance.LoadListingInformation();
        /// </example>
        public void LoadListingInformation(Action<LoadCompleteTemplate> callBack = null)
        {

        }



        /// <summary>
        /// Use this function to purchase a consumable/unlockable.
        /// </summary>
        /// <param name="productId">Product id which is specified on Storekit</param>
        /// <param name="callBack">Delegate use for receive purchase complete response.</param>
        /// <remarks>See also <see cref="ProductTemplate"/> </remarks>
        /// <example>
        /// IAPCrossMetro.Instance.Purchase("com.myapp.product2" , (PurchaseTemplate purchaseComplete) => 
        /// {  
        ///     if (!purchaseComplete.IsSuccess){
        ///           Debug.Log("Error : "+purchaseComplete.Error);  
        ///           return; 
        ///     } 
        /// });
        /// </example>
        public void Purchase(string productId, Action<PurchaseTemplate> callBack)
        {

        }

        /// <summary>
        /// Call this function to get product Receipt.
        /// </summary>
        /// <param name="productId">Product Id which is specified in Storekit.</param>
        /// <param name="callBack"></param>
        /// <remarks>You can get receipt any time in running app.</remarks>
        /// <example>
        /// IAPCrossMetro.Instance.GetProductReceipt("com.myapp.product2" , (PurchaseTemplate getProducyReceiptDelegate) => 
        /// {
        ///        if (getProducyReceiptDelegate.IsSuccess) 
        ///             Debug.Log("Receipt : "+getProducyReceiptDelegate.Receipt);
        ///        else 
        ///             Debug.Log("Errorr : "+getProducyReceiptDelegate.Error);
        /// });
        /// </example>
        public void GetProductReceipt(string productId, Action<PurchaseTemplate> callBack)
        {

        }

        /// <summary>
        /// Call this function to get App Receipt.
        /// </summary>
        /// <param name="callBack"></param>
        /// <remarks>Use this function if you need to do trial-to-full porcess.</remarks>
        /// <example>
        /// IAPCrossMetro.Instance.GetAppReceipt((PurchaseTemplate getProducyReceiptDelegate) =>
        ///     {
        ///         if (getProducyReceiptDelegate.IsSuccess) /*pass receipt to server*/  ;
        ///     }
        /// );
        /// </example>
        public void GetAppReceipt(Action<PurchaseTemplate> callBack = null)
        {

        }

        /// <summary>
        /// Call this function to find out whether particular product have licence active
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public bool IsProductLicenceActive(string productId)
        {
            // Always false here, so callers that gate content on a licence treat every product as
            // unlicensed.
            return false;
        }

        public void TrialToFullLicence(Action<PurchaseTemplate> callBack)
        {
        }

        /// <summary>
        /// Call this function to get product using ProductId.
        /// </summary>
        /// <param name="productId">Id specify on Store.</param>
        /// <returns></returns>
        public ProductTemplate GetProductByProductId(string productId)
        {
            // Always null here; callers must handle a null result.
            return null;
        }

        #endregion


        public void SetSimulater(bool simulatorStatus)
        {
            // The stored flag is never read in this class, so it changes no behaviour.
            isSimulator = simulatorStatus;
        }

        public void GetUnfulfilledConsumables(Action<List<UnfulfilledConsumableTemplate>> callBack)
        {
        }

        /// <summary>
        /// transactionId is expected to come from UnfulfilledConsumableTemplate.TransactionId or
        /// PurchaseTemplate.TransactionId.
        /// </summary>
        public void ReportConsumableFulfillment(string productId, Guid transactionId, Action<FulfillmentResults> callBack = null)
        {
        }
        public void Purchase(string productId, string offerId, ProductPurchaseDisplayPropertiesTemplate displayProperties, Action<PurchaseTemplate> callBack)
        {

        }

        /// <summary>
        /// Use LoadListingInformation
        /// </summary>
        [Obsolete("This function is obsolete. Please Use LoadListingInformation , LoadListingInformationByKeywords or LoadListingInformationByProductIds", true)]
        public void Init(Action<LoadCompleteTemplate> callBack = null)
        {
			// Kept only so existing calls still compile; because the attribute's error flag is
			// true, any call is rejected at compile time.
			LoadListingInformation(callBack);
        }
    }
}
