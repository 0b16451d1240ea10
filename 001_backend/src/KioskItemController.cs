using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The kiosk's pack offers: each item is a button of the kiosk space for a number of standard or
/// premium packs. Init finds the game data's kiosk entry for each item, shows its price (coins for
/// standard packs, coupons for premium ones) and makes a tap buy it through the store; an item that
/// the game data does not sell is hidden.
/// </summary>
public class KioskItemController : MonoBehaviour
{
    [Serializable]
    public class KioskItem
    {
        public int PackAmount;
        public bool Premium;
        public Button BuyButton;
        public Text PriceText;
    }

    [SerializeField]
    private KioskItem[] items;

    public void Init()
    {
        foreach (KioskItem item in items)
        {
            backend.GlobalData.Kiosk product = findProduct(item);
            item.BuyButton.gameObject.SetActive(product != null);
            if (product == null)
            {
                continue;
            }

            int coinCost;
            int couponCost;
            StoreManager.Instance.GetPrice(item.PackAmount, item.Premium, out coinCost, out couponCost);
            item.PriceText.text = (item.Premium ? couponCost : coinCost).ToString();

            string productId = product.product_id;
            if (item.Premium)
            {
                item.BuyButton.onClick.AddListener(() => StoreManager.Instance.BuyPremiumPack(productId));
            }
            else
            {
                item.BuyButton.onClick.AddListener(() => StoreManager.Instance.BuyStandardPack(productId));
            }
        }
    }

    /// <summary>
    /// The first kiosk entry with the item's pack amount and type, as StoreManager.GetPrice finds it.
    /// </summary>
    private static backend.GlobalData.Kiosk findProduct(KioskItem item)
    {
        string packType = item.Premium ? StoreManager.PACK_TYPE_PREMIUM : StoreManager.PACK_TYPE_NORMAL;
        foreach (backend.GlobalData.Kiosk kiosk in backend.GlobalDataManager.Data.Kiosks)
        {
            if (kiosk.pack_amount == item.PackAmount && kiosk.pack_type == packType)
            {
                return kiosk;
            }
        }
        return null;
    }
}
