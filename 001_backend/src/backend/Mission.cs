/*
 * Combines a player's per-slot mission record with the static mission definition, looked up in
 * global data by mission ID, to expose progress, rewards and renewal timing. Progress starts from
 * the server's value and is then kept locally, capped at the goal. Claim, Renew and Unlock pass
 * the slot to the MissionEvents handler; only Unlock writes the handler's answer back into the
 * record.
 */
using System;
using backend;

namespace backend
{
    public class Mission
    {
        readonly MissionEvents events;
        readonly MissionData data;
        int collected;
        public Mission(MissionData data, MissionEvents events)
        {
            this.data = data;
            this.events = events;
            // Local progress starts at the server-reported value; later OnCollected calls change
            // only this copy, never data.condition_value.
            this.collected = data.condition_value;
        }

        public int ID
        {
            get { return data.mission_id; }
        }
        public int Condition
        {
            get { return GlobalData().mission_condition; }
        }
        public int Collected
        {
            get { return collected; }
        }
        public bool Locked
        {
            get { return data.locked; }
        }

        public int RewardCoin { get { return GlobalData().reward_coin; } }
        public int RewardSlam { get { return GlobalData().reward_slam; } }
        public int RewardCoupon { get { return GlobalData().reward_coupon; } }
        public string Description { get { return GlobalData().mission_description; } }
        public MissionType Type { get { return GlobalData().mission_type; } }
        public int Slot { get { return data.slot; } }

        public int GetReward()
        {
            // Returns the amount for whichever reward kind GetRewardType picks; the final 0 is
            // reached only for an enum value outside the three cases.
            MissionReward rewardType = GetRewardType();
            switch (rewardType)
            {
                case MissionReward.Coin: return GlobalData().reward_coin;
                case MissionReward.Cupouns: return GlobalData().reward_coupon;
                case MissionReward.Slams: return GlobalData().reward_slam;
            }
            return 0;
        }
        public int GetCollectionGoal()
        {
            return Condition;
        }

        /// <summary>
        /// Priority is coin, then coupon, then slams. With reward_coin 0 and reward_coupon 5 this
        /// reports coupons even if reward_slam is set; with both zero it reports slams whatever
        /// reward_slam holds.
        /// </summary>
        public MissionReward GetRewardType()
        {
            if (GlobalData().reward_coin > 0)
                return MissionReward.Coin;
            else if (GlobalData().reward_coupon > 0)
                return MissionReward.Cupouns;
            else
                return MissionReward.Slams;
        }

        public bool IsFinished()
        {
            return Collected >= Condition;
        }

        /// <summary>
        /// Example: goal 10, collected 8, OnCollected(5) gives 13, which is clamped to 10. Only the
        /// upper bound is clamped, so a negative amount can lower the count freely.
        /// </summary>
        public void OnCollected(int amount) {
            collected += amount;
            if (collected > Condition)
                collected = Condition;
        }

        /// <summary>
        /// Time left is renew_timestamp plus mission_refill_time seconds, minus the last server
        /// time, floored at 0 and truncated to whole seconds. For example, a refill time of 3600
        /// with the last renewal 1000 seconds ago yields 2600.
        /// </summary>
        public int GetRemainingTime()
        {
            DateTime _now = Utils.GetDateTimeFromMS(BackendService.Instance.LastServerTimeMS);
            TimeSpan _rewewalTime = TimeSpan.FromSeconds(GlobalDataManager.Data.Config.mission_refill_time);
            double timeLeftToRegenerateSec = (data.renew_timestamp + _rewewalTime - _now).TotalSeconds;
            if (timeLeftToRegenerateSec < 0)
                timeLeftToRegenerateSec = 0;
            return (int)timeLeftToRegenerateSec;
        }
        public void SetComplete()
        {
            this.collected = Condition;
        }

        /// <summary>
        /// A locked mission never renews; an unlocked one renews only once its refill time has
        /// fully elapsed.
        /// </summary>
        public bool CanRenew()
        {
            if (Locked) return false;
            int remainingTime = GetRemainingTime();
            return remainingTime == 0;
        }

        public void Claim(Action<bool> finished)
        {
            events.OnClaim(Slot, finished);
        }

        public void Renew(Action<bool> finished)
        {
            events.OnRenew(Slot, finished);
        }

        public void Unlock(Action<bool> finished)
        {
            // The handler's answer sets locked to the opposite of unlocked and stores the returned
            // renewal timestamp; finished is then called with true whatever unlocked was.
            events.OnUnlock(Slot,(unlocked, timestamp) =>
            {
                data.locked = (!unlocked);
                data.renew_timestamp = timestamp;
                finished(true);
            });
        }

        /// <summary>
        /// Looked up on every property read rather than cached.
        /// </summary>
        GlobalData.Mission GlobalData()
        {
            return GlobalDataManager.Data.GetMissionByID(ID);
        }
    }
}
