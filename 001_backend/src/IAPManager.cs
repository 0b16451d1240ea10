using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The real-money store: the products of the game data (iap_product) and their purchase. No
/// billing service is built in, so every purchase is answered as failed; nothing is ever paid for,
/// and no receipt goes to the game server (buy_product).
/// </summary>
public class IAPManager : MonoBehaviour
{
    public class Product
    {
        public string ProductId;
        public string LocalPriceString;
        public int SlamAmount;
    }

    // Failure codes as Unity IAP's PurchaseFailureReason numbers them.
    private const int FAILURE_PURCHASING_UNAVAILABLE = 0;
    private const int FAILURE_PRODUCT_UNAVAILABLE = 2;

    // Product types as PurchaseConfirmationPopup matches them.
    private const string TYPE_COINS = "Coins";
    private const string TYPE_SLAM = "Slam";
    private const string TYPE_COUPON = "Coupon";

    // Prices are the game data's US dollars; only a billing service knows local prices.
    private const string PRICE_CURRENCY = "USD";

    public static IAPManager Instance;

    /// <summary>
    /// Products that give slams, in game-data order. Empty until FetchProducts.
    /// </summary>
    public Product[] StoreSlamProducts { get; private set; } = new Product[0];

    /// <summary>
    /// True from a purchase request until the store answers it.
    /// </summary>
    public bool IsShowingPurchasePopup { get; private set; }

    /// <summary>
    /// Raised only for a paid purchase, so never in this build.
    /// </summary>
    public event Action<string> PurchaseComplete;
    public event Action<string, int> PurchaseFailed;

    private backend.GlobalData.IapProduct[] products = new backend.GlobalData.IapProduct[0];

    void Awake()
    {
        Instance = this;
    }

    public void FetchProducts()
    {
        backend.GlobalData data = backend.GlobalDataManager.Data;
        products = (data != null && data.IapProducts != null) ? data.IapProducts : new backend.GlobalData.IapProduct[0];

        List<Product> slamProducts = new List<Product>();
        foreach (backend.GlobalData.IapProduct product in products)
        {
            if (product.slam_get > 0)
            {
                slamProducts.Add(new Product()
                {
                    ProductId = product.product_id,
                    LocalPriceString = "$" + product.price_usd.ToString("0.00", CultureInfo.InvariantCulture),
                    SlamAmount = product.slam_get
                });
            }
        }
        StoreSlamProducts = slamProducts.ToArray();

        Debug.Log("IAPManager:FetchProducts " + products.Length + " products, " + StoreSlamProducts.Length + " of slams");
    }

    /// <summary>
    /// The store answers on a later frame, as a billing service would: PurchaseFailed, with
    /// "product unavailable" for an id not in the game data, else "purchasing unavailable".
    /// </summary>
    public void BuyProductID(string productId)
    {
        backend.GlobalData.IapProduct product = findProduct(productId);

        IsShowingPurchasePopup = true;
        StartCoroutine(answerPurchase(productId, product == null ? FAILURE_PRODUCT_UNAVAILABLE : FAILURE_PURCHASING_UNAVAILABLE));

        if (product != null && ATManager.Instance != null)
        {
            ATManager.Instance.RecordIAPChooseProduct(productId, product.price_usd, PRICE_CURRENCY);
        }
    }

    /// <summary>
    /// The currency the product gives: "Coins", "Slam" or "Coupon", the first it gives any of;
    /// otherwise the game data's product_type.
    /// </summary>
    public string GetProductType(string productId)
    {
        backend.GlobalData.IapProduct product = findProduct(productId);
        if (product == null)
        {
            return null;
        }

        if (product.coin_get > 0)
        {
            return TYPE_COINS;
        }
        if (product.slam_get > 0)
        {
            return TYPE_SLAM;
        }
        if (product.coupon_get > 0)
        {
            return TYPE_COUPON;
        }
        return product.product_type;
    }

    /// <summary>
    /// "ProductType" is productType as given; "ProductAmount" is how much of that currency the
    /// product gives ("0" for an unknown product or type).
    /// </summary>
    public Dictionary<string, string> GetProductInfo(string productType, string productId)
    {
        backend.GlobalData.IapProduct product = findProduct(productId);
        int amount = 0;
        if (product != null && productType != null)
        {
            if (string.Equals(productType, TYPE_COINS, StringComparison.OrdinalIgnoreCase))
            {
                amount = product.coin_get;
            }
            else if (string.Equals(productType, TYPE_SLAM, StringComparison.OrdinalIgnoreCase))
            {
                amount = product.slam_get;
            }
            else if (string.Equals(productType, TYPE_COUPON, StringComparison.OrdinalIgnoreCase))
            {
                amount = product.coupon_get;
            }
        }

        return new Dictionary<string, string>()
        {
            { "ProductType", productType },
            { "ProductAmount", amount.ToString(CultureInfo.InvariantCulture) }
        };
    }

    private backend.GlobalData.IapProduct findProduct(string productId)
    {
        foreach (backend.GlobalData.IapProduct product in products)
        {
            if (product.product_id == productId)
            {
                return product;
            }
        }
        return null;
    }

    private IEnumerator answerPurchase(string productId, int errorCode)
    {
        yield return null;

        IsShowingPurchasePopup = false;
        Debug.LogWarning("IAPManager: purchase of " + productId + " failed, code " + errorCode + " (no billing service)");

        if (PurchaseFailed != null)
        {
            PurchaseFailed(productId, errorCode);
        }

        if (ATManager.Instance != null)
        {
            ATManager.Instance.RecordIAPFail(productId, errorCode);
        }
    }
}
