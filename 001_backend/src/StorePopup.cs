using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using backend;

/// <summary>
/// The store, opened on the section asked for: the real-money products of the game data that give
/// coins, coupons or slams, each a button named after its product id, showing what it gives and its
/// price, that buys it through StoreManager.MakePurchase.
/// </summary>
public class StorePopup : BasePopup
{
    [SerializeField]
    private RectTransform coinsSection;
    [SerializeField]
    private RectTransform couponsSection;
    [SerializeField]
    private RectTransform slamsSection;

    /// <summary>
    /// A product's button, with its Text, cloned for each product.
    /// </summary>
    [SerializeField]
    private Button productButton;

    private readonly List<string> productIds = new List<string>();

    /// <summary>
    /// The product buttons are made here, before Start registers the popup's buttons; the sections
    /// stay hidden until shown.
    /// </summary>
    void Awake()
    {
        productButton.gameObject.SetActive(false);
        foreach (RectTransform section in new[] { coinsSection, couponsSection, slamsSection })
        {
            section.gameObject.SetActive(false);
        }

        foreach (GlobalData.IapProduct product in GlobalDataManager.Data.IapProducts)
        {
            string productType = IAPManager.Instance.GetProductType(product.product_id);
            RectTransform section = productType == "Coins" ? coinsSection : productType == "Coupon" ? couponsSection : productType == "Slam" ? slamsSection : null;
            if (section == null)
            {
                continue;
            }

            Button button = Instantiate(productButton);
            button.name = product.product_id;
            button.transform.SetParent(section, false);
            button.gameObject.SetActive(true);
            button.GetComponent<Text>().text = IAPManager.Instance.GetProductInfo(productType, product.product_id)["ProductAmount"] + " " + productType
                + " $" + product.price_usd.ToString("0.00", CultureInfo.InvariantCulture);
            productIds.Add(product.product_id);
        }
    }

    public override void SetupButtons()
    {
        base.SetupButtons();
        setupOnClickEventforButton("CloseButton", ClosePopup);
        foreach (string productId in productIds)
        {
            string id = productId;
            setupOnClickEventforButton(id, () => buy(id));
        }
    }

    public void ShowCoins(bool show)
    {
        coinsSection.gameObject.SetActive(show);
    }

    public void ShowCoupons(bool show)
    {
        couponsSection.gameObject.SetActive(show);
    }

    public void ShowSlams(bool show)
    {
        slamsSection.gameObject.SetActive(show);
    }

    /// <summary>
    /// EmptyPopup blocks input until the store answers: StoreManager's IAP callbacks close it.
    /// </summary>
    private void buy(string productId)
    {
        PopupManager.Instance.SpawnPopup("EmptyPopup", false, true, false);
        StoreManager.Instance.MakePurchase(productId);
    }
}
