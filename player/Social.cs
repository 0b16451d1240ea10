// The start: the main scene's social objects (InviteManager with its invite texts),
// ShareManager's level-up share settings, and the inspector values of the invite popup and
// LevelUpPopup's share button that prefabs.json cannot hold.
using System.Collections.Generic;
using UnityEngine;
using static Player.Scenes;

namespace Player
{
    public static class Social
    {
        public static void Prefabs(Dictionary<string, GameObject> prefabs)
        {
            // The friend list counts the selected friends out of this many (its text starts "0/350").
            Set(prefabs["InviteForSlamsPopup"].GetComponent<InviteForSlamsPopup>(), "MaximumFriends", 350);
            // LevelUpPopup's share button field is the ShareButton it wires and hides.
            LevelUpPopup levelUp = prefabs["LevelUpPopup"].GetComponent<LevelUpPopup>();
            Transform blank = levelUp.transform.Find("shareButton");
            Set(levelUp, "shareButton", levelUp.transform.Find("ShareButton").GetComponent<UnityEngine.UI.Button>());
            UnityEngine.Object.Destroy(blank.gameObject);
        }

        public static void Build(Transform root)
        {
            InviteManager invites = Child<InviteManager>(root);
            invites.fbInviteTitle = "Free slams";
            invites.fbInviteMessage = "Come slam caps with me!";
        }

        // The level-up share: a page and a picture per level ("{lv}").
        public static void Share(ShareManager share)
        {
            Set(share, "levelUpContentUrl", "https://caps.example/");
            Set(share, "levelUpTitle", "Level up!");
            Set(share, "levelUpDescription", "I reached a new level.");
            Set(share, "levelUpPhotoUrl", "https://caps.example/levels/{lv}.png");
        }
    }
}
