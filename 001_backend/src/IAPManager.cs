using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The real-money store: the products of the game data (iap_product) and their purchase through
/// the device's billing service (Billing.BillingClient). A paid purchase's receipt goes to the game
/// server (buy_product), which credits it.
/// </summary>
public class IAPManager : MonoBehaviour
{
    public class Product
    {
        public string ProductId;
        public string LocalPriceString;
        public int SlamAmount;
    }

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
    /// True from a purchase request until the store or, for a paid one, the game server answers it.
    /// </summary>
    public bool IsShowingPurchasePopup { get; private set; }

    /// <summary>
    /// Raised once the game server has credited a paid purchase and the user's coins, slams and
    /// bills are updated.
    /// </summary>
    public event Action<string> PurchaseComplete;
    /// <summary>
    /// The code is an IAPErrors one: productNotFound, transactionFailed (not paid) or
    /// verificationFailed (the game server refused the receipt).
    /// </summary>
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
        Billing.BillingClient.Initialize(Array.ConvertAll(products, product => product.product_id));

        Debug.Log("IAPManager:FetchProducts " + products.Length + " products, " + StoreSlamProducts.Length + " of slams");
    }

    /// <summary>
    /// The billing service is asked on a later frame, as its answer would come. Not paid:
    /// PurchaseFailed. Paid: the receipt goes to the game server, and its answer raises
    /// PurchaseComplete or PurchaseFailed.
    /// </summary>
    public void BuyProductID(string productId)
    {
        backend.GlobalData.IapProduct product = findProduct(productId);

        IsShowingPurchasePopup = true;
        StartCoroutine(purchase(productId, product));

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

    private IEnumerator purchase(string productId, backend.GlobalData.IapProduct product)
    {
        yield return null;

        Billing.BillingClient.Purchase(productId, (paid, receipt, transactionId) =>
        {
            if (paid)
            {
                sendReceipt(product, receipt, transactionId);
            }
            else
            {
                fail(productId, product == null ? IAPErrors.productNotFound : IAPErrors.transactionFailed);
            }
        });
    }

    /// <summary>
    /// The receipt's quotes are escaped: the request JSON is built by hand, unescaped.
    /// </summary>
    private void sendReceipt(backend.GlobalData.IapProduct product, string receipt, string transactionId)
    {
        backend.User user = backend.UserManager.Instance.User;
        backend.BackendService.Instance.SendRequest(new backend.BuyProduct(new backend.BuyProduct.Params()
        {
            playerID = user.PlayerID,
            receipt = receipt.Replace("\"", "\\\""),
            productId = product.product_id,
            localCurrency = PRICE_CURRENCY,
            localPrice = product.price_usd.ToString("0.00", CultureInfo.InvariantCulture),
            transactionID = transactionId
        }, (response) =>
        {
            backend.ResponseRequest res = response as backend.ResponseRequest;
            if (res == null)
            {
                fail(product.product_id, IAPErrors.verificationFailed);
                return;
            }

            Newtonsoft.Json.Linq.JToken userJSON = res.JsonData["user"];
            user.SetCoins(backend.Utils.ParseProperty(userJSON, "coins", user.Coins), "buyProduct");
            user.SetSlams(backend.Utils.ParseProperty(userJSON, "slams", user.Slams), "buyProduct");
            user.SetBills(backend.Utils.ParseProperty(userJSON, "bills", user.Bills), "buyProduct");
            IsShowingPurchasePopup = false;

            if (ATManager.Instance != null)
            {
                ATManager.Instance.RecordIAPPurchased(ATManager.Instance.SessionStartedAtServerTime, ATManager.Instance.CustomSessionID,
                    transactionId, product.product_id, product.price_usd, PRICE_CURRENCY);
            }

            if (PurchaseComplete != null)
            {
                PurchaseComplete(product.product_id);
            }
        }));
    }

    private void fail(string productId, int errorCode)
    {
        IsShowingPurchasePopup = false;
        Debug.LogWarning("IAPManager: purchase of " + productId + " failed, code " + errorCode);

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
