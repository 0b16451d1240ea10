// The start: the Battle (Streets) space's challenge list, the street detail, the street signs and
// the tier table. The serialized arrays, which prefabs.json cannot hold, are set on the prefabs:
// ChallengePopup's cards are its ChallengeItem children, and each card and the street detail get a
// rarity slot per rarity (an icon with its count); each card's friends row gets the picture it
// clones for each friend.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Player.Scenes;

namespace Player
{
    public static class Battle
    {
        private const int Rarities = 7;

        public static void Build(Dictionary<string, GameObject> prefabs)
        {
            ChallengePopup challenges = prefabs["ChallengeDisplay"].GetComponent<ChallengePopup>();
            challenges.challengeItems = challenges.GetComponentsInChildren<ChallengeItem>(true);
            foreach (ChallengeItem card in challenges.challengeItems)
            {
                card.RarityDisplays = Slots(card.transform).Select(s => new ChallengeItem.RarityDisplay { Icon = s.Key, Amount = s.Value }).ToArray();
                Child<FacebookProfilePicHelper>(card.ProfilePictures, "FriendPicture");
                // A locked card shows its lock button and text on its locked panel.
                card.LockButton.transform.SetParent(card.ChallengeLockedPanel, false);
                card.ChallengeLockedText.transform.SetParent(card.ChallengeLockedPanel, false);
                card.ChallengeLockedText.gameObject.AddComponent<Text>();
            }
            DetailStreetViewPopup detail = prefabs["DetailStreetViewPopup"].GetComponent<DetailStreetViewPopup>();
            detail.RarityDisplays = Slots(detail.transform).Select(s => new DetailStreetViewPopup.RarityDisplay { Icon = s.Key, Amount = s.Value }).ToArray();
        }

        // The main scene's tier table, which the cards read for a locked street's text; the Battle
        // space's street signs (each opens its street's detail, and entering the space strikes
        // through those the player cannot play) and its buttons that open the free and prize packs.
        public static void Scene(Transform root, Dictionary<string, GameObject> prefabs)
        {
            Child<TierData>(root).TierNames = new[] { "Tier1", "Tier2", "Tier3" };
            StreetSigns signs = Child<StreetSigns>(root);
            signs.Signs = Streets.Select(id =>
            {
                Button sign = Child<Button>(signs.transform, "StreetSign" + id);
                sign.onClick.AddListener(() => SpaceController.Instance.ShowMatchDetails(id));
                return new StreetSigns.Sign { matchType = id, signObject = sign.gameObject, strikeThrough = Panel(sign.transform, "StrikeThrough" + id).gameObject };
            }).ToArray();
            SpaceManager spaces = root.GetComponentInChildren<SpaceManager>();
            spaces.Spaces.First(space => space.SpaceId == "Streets").OnEnterSpace.AddListener(signs.SetupSigns);
            RewardPacksManager packs = root.GetComponentInChildren<RewardPacksManager>();
            packs.freePackButton = PackButton(signs.transform, "FreePackButton", packs.OpenFreePack);
            packs.prizePackButton = PackButton(signs.transform, "PrizePackButton", packs.OpenPrizePack);
            packs.lootRig = LootRig(prefabs);
        }

        // A pack's button is hidden until the pack is ready.
        private static GameObject PackButton(Transform parent, string name, UnityEngine.Events.UnityAction open)
        {
            Button button = Child<Button>(parent, name);
            button.onClick.AddListener(open);
            button.gameObject.SetActive(false);
            return button.gameObject;
        }

        // The rig is made for each pack, as it destroys itself once it has shown one: it flies the
        // pack in along straight curves and shows the kiosk rig's caps, whose second (edge) material
        // it keeps, with a material per rarity. The pack's "Explode" clip shows the caps by its
        // event, then ends.
        private static GameObject LootRig(Dictionary<string, GameObject> prefabs)
        {
            LootRig rig = prefabs["LootRig"].GetComponent<LootRig>();
            rig.StartToShowAnimCurve = rig.ShowToOpenAnimCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            rig.RarityMats = rig.RarityFXMats = Enumerable.Range(0, Rarities).Select(i => new Material()).ToArray();
            rig.UnpackingCapsRef = prefabs["UnpackingCaps"];
            foreach (UnpackingCapsData.CapObjs cap in rig.UnpackingCapsRef.GetComponent<UnpackingCapsData>().CapObjects)
            {
                cap.CapObject.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
            }
            rig.PackRef.GetComponent<Animator>().AddState("Explode", new Collection.ClipEvents { Length = 1f, Events = new[] { "Exploded" }, Next = "Exploded" });
            return rig.gameObject;
        }

        // The game data's streets.
        private static readonly string[] Streets = { "1", "2", "3" };

        private static IEnumerable<KeyValuePair<Image, Text>> Slots(Transform parent)
        {
            for (int i = 1; i <= Rarities; i++)
            {
                Image icon = Child<Image>(parent, "RarityIcon" + i);
                yield return new KeyValuePair<Image, Text>(icon, Child<Text>(icon.transform, "RarityAmount" + i));
            }
        }
    }
}
