// Stand-in for the game's server: plain, players in memory, answers the client's wire protocol. This is a player record.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// One player, kept in memory only. The field names follow the wire names of the user block
    /// (User.ParseUserData and the models Cap, Slammer, Achievement, InviteRewards, RewardPacksData).
    /// </summary>
    public class Player
    {
        public string PlayerId;
        public string FbId;
        /// <summary>As the client sent it: already URI-escaped.</summary>
        public string DisplayName;
        public string Region;
        public DateTime CreatedAt;
        public string LastSlamCount;
        public int Slams;
        public int Xp;
        public int Tier;
        public int Bills;
        public int Coins;
        public int SlammerId;
        public int Level;
        public int TotalDraw;
        public int TotalWin;
        public int TotalLose;
        public int Combo;
        public float TotalUsdSpent;
        /// <summary>How many slams in a row since the log-in (get_user), up to the last one, flipped at least one cap.</summary>
        public int Streak;
        /// <summary>The UTC day of the last stack clear that paid bill_first_daily_stack.</summary>
        public DateTime DailyStackDay;
        /// <summary>cap_id → amount.</summary>
        public SortedDictionary<int, int> Caps = new SortedDictionary<int, int>();
        /// <summary>The caps marked new (sent as new_unlocked 1): got for the first time, until mark_set_view of their set.</summary>
        public SortedSet<int> NewCaps = new SortedSet<int>();
        /// <summary>slammer_id → status, as the SlammerStatus names (Locked, Available, Equipped).</summary>
        public SortedDictionary<int, string> Slammers = new SortedDictionary<int, string>();
        public List<MissionSlot> Missions = new List<MissionSlot>();
        public JArray Achievements = new JArray();
        public int InstallReward;
        public int ReferralReward;
        public List<string> Inviters = new List<string>();
        public int FreePackAmount;
        public int LootPackAmount;
        public int LootPackPvpWins;
        public long LastFreePackClaimTime;
        public long LastLootPackClaimTime;
        /// <summary>The last send_device_info and send_facebook_info parameters, as sent.</summary>
        public Dictionary<string, string> DeviceInfo = new Dictionary<string, string>();
        public Dictionary<string, string> FacebookInfo = new Dictionary<string, string>();

        public class MissionSlot
        {
            public int MissionId;
            public string MissionType;
            public int Slot;
            public bool Locked;
            public int ConditionValue;
            public DateTime RenewTimestamp;
        }

        /// <summary>
        /// A new player: the values of the data's "new_player" (coins, bills, xp, level, tier,
        /// slammer_id, free_pack_amount), slams = max_slam_refillable, the caps of starter_caps_1 (a
        /// repeated id adds to its amount), the equipped slammer, and the first three missions of the
        /// data in slots 1 to 3, slot 3 locked (unlock_mission opens it).
        /// </summary>
        public static Player Create(GameData data, string playerId, string fbId, string displayName, string region)
        {
            DateTime now = DateTime.UtcNow;
            Player p = new Player();
            p.PlayerId = playerId;
            p.FbId = fbId;
            p.DisplayName = displayName;
            p.Region = region;
            p.CreatedAt = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
            p.LastSlamCount = new DateTimeOffset(p.CreatedAt).ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);
            p.Coins = data.StartValue("coins", 500);
            p.Bills = data.StartValue("bills", 10);
            p.Xp = data.StartValue("xp", 0);
            p.Level = data.StartValue("level", 1);
            p.Tier = data.StartValue("tier", 1);
            p.SlammerId = data.StartValue("slammer_id", 0);
            p.Slams = data.StartValue("max_slam_refillable", 10);
            p.FreePackAmount = data.StartValue("free_pack_amount", 0);
            p.LastFreePackClaimTime = new DateTimeOffset(p.CreatedAt).ToUnixTimeMilliseconds();
            foreach (int capId in data.ConfigArray("starter_caps_1"))
            {
                int amount;
                p.Caps.TryGetValue(capId, out amount);
                p.Caps[capId] = amount + 1;
            }
            p.Slammers[p.SlammerId] = "Equipped";
            int slot = 1;
            foreach (JToken mission in data.Items("mission"))
            {
                if (slot > 3)
                {
                    break;
                }
                p.Missions.Add(new MissionSlot
                {
                    MissionId = (int)mission["mission_id"],
                    MissionType = (string)mission["mission_type"],
                    Slot = slot,
                    Locked = slot == 3,
                    ConditionValue = 0,
                    RenewTimestamp = p.CreatedAt
                });
                slot++;
            }
            return p;
        }

        /// <summary>
        /// Adds the slams refilled since LastSlamCount: slam_amount_per_refill per whole
        /// slam_refill_time seconds, up to max_slam_refillable, and moves LastSlamCount on by those
        /// periods. At or above the maximum no refill is counting, so LastSlamCount is now.
        /// </summary>
        public void Refill(GameData data, long now)
        {
            int max = data.ConfigInt("max_slam_refillable", 10);
            long period = data.ConfigInt("slam_refill_time", 600) * 1000L;
            long last = long.Parse(LastSlamCount, CultureInfo.InvariantCulture);
            if (Slams < max && period > 0 && now - last >= period)
            {
                long refills = (now - last) / period;
                Slams = (int)Math.Min(max, Slams + refills * data.ConfigInt("slam_amount_per_refill", 1));
                last += refills * period;
            }
            if (Slams >= max)
            {
                last = now;
            }
            LastSlamCount = last.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pays one slam that flipped these caps and returns {slams, coins, bills, xp, level}.
        /// Coins (when paid) are the client's CoinsCalculator.Calculate, in the same float steps;
        /// xp (when given) is the sum of the caps' xp, and each level of single_player whose
        /// xp_required the total reaches is entered, paying that row's lv_up_coin, lv_up_slam and
        /// lv_up_coupon (bills). The streak then goes up by one, or back to 0 when no cap flipped. A
        /// cleared stack is paid as ClearStack says and sent as "stack_clear".
        /// </summary>
        public JObject Slam(GameData data, List<int> caps, bool fullStack, bool stackFlipped, bool payCoins, bool giveXp, long now)
        {
            if (payCoins && caps.Count > 0)
            {
                float perValue = data.ConfigInt("single_coin_multiplier", 1);
                float coins = 0;
                foreach (int cap in caps)
                {
                    coins += (data.CapValue(cap) * perValue);
                }
                if (fullStack)
                {
                    coins *= (1 + caps.Count * data.ConfigFloat("fsf_bonus_multiplier", 0f));
                }
                else if (caps.Count >= 2)
                {
                    coins *= (1 + caps.Count * data.ConfigFloat("combo_multiplier", 0f) + Streak * data.ConfigFloat("streak_multiplier", 0f));
                }
                coins *= data.SlammerCoinBonus(SlammerId);
                Coins += (int)Math.Round(coins, MidpointRounding.ToEven);
            }
            if (giveXp)
            {
                foreach (int cap in caps)
                {
                    Xp += data.CapExp(cap);
                }
                List<JToken> levels = new List<JToken>(data.Items("single_player"));
                while (Level < levels.Count && Xp >= (int)levels[Level]["xp_required"])
                {
                    JToken row = levels[Level];
                    Level++;
                    Coins += (int)row["lv_up_coin"];
                    Slams += (int)row["lv_up_slam"];
                    Bills += (int)row["lv_up_coupon"];
                }
            }
            Streak = caps.Count > 0 ? Streak + 1 : 0;
            JObject stackClear = stackFlipped ? ClearStack(data, now) : null;
            JObject result = new JObject { ["slams"] = Slams, ["coins"] = Coins, ["bills"] = Bills, ["xp"] = Xp, ["level"] = Level };
            if (stackClear != null)
            {
                result["stack_clear"] = stackClear;
            }
            return result;
        }

        /// <summary>
        /// Pays a cleared stack and returns it as ClearStackBonus: game_config
        /// caps_flipped_coin_bonus and skill_rating_coin_bonus in coins, and bill_first_daily_stack
        /// in bills for the first cleared stack of the UTC day (0 after it).
        /// </summary>
        private JObject ClearStack(GameData data, long now)
        {
            int capsBonus = data.ConfigInt("caps_flipped_coin_bonus", 0);
            int skillBonus = data.ConfigInt("skill_rating_coin_bonus", 0);
            DateTime today = DateTimeOffset.FromUnixTimeMilliseconds(now).UtcDateTime.Date;
            int bills = DailyStackDay == today ? 0 : data.ConfigInt("bill_first_daily_stack", 0);
            DailyStackDay = today;
            Coins += capsBonus + skillBonus;
            Bills += bills;
            return new JObject
            {
                ["caps_flipped_coin_bonus"] = capsBonus,
                ["skill_rating_coin_bonus"] = skillBonus,
                ["bill_first_daily_stack"] = bills
            };
        }

        /// <summary>
        /// The user block of register_user, get_user and get_facebook_user: every key
        /// User.ParseUserData reads, in its order.
        /// </summary>
        public JObject UserBlock(GameData data)
        {
            JObject user = new JObject();
            user["display_name"] = DisplayName;
            user["player_id"] = PlayerId;
            user["fb_id"] = FbId;
            user["last_slam_count"] = LastSlamCount;
            user["slams"] = Slams;
            user["xp"] = Xp;
            user["tier"] = Tier;
            user["bills"] = Bills;
            user["coins"] = Coins;
            user["slammer_id"] = SlammerId;
            user["level"] = Level;
            user["total_draw"] = TotalDraw;
            user["total_win"] = TotalWin;
            user["total_lose"] = TotalLose;
            user["combo"] = Combo;
            user["total_usd_spent"] = TotalUsdSpent;
            user["region"] = Region;
            user["created_at"] = Iso(CreatedAt);

            JArray missions = new JArray();
            foreach (MissionSlot m in Missions)
            {
                missions.Add(MissionEntry(m));
            }

            return new JObject
            {
                ["user"] = user,
                ["missions"] = missions,
                ["invite_rewards"] = new JObject
                {
                    ["install_reward"] = InstallReward,
                    ["referral_reward"] = ReferralReward,
                    ["inviters"] = new JArray(Inviters.ToArray())
                },
                ["caps"] = CapsBlock(data),
                ["achievements"] = Achievements.DeepClone(),
                ["slammers"] = SlammersBlock(),
                ["rewards"] = RewardsBlock(data)
            };
        }

        /// <summary>A mission slot as MissionData (user block, claim_mission, renew_mission).</summary>
        public static JObject MissionEntry(MissionSlot m)
        {
            return new JObject
            {
                ["mission_id"] = m.MissionId,
                ["locked"] = m.Locked,
                ["condition_value"] = m.ConditionValue,
                ["renew_timestamp"] = Iso(m.RenewTimestamp),
                ["slot"] = m.Slot,
                ["mission_type"] = m.MissionType
            };
        }

        /// <summary>The slot holding that mission, or null.</summary>
        public MissionSlot FindMission(int missionId)
        {
            return Missions.Find(m => m.MissionId == missionId);
        }

        /// <summary>
        /// Adds amount to the progress (condition_value) of each unlocked slot whose mission is of
        /// that type, up to the mission's goal (mission_condition), and returns the ids of the
        /// missions that reach the goal now.
        /// </summary>
        public List<int> CountMission(GameData data, string type, int amount)
        {
            List<int> reached = new List<int>();
            foreach (MissionSlot m in Missions)
            {
                int goal = data.MissionGoal(m.MissionId);
                if (m.Locked || m.MissionType != type || amount <= 0 || m.ConditionValue >= goal)
                {
                    continue;
                }
                m.ConditionValue = Math.Min(goal, m.ConditionValue + amount);
                if (m.ConditionValue >= goal)
                {
                    reached.Add(m.MissionId);
                }
            }
            return reached;
        }

        /// <summary>
        /// Puts a new mission in the slot: the first mission of the data after the slot's one
        /// (going round) that no slot holds, with no progress and renewed now.
        /// </summary>
        public void NextMission(GameData data, MissionSlot slot, DateTime now)
        {
            List<JToken> all = new List<JToken>(data.Items("mission"));
            int at = all.FindIndex(m => (int)m["mission_id"] == slot.MissionId);
            for (int i = 1; i <= all.Count; i++)
            {
                JToken mission = all[(at + i) % all.Count];
                if (FindMission((int)mission["mission_id"]) == null)
                {
                    slot.MissionId = (int)mission["mission_id"];
                    slot.MissionType = (string)mission["mission_type"];
                    break;
                }
            }
            slot.ConditionValue = 0;
            slot.RenewTimestamp = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// The leaderboard score: game_config score_initial + total_win × score_multiplier_wins −
        /// total_lose × score_multiplier_loses + total_draw × score_multiplier_draws.
        /// </summary>
        public int Score(GameData data)
        {
            return data.ConfigInt("score_initial", 0) + TotalWin * data.ConfigInt("score_multiplier_wins", 0)
                - TotalLose * data.ConfigInt("score_multiplier_loses", 0) + TotalDraw * data.ConfigInt("score_multiplier_draws", 0);
        }

        /// <summary>
        /// The reward packs as RewardPacksData (user block, claim_pack). The loot packs are stocked
        /// first: their amount is raised to the whole lootpack_refill_time periods since the last
        /// loot claim, at most lootpack_max_refillable (a player who never claimed one has that many).
        /// </summary>
        public JObject RewardsBlock(GameData data)
        {
            long period = data.ConfigInt("lootpack_refill_time", 0) * 1000L;
            if (period > 0)
            {
                LootPackAmount = (int)Math.Max(LootPackAmount, Math.Min(data.ConfigInt("lootpack_max_refillable", 1),
                    (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - LastLootPackClaimTime) / period));
            }
            return new JObject
            {
                ["free_pack_amount"] = FreePackAmount,
                ["loot_pack_amount"] = LootPackAmount,
                ["loot_pack_pvp_wins"] = LootPackPvpWins,
                ["last_free_pack_claim_time"] = LastFreePackClaimTime,
                ["last_loot_pack_claim_time"] = LastLootPackClaimTime
            };
        }

        /// <summary>The collection as Cap entries, one per cap id with its amount (user block, refresh_collection).</summary>
        public JArray CapsBlock(GameData data)
        {
            JArray caps = new JArray();
            foreach (KeyValuePair<int, int> cap in Caps)
            {
                caps.Add(CapEntry(data, cap.Key, cap.Value));
            }
            return caps;
        }

        /// <summary>The slammers as Slammer entries {slammer_id, status}.</summary>
        public JArray SlammersBlock()
        {
            JArray slammers = new JArray();
            foreach (KeyValuePair<int, string> slammer in Slammers)
            {
                slammers.Add(new JObject { ["slammer_id"] = slammer.Key, ["status"] = slammer.Value });
            }
            return slammers;
        }

        /// <summary>
        /// Adds one copy of each cap of the list and returns one Cap entry per item, amount 1, in
        /// the list's order. A cap the player did not own is marked new.
        /// </summary>
        public JArray AddCaps(GameData data, List<int> caps)
        {
            JArray entries = new JArray();
            foreach (int capId in caps)
            {
                int amount;
                if (!Caps.TryGetValue(capId, out amount))
                {
                    NewCaps.Add(capId);
                }
                Caps[capId] = amount + 1;
                entries.Add(CapEntry(data, capId, 1));
            }
            return entries;
        }

        /// <summary>
        /// The tier as the client's User.UpdateTierNumber sets it: the highest N whose
        /// slammer_tier_require[N-1] the number of Available and Equipped slammers reaches; kept
        /// when none is reached.
        /// </summary>
        public void UpdateTier(GameData data)
        {
            int unlocked = 0;
            foreach (string status in Slammers.Values)
            {
                if (status == "Available" || status == "Equipped")
                {
                    unlocked++;
                }
            }
            List<int> require = data.ConfigArray("slammer_tier_require");
            for (int tier = require.Count - 1; tier >= 0; tier--)
            {
                if (unlocked >= require[tier])
                {
                    Tier = tier + 1;
                    return;
                }
            }
        }

        private JObject CapEntry(GameData data, int capId, int amount)
        {
            return new JObject
            {
                ["cap_id"] = capId,
                ["set_id"] = data.CapSet(capId),
                ["amount"] = amount,
                ["locked"] = 0,
                ["new_unlocked"] = NewCaps.Contains(capId) ? 1 : 0
            };
        }

        /// <summary>UTC, ISO 8601 with milliseconds, e.g. "2024-05-01T12:00:00.123Z".</summary>
        public static string Iso(DateTime time)
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }
    }
}
