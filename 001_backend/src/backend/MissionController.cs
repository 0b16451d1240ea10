/*
 * Holds the player's missions keyed by slot, built from server JSON, and turns gameplay calls into
 * progress on every mission of the matching type. Claim, renew and unlock each send a request for
 * the mission in one slot to the backend. The response handler then updates user totals, slot
 * contents or analytics and reports the outcome through the caller's callback. A mission-complete
 * server event marks the matching mission done and lights the trophy badge. Analytics calls run
 * only when ATManager.Instance exists.
 */
namespace backend
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Analytics;

    /// <summary>
    /// Passes itself into every Mission it builds, and registers with BackendService in the
    /// constructor so server events reach OnServerEvent.
    /// </summary>
    public class MissionController : ServerEventReceiver, MissionEvents
    {
        private const int MISSION_COUNT = 3;

        private readonly User user;

        /// <summary>
        /// Keyed by the slot number sent by the server; every handler below indexes it by slot, so
        /// a slot missing from the dictionary throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, Mission> Missions { get; private set; }

        public MissionController(User user, JToken json)
        {
            this.Missions = new Dictionary<int, Mission>();

            this.user = user;
            BackendService.Instance.RegisterServerEvent(this);

            // A null json leaves Missions empty; two entries with the same slot make
            // Dictionary.Add throw.
            if (json != null)
            {
                var dataList = json.ToObject<List<MissionData>>();
                foreach (var data in dataList)
                {
                    this.Missions.Add(data.slot, new Mission(data, this));
                }
            }
        }

        void MissionEvents.OnClaim(int slot, Action<bool> finished)
        {
            // The request names the mission currently in the slot; a response that is not a
            // ResponseRequest counts as failure.
            var request = new ClaimMission(new ClaimMission.Params
            {
                playerID = this.user.PlayerID,
                missionID = this.Missions[slot].ID
            }, response =>
            {
                ResponseRequest responseRequest = response as ResponseRequest;
                if (responseRequest != null)
                {
                    // These values go to SetSlams, SetCoins and SetBills, so they replace the
                    // user's amounts rather than being added to them.
                    var newSlam = Utils.ParseProperty(responseRequest.JsonData["user"], "slams", 0);
                    var newCoin = Utils.ParseProperty(responseRequest.JsonData["user"], "coins", 0);
                    var newCoupon =  Utils.ParseProperty(responseRequest.JsonData["user"], "bills", 0);
                    // The claimed mission's ID is captured before the slot is overwritten, so
                    // analytics can report both the claimed ID and the replacement's ID.
                    var id = this.Missions[slot].ID;

                    this.user.SetSlams(newSlam, "claimMission");
                    this.user.SetCoins(newCoin, "claimMission");
                    this.user.SetBills(newCoupon, "claimMission");
                    this.Missions[slot] = new Mission(responseRequest.JsonData["mission"].ToObject<MissionData>(), this);

                    // The caller is told of success before analytics, the trophy badge, the top
                    // panel and OnClaimFinished run.
                    finished(true);

                    if (ATManager.Instance != null)
                    {
                        // The replacement is reported as new with reason "Claimed", and the claim
                        // itself is reported with the old ID and the new totals.
                        ATManager.Instance.RecordMissionGotNew(this.Missions[slot].ID, slot, "Claimed");
                        ATManager.Instance.RecordMissionClaimed(id, slot, newCoin, newCoupon, newSlam);
                    }

                    // Recomputed over all slots because the fresh mission here may be unfinished
                    // while another slot is still finished.
                    MainSceneUIManager.Instance.UpdateTrophyNotification(this.IsClaimableMission());
                    MainSceneUIManager.Instance.UpdateAllUIElements(false);
                    if (OnClaimFinished != null)
                    {
                       OnClaimFinished();
                    }
                }
                else{
                    finished(false);
                }
            });

            BackendService.Instance.SendRequest(request);
        }

        void MissionEvents.OnRenew(int slot, Action<bool> finished)
        {
            var request = new RenewMission(new RenewMission.Params
            {
                playerID = this.user.PlayerID,
                missionID = this.Missions[slot].ID
            }, response =>
            {
                ResponseRequest responseRequest = response as ResponseRequest;
                if (responseRequest != null)
                {
                    // The replacement is stored only after analytics, because RecordMissionChanged
                    // must read the old mission's rewards and progress.
                    Mission newMission = new Mission(responseRequest.JsonData["mission"].ToObject<MissionData>(), this);

                    if (ATManager.Instance != null)
                    {
                        ATManager.Instance.RecordMissionGotNew(newMission.ID, slot, "Changed");
                        // Progress is Collected divided by GetCollectionGoal as floats; for
                        // example, 3 of 10 gives 0.3.
                        ATManager.Instance.RecordMissionChanged(
                            this.Missions[slot].ID, slot,
                            this.Missions[slot].RewardCoin,
                            this.Missions[slot].RewardCoupon,
                            this.Missions[slot].RewardSlam,
                            (float)this.Missions[slot].Collected / (float)this.Missions[slot].GetCollectionGoal()
                        );
                    }

                    this.Missions[slot] = newMission;
                    finished(true);
                }
                else{
                    finished(false);
                }
            });

            BackendService.Instance.SendRequest(request);
        }

        void MissionEvents.OnUnlock(int slot, Action<bool, DateTime> finished)
        {
            var request = new UnlockMission(new UnlockMission.Params
            {
                playerID = this.user.PlayerID,
                missionID = this.Missions[slot].ID
            }, response =>
            {
                ResponseRequest responseRequest = response as ResponseRequest;
                if (responseRequest != null)
                {
                    // 언락에 성공했다
                    bool unlocked = responseRequest.JsonData["unlocked"].ToObject<bool>();
                    // Both the unlocked flag and the renew timestamp go to the caller, and the
                    // slot unlock is recorded whatever the flag says.
                    DateTime timeStamp = responseRequest.JsonData["renew_timestamp"].ToObject<DateTime>();
                    finished(unlocked, timeStamp);

                    if (ATManager.Instance != null)
                    {
                        ATManager.Instance.RecordMissionSlotUnlocked(slot);
                    }
                }
            });

            BackendService.Instance.SendRequest(request);
        }

        void ServerEventReceiver.OnServerEvent(ServerEvent serverEvent)
        {
            // Other server event types are ignored here.
            if (serverEvent.ServerEventType == ServerEvent.EventType.MissionComplete)
            {
                var id = serverEvent.JsonData["mission_id"].ToObject<int>(); //! 미션 다 만족 시, 서버가 여기로 "SERVER_EVENT"를 보냄. 받아서 completed_yn을 바꿔준다
                foreach (var mission in this.Missions.Values)
                {
                    if (mission.ID == id)
                    {
                        mission.SetComplete();
                        MainSceneUIManager.Instance.UpdateTrophyNotification(true);
                        // Only the first mission with that ID is marked complete.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// One flip can count toward up to three mission types: amount for flipped caps, plus one
        /// each for a stack clear and a full-stack clear.
        /// </summary>
        public void OnFlipCap(int amount, bool stackClear, bool fullStackClear)
        {
            this.OnCollected(MissionType.mission_flip_cap, amount);
            if (stackClear)
            {
                this.OnCollected(MissionType.mission_stack_clear, 1);
            }
            if (fullStackClear)
            {
                this.OnCollected(MissionType.mission_full_stack_flip, 1);
            }
        }

        public void OnUnlockSlammer()
        {
            this.OnCollected(MissionType.mission_unlock_slammer, 1);
        }

        /// <summary>
        /// Optional listener raised last in a successful claim, after the UI refresh.
        /// </summary>
        public Action OnClaimFinished;

        public void OnOpenPack(bool premium, int amount)
        {
            this.OnCollected(premium ? MissionType.mission_premium_pack : MissionType.mission_normal_pack, amount);
        }

        public void OnAcceptPVP()
        {
            this.OnCollected(MissionType.mission_accept_pvp, 1);
        }

        public void OnReshuffle()
        {
            this.OnCollected(MissionType.mission_reshuffle, 1);
        }

        /// <summary>
        /// Returns true at the first finished mission and false for an empty dictionary.
        /// </summary>
        public bool IsClaimableMission()
        {
            foreach (var pair in this.Missions)
            {
                if (pair.Value.IsFinished())
                {
                    return true;
                }
            }
            return false;
        }

        public void OnWinPVP(int streetID)
        {
            // Street IDs 1 to 7 map to their own win mission types; any other ID counts toward
            // nothing.
            switch (streetID)
            {
                case 1:
                    this.OnCollected(MissionType.mission_win_pvp_1, 1);
                    break;
                case 2:
                    this.OnCollected(MissionType.mission_win_pvp_2, 1);
                    break;
                case 3:
                    this.OnCollected(MissionType.mission_win_pvp_3, 1);
                    break;
                case 4:
                    this.OnCollected(MissionType.mission_win_pvp_4, 1);
                    break;
                case 5:
                    this.OnCollected(MissionType.mission_win_pvp_5, 1);
                    break;
                case 6:
                    this.OnCollected(MissionType.mission_win_pvp_6, 1);
                    break;
                case 7:
                    this.OnCollected(MissionType.mission_win_pvp_7, 1);
                    break;
            }
        }

        /// <summary>
        /// Every mission of the given type progresses, so two slots with the same type both receive
        /// the amount.
        /// </summary>
        private void OnCollected(MissionType type, int amount)
        {
            foreach (var mission in this.Missions.Values)
            {
                if (mission.Type == type)
                {
                    mission.OnCollected(amount);
                }
            }
        }
    }
}
