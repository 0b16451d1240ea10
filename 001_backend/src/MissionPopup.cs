/*
 * A popup that shows three mission slots, each bound to mission entry slotIndex + 1 of the user's
 * Missions, and lets the player claim a finished mission, renew it, or unlock a locked slot.
 * Renewing and unlocking first require a rewarded video. PlayVideo stores the follow-up action and
 * clears videoRewarded, OnVideoRewarded sets that flag, and OnVideoClosed runs the action or
 * restores the slots. Start subscribes to ad availability, close and reward events, and ClosePopup
 * unsubscribes all three. PVP availability is switched off while the popup is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MissionPopup : BasePopup
{
    /// <summary>
    /// Serializable group of one slot's UI references. Each method sets a complete visible state
    /// for the slot. The nested class reads the outer class's private text constants.
    /// </summary>
    [Serializable]
    public class MissionSlot
    {
        public I2.Loc.LocalizationParamsManager Description;

        public Image RewardIconSlam;
        public Image RewardIconCupoun;
        public Image RewardIconCoin;
        public Text RewardAmount;

        public Image IconLock;
        public Image ProgressBar;
        public Image ProgressLock;
        public I2.Loc.LocalizationParamsManager ProgressText;

        public Button ClaimButton;
        public Button ChangeButton;
        public Button WatchButton;
        public I2.Loc.LocalizationParamsManager ButtonText;

        /// <summary>
        /// Hides the reward and progress bar and shows the lock. Only the Watch button remains, and
        /// it can be pressed only when a video is available.
        /// </summary>
        public void SetLockedState(bool videoAvailable)
        {
            RewardAmount.gameObject.SetActive(false);
            RewardIconCoin.gameObject.SetActive(false);
            RewardIconCupoun.gameObject.SetActive(false);
            RewardIconSlam.gameObject.SetActive(false);
            IconLock.gameObject.SetActive(true);
            ProgressBar.gameObject.SetActive(false);
            ProgressLock.gameObject.SetActive(true);
            ProgressText.gameObject.SetActive(true);
            ProgressText.SetParameterValue("_D_P_", lockedText, true);
            ClaimButton.gameObject.SetActive(false);
            ChangeButton.gameObject.SetActive(false);
            WatchButton.gameObject.SetActive(true);
            WatchButton.interactable = videoAvailable;

            Description.SetParameterValue("_D_P_", lockDescriptionText, true);
        }

        /// <summary>
        /// Shows the amount and exactly one matching icon. A reward type outside the three cases
        /// leaves the icons as they were.
        /// </summary>
        public void ShowRewardIcon(backend.MissionReward rewardType, int reward)
        {
            IconLock.gameObject.SetActive(false);
            RewardAmount.gameObject.SetActive(true);
            RewardAmount.text = reward.ToString();
            switch (rewardType)
            {
                case backend.MissionReward.Coin:
                    RewardIconCoin.gameObject.SetActive(true);
                    RewardIconCupoun.gameObject.SetActive(false);
                    RewardIconSlam.gameObject.SetActive(false);
                    break;
                case backend.MissionReward.Cupouns:
                    RewardIconCoin.gameObject.SetActive(false);
                    RewardIconCupoun.gameObject.SetActive(true);
                    RewardIconSlam.gameObject.SetActive(false);
                    break;
                case backend.MissionReward.Slams:
                    RewardIconCoin.gameObject.SetActive(false);
                    RewardIconCupoun.gameObject.SetActive(false);
                    RewardIconSlam.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// When collected equals goal, it shows "Completed!" with a full bar; otherwise it shows
        /// "collected / goal" and a proportional fill. For example, 3 of 10 shows "3 / 10" with
        /// fillAmount 0.3. A goal of 0 with 0 collected takes the equal branch, so it never divides
        /// by zero.
        /// </summary>
        public void ShowProgress(int collected, int goal)
        {
            ProgressLock.gameObject.SetActive(false);
            ProgressText.gameObject.SetActive(true);
            ProgressBar.gameObject.SetActive(true);

            if (collected == goal)
            {
                ProgressText.SetParameterValue("_D_P_", collectedText, true);
                ProgressBar.fillAmount = 1f;
            }
            else
            {
                ProgressText.SetParameterValue("_D_P_", string.Format("{0} / {1}", collected, goal), true);
                ProgressBar.fillAmount = ((float)collected) / goal;
            }
        }

        public void ShowClaimButton()
        {
            ClaimButton.gameObject.SetActive(true);
            ClaimButton.interactable = true;
            ChangeButton.gameObject.SetActive(false);
            WatchButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// remaining is in seconds. At 0, the button reads "Change" and can be pressed only when a
        /// video is available. Otherwise it shows a disabled countdown. Hours come from TotalHours,
        /// so 90000 s gives "25h 00m". Under an hour, minutes below 10 are bumped by one: 125 s
        /// gives "00h 03m" and 30 s gives "00h 01m", so "00h 00m" never appears.
        /// </summary>
        public void ShowChangeButton(int remaining, bool videoAvailable)
        {
            ClaimButton.gameObject.SetActive(false);
            ChangeButton.gameObject.SetActive(true);
            ChangeButton.interactable = true;
            WatchButton.gameObject.SetActive(false);
            if (remaining == 0)
            {
                ButtonText.SetParameterValue("_D_P_", changeText, true);
                ChangeButton.interactable = videoAvailable;
            }
            else
            {
                var span = System.TimeSpan.FromSeconds(remaining);
                var hours = (int)span.TotalHours;
                var minutes = span.Minutes;
                if (hours == 0 && minutes < 10)
                {
                    ++minutes;
                }
                ButtonText.SetParameterValue("_D_P_", string.Format("{0:D2}h {1:D2}m", hours, minutes), true);
                ChangeButton.interactable = false;
            }
        }
    }

    [SerializeField]
    private MissionSlot[] slots;

    private const string lockedText = "Locked";
    private const string collectedText = "Completed!";
    private const string changeText = "Change";
    private const string lockDescriptionText = "Watch video to unlock more missions";

    /// <summary>
    /// Last reported video availability; it decides whether the Watch and Change buttons can be
    /// pressed.
    /// </summary>
    private bool videoAvailable;
    /// <summary>
    /// Action to run after a rewarded video. It is set by PlayVideo and cleared by OnVideoClosed.
    /// </summary>
    private Action playCallback;
    /// <summary>
    /// Set only by the reward event, and reset on each PlayVideo so that a reward from an earlier
    /// video does not count.
    /// </summary>
    private bool videoRewarded;

    public override void Start()
    {
        base.Start();

        if (backend.UserManager.Instance)
        {
            backend.UserManager.Instance.User.PVP.IsAvailable = false;
        }

        // Registration also returns the current availability, so the first refresh already
        // reflects it.
        videoAvailable = AbstractAdsController.GetInstance().RegisterVideoAvailability(OnVideoAvailable);
        AbstractAdsController.GetInstance().RegisterVideoClosedEvent(OnVideoClosed);
        SupersonicEvents.onRewardedVideoAdRewardedEvent += OnVideoRewarded;

        RefreshSlots();
    }

    public override void ClosePopup()
    {
        AbstractAdsController.GetInstance().UnregisterVideoAvailability(OnVideoAvailable);
        AbstractAdsController.GetInstance().UnregisterVideoClosedEvent(OnVideoClosed);
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= OnVideoRewarded;

        base.ClosePopup();

        if (backend.UserManager.Instance)
        {
            backend.UserManager.Instance.User.PVP.IsAvailable = true;
        }
    }

    /// <summary>
    /// Slots 0 to 2 map to mission entries 1 to 3, so slots needs at least three elements and
    /// Missions must hold those entries.
    /// </summary>
    private void RefreshSlots()
    {
        RefreshSlot(0);
        RefreshSlot(1);
        RefreshSlot(2);
    }

    /// <summary>
    /// A locked mission shows only the locked state. Otherwise the reward and progress are drawn,
    /// followed by Claim when finished or the Change countdown when not.
    /// </summary>
    private void RefreshSlot(int slotIndex)
    {
        var slot = slots[slotIndex];
        var mission = backend.UserManager.Instance.User.Missions.Missions[slotIndex + 1];

        slot.Description.SetParameterValue("_D_P_", mission.Description, true);

        if (mission.Locked)
        {
            slot.SetLockedState(videoAvailable);
        }
        else
        {
            slot.ShowRewardIcon(mission.GetRewardType(), mission.GetReward());
            slot.ShowProgress(mission.Collected, mission.GetCollectionGoal());

            if (mission.IsFinished())
            {
                slot.ShowClaimButton();
            }
            else
            {
                slot.ShowChangeButton(mission.GetRemainingTime(), videoAvailable);
            }
        }
    }

    /// <summary>
    /// The Claim button is disabled at once to block repeat taps while the claim runs. Only this
    /// slot is redrawn, and only when the callback reports success.
    /// </summary>
    public void OnClaimButton(int slotIndex)
    {
        slots[slotIndex].ClaimButton.interactable = false;
        var mission = backend.UserManager.Instance.User.Missions.Missions[slotIndex + 1];
        mission.Claim((bool finished) =>
                {
                    if (finished)
                    {
                        RefreshSlot(slotIndex);
                    }
                });
    }

    /// <summary>
    /// Disabled during the video. The mission is looked up inside the callback, after the reward,
    /// and then renewed; on success every slot is redrawn.
    /// </summary>
    public void OnChangeButton(int slotIndex)
    {
        slots[slotIndex].ChangeButton.interactable = false;
        PlayVideo(() =>
                {
                    var mission = backend.UserManager.Instance.User.Missions.Missions[slotIndex + 1];
                    mission.Renew((bool finished) =>
                            {
                                if (finished)
                                {
                                    RefreshSlots();
                                }
                            });
                });
    }

    /// <summary>
    /// Same flow as OnChangeButton, but the mission is unlocked instead of renewed.
    /// </summary>
    public void OnWatchButton(int slotIndex)
    {
        slots[slotIndex].WatchButton.interactable = false;
        PlayVideo(() =>
                {
                    var mission = backend.UserManager.Instance.User.Missions.Missions[slotIndex + 1];
                    mission.Unlock((bool finished) =>
                            {
                                if (finished)
                                {
                                    RefreshSlots();
                                }
                            });
                });
    }

    /// <summary>
    /// Stores the new availability and redraws every slot, which updates which Watch and Change
    /// buttons can be pressed.
    /// </summary>
    private void OnVideoAvailable(bool isAvaliable)
    {
        videoAvailable = isAvaliable;
        RefreshSlots();
    }

    private void OnVideoRewarded(SupersonicPlacement placement)
    {
        videoRewarded = true;
    }

    /// <summary>
    /// The callback is cleared after the close, so a later close without PlayVideo does not run it
    /// again. It runs only for a video watched to its reward; otherwise the slots come back as
    /// they were.
    /// </summary>
    private void OnVideoClosed()
    {
        if (playCallback != null)
        {
            if (videoRewarded)
            {
                playCallback();
            }
            else
            {
                RefreshSlots();
            }
            playCallback = null;
        }
    }

    /// <summary>
    /// Overwrites any pending callback. The "adsMissionChange" placement is used for both renewing
    /// and unlocking.
    /// </summary>
    private void PlayVideo(Action finished)
    {
        playCallback = finished;
        videoRewarded = false;
        Supersonic.Agent.showRewardedVideo("adsMissionChange");
    }
}
