// The start: the kiosk space's objects, which Unity keeps in the main scene: the StoreManager with
// its vending rig, the rate-us check it runs after a pack, and the world canvas whose kiosk buttons
// are the pack offers (KioskItemController), each with its price.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Player.Scenes;

namespace Player
{
    public static class Kiosk
    {
        private const int CapsPerPack = 5;

        public static void Build(Transform root, Dictionary<string, GameObject> prefabs)
        {
            Child<StoreManager>(root, "StoreManager").VendingRigGameObject = VendingRig(root, prefabs);
            if (UnityEngine.Object.FindObjectsOfType<RateUsController>().Length == 0)
            {
                Child<RateUsController>(root, "RateUsController");
            }

            // The kiosk's buttons are on the world canvas; its collection buttons are left to the
            // collection.
            WorldUICanvas canvas = Child<WorldUICanvas>(root, "WorldUICanvas");
            canvas.gameObject.AddComponent<Canvas>();
            RectTransform kioskUI = Panel(canvas.transform, "KioskSpaceUI");
            KioskItemController controller = kioskUI.gameObject.AddComponent<KioskItemController>();
            Set(canvas, "kioskSpaceUI", kioskUI);
            Set(canvas, "kioskItemController", controller);
            Set(canvas, "defaultButtonClickSound", "ButtonClick");
            // The offers: the game data's kiosk entries give their product and price.
            Set(controller, "items", new[]
            {
                Item(kioskUI, "BuyStandardPack1", 1, false),
                Item(kioskUI, "BuyStandardPack5", 5, false),
                Item(kioskUI, "BuyPremiumPack1", 1, true),
                Item(kioskUI, "BuyPremiumPack5", 5, true)
            });
        }

        private static KioskItemController.KioskItem Item(Transform parent, string name, int packAmount, bool premium)
        {
            Button button = Child<Button>(parent, name);
            return new KioskItemController.KioskItem
            {
                PackAmount = packAmount,
                Premium = premium,
                BuyButton = button,
                PriceText = Child<Text>(button.transform, name.Replace("Buy", "") + "Price")
            };
        }

        // The rig stands on the table under the Kiosk camera spot; its caps are five caps with
        // their glows.
        private static GameObject VendingRig(Transform root, Dictionary<string, GameObject> prefabs)
        {
            GameObject rig = prefabs["VendingRig"];
            Vector3 spot = root.Find("KioskCamera").position;
            rig.transform.position = new Vector3(spot.x, 0f, spot.z);
            GameObject caps = prefabs["UnpackingCaps"];
            caps.GetComponent<UnpackingCapsData>().CapObjects = Enumerable.Range(1, CapsPerPack).Select(i => new UnpackingCapsData.CapObjs
            {
                CapObject = caps.transform.Find("Cap" + i).gameObject,
                FXObject = caps.transform.Find("FX" + i).gameObject
            }).ToArray();
            rig.GetComponent<VendingRig>().UnpackingCapsRef = caps;
            return rig;
        }

    }
}
