// The start: the trophy space's missions screen. MissionPopup's slots, a serialized array that
// prefabs.json cannot hold, are set on its prefab from the children named with the slot's number
// (Description1, ClaimButton1, ...), and its buttons call the popup as the prefab's inspector
// listeners would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Trophy
    {
        private const int SlotCount = 3;

        public static void Build(Dictionary<string, GameObject> prefabs)
        {
            GameObject missions = prefabs["MissionPopup"];
            Scenes.Set(missions.GetComponent<MissionPopup>(), "slots", Enumerable.Range(1, SlotCount).Select(i => Slot(missions.transform, i)).ToArray());
            missions.AddComponent<MissionCalls>();
        }

        private static MissionPopup.MissionSlot Slot(Transform root, int i)
        {
            return new MissionPopup.MissionSlot
            {
                Description = Find<I2.Loc.LocalizationParamsManager>(root, "Description" + i),
                RewardIconSlam = Find<Image>(root, "RewardIconSlam" + i),
                RewardIconCupoun = Find<Image>(root, "RewardIconCupoun" + i),
                RewardIconCoin = Find<Image>(root, "RewardIconCoin" + i),
                RewardAmount = Find<Text>(root, "RewardAmount" + i),
                IconLock = Find<Image>(root, "IconLock" + i),
                ProgressBar = Find<Image>(root, "ProgressBar" + i),
                ProgressLock = Find<Image>(root, "ProgressLock" + i),
                ProgressText = Find<I2.Loc.LocalizationParamsManager>(root, "ProgressText" + i),
                ClaimButton = Find<Button>(root, "ClaimButton" + i),
                ChangeButton = Find<Button>(root, "ChangeButton" + i),
                WatchButton = Find<Button>(root, "WatchButton" + i),
                ButtonText = Find<I2.Loc.LocalizationParamsManager>(root, "ChangeButton" + i + "/ButtonText" + i)
            };
        }

        private static T Find<T>(Transform root, string path) where T : Component
        {
            return root.Find(path).GetComponent<T>();
        }

        // A clone's events start empty, so each popup's buttons are wired when it wakes: a slot's
        // buttons call the popup with the slot's index, CloseButton closes it.
        private class MissionCalls : MonoBehaviour
        {
            private void Awake()
            {
                MissionPopup popup = GetComponent<MissionPopup>();
                for (int i = 0; i < SlotCount; i++)
                {
                    int slot = i;
                    Find<Button>(transform, "ClaimButton" + (i + 1)).onClick.AddListener(() => popup.OnClaimButton(slot));
                    Find<Button>(transform, "ChangeButton" + (i + 1)).onClick.AddListener(() => popup.OnChangeButton(slot));
                    Find<Button>(transform, "WatchButton" + (i + 1)).onClick.AddListener(() => popup.OnWatchButton(slot));
                }
                Find<Button>(transform, "CloseButton").onClick.AddListener(popup.ClosePopup);
            }
        }
    }
}
