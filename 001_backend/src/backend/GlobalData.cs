/*
 * Holds the game's whole configuration as deserialized by Json.NET from one JSON object: each
 * top-level field maps to a named key through JsonProperty, and each nested class takes its
 * members from keys spelled like its fields. Several list fields arrive as bracketed strings
 * rather than JSON arrays and are turned into arrays by ArrayConverter. GlobalDataManager produces
 * the instance, and the lookup methods at the end search or index the loaded arrays, so those
 * arrays must be non-null when they are called.
 */
using Newtonsoft.Json;
using System;

namespace backend
{
    public class GlobalData
    {
        [JsonProperty("game_config")]
        public GameConfig Config;

        /// <summary>
        /// The JSON key is singular, mission, though the field holds an array.
        /// </summary>
        [JsonProperty("mission")]
        public Mission[] Missions;

        [JsonProperty("caps")]
        public Cap[] Caps;

        [JsonProperty("rarity")]
        public Rarity[] Rarities;

        [JsonProperty("single_player")]
        public SinglePlayer[] SinglePlayers;

        [JsonProperty("streets")]
        public Street[] Streets;

        [JsonProperty("series")]
        public Serie[] Series;

        [JsonProperty("sets")]
        public Set[] Sets;

        /// <summary>
        /// packs is an object with two named packs, not an array, hence the single Packs field.
        /// </summary>
        [JsonProperty("packs")]
        public Packs Pack;

        /// <summary>
        /// These are the purchasable store products; the coin-priced offers live in Kiosks instead,
        /// which GetProductByID searches.
        /// </summary>
        [JsonProperty("iap_product")]
        public IapProduct[] IapProducts;

        [JsonProperty("slammers")]
        public Slammer[] Slammers;

        [JsonProperty("kiosk")]
        public Kiosk[] Kiosks;

        [JsonProperty("achievement")]
        public Achievement[] Achievements;

        [JsonProperty("asset_bundles")]
        public AssetBundle[] AssetBundles;

        /// <summary>
        /// Scalar tuning values read by key; a key missing from the JSON leaves its field at 0, 0.0
        /// or null.
        /// </summary>
        [Serializable]
        public class GameConfig
        {
            /// <summary>
            /// Read from a bracketed comma-separated string into a string array, each element kept
            /// as text.
            /// </summary>
            [JsonConverter(typeof(ArrayConverter<string>))]
            public string[] current_version;
            public int normal_pack_lot_size;
            public int premium_pack_lot_size;
            public int invite_friends_interval;
            public int invite_send_slam_reward;
            public int invite_referral_coin_reward;
            public int invite_install_coin_reward;
            public int organic_fb_login_coin_reward;            
            public int max_pvp_latency;
            public int leaderboard_player_limit;
            public int slam_amount_per_refill;
            public int slam_refill_time;
            public int max_slam_refillable;
            public int pvp_timeout;
            public int session_timeout;
            public int pvp_declined_gift_coin;
            /// <summary>
            /// Parsed by ArrayConverter&lt;int&gt;; a piece that is not an integer makes the whole
            /// GlobalData parse fail.
            /// </summary>
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] slammer_tier_require;
            public int single_coin_multiplier;
            public float fsf_bonus_multiplier;
            public float combo_multiplier;
            public float streak_multiplier;
            public int single_multiplier;
            public int shuffle_coin_cost;
            /// <summary>
            /// Three numbered pairs of starter_caps and starter_pack lists follow, each an int
            /// array read from a bracketed string.
            /// </summary>
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] starter_caps_1;
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] starter_pack_1;
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] starter_caps_2;
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] starter_pack_2;
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] starter_caps_3;
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] starter_pack_3;
            public string freepack_product_id;
            public int freepack_refill_time;
            public int freepack_max_refillable;
            public string lootpack_product_id;
            public int lootpack_refill_time;
            public int lootpack_max_refillable;
            public int lootpack_win_to_open;
            public int mission_refill_time;
            public int score_initial;
            public int score_multiplier_wins;
            public int score_multiplier_loses;
            public int score_multiplier_draws;
        }

        /// <summary>
        /// GetMissionByID finds a row by position id-1, so it returns the row whose mission_id
        /// equals id only when rows are stored in that order starting from 1.
        /// </summary>
        [Serializable]
        public class Mission
        {
            public int mission_id;
            /// <summary>
            /// mission_type is turned into a MissionType by EnumConverter.
            /// </summary>
            [JsonConverter(typeof(EnumConverter<MissionType>))]
            public MissionType mission_type;
            public int mission_condition;
            public int reward_coin;
            public int reward_slam;
            public int reward_coupon;
            public string mission_description;
        }

        /// <summary>
        /// tags and tier arrive as bracketed strings and become a string array and an int array.
        /// </summary>
        [Serializable]
        public class Cap
        {
            public int cap_id;
            public int set_id;
            [JsonConverter(typeof(ArrayConverter<string>))]
            public string[] tags;
            public int set_order;
            public int rarity;
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] tier;
            public int ovr_drop_chance;
            public int ovr_value;
            public int ovr_cbv;
            public int ovr_csv;
            public int ovr_cost_tier;
            public string material_front;
            public string material_back;
            public string texture_front;
            public string texture_back;
            public string cap_name;
        }

        /// <summary>
        /// stack_chance, gdr_normal and gdr_premium are floats; premium is an int, not a bool.
        /// </summary>
        [Serializable]
        public class Rarity
        {
            public int rarity;
            public int cap_value;
            public int xp_value;
            public float stack_chance;
            public float gdr_normal;
            public float gdr_premium;
            public int premium;
            public int score_value;
        }
        
        /// <summary>
        /// Nothing here indexes these rows, so their order in the array is whatever the JSON gives;
        /// cap_r1 to cap_r7 are seven separate ints.
        /// </summary>
        [Serializable]
        public class SinglePlayer
        {
            public int level;
            public int xp_required;
            public int stack_size;
            public int cap_r1;
            public int cap_r2;
            public int cap_r3;
            public int cap_r4;
            public int cap_r5;
            public int cap_r6;
            public int cap_r7;
            public int lv_up_coin;
            public int lv_up_slam;
            public int lv_up_coupon;
        }

        /// <summary>
        /// GetStreetByStreetID matches on street_id, so rows can appear in any order.
        /// </summary>
        [Serializable]
        public class Street
        {
            public int street_id;
            public int entry_fee;
            public int stack_size;
            public int tier;
            public int cap_r1;
            public int cap_r2;
            public int cap_r3;
            public int cap_r4;
            public int cap_r5;
            public int cap_r6;
            public int cap_r7;
            public int xp_lose;
            public int xp_draw;
            public int xp_win;
            public int street_value;
            public int rematch_coupon;
        }

        /// <summary>
        /// sets_array comes from a bracketed string; the release dates stay as unparsed strings.
        /// </summary>
        [Serializable]
        public class Serie
        {
            public int series_id;
            [JsonConverter(typeof(ArrayConverter<int>))]
            public int[] sets_array;
            public string first_release_date;
            public string last_release_date;
            public int release_count;
            public int available;
            public int tier;
            public int cap_r1;
            public int cap_r2;
            public int cap_r3;
            public int cap_r4;
            public int cap_r5;
            public int cap_r6;
            public int cap_r7;
        }

        /// <summary>
        /// Release dates are left as strings; nothing here parses them.
        /// </summary>
        [Serializable]
        public class Set
        {
            public int set_id;
            public string first_release_date;
            public string last_release_date;
            public string set_name;
            public string bundle_id;
            public int release_count;
            public int tier;
            public int set_order;
        }

        /// <summary>
        /// Two fixed packs are read from named members of the packs object; the five cap_number
        /// fields are strings, not ints.
        /// </summary>
        [Serializable]
        public class Packs
        {
            public Pack mvp_normal_pack;
            public Pack mvp_premium_pack;
            [Serializable]
            public class Pack
            {
                public string pack_type;
                public string cap_number_1;
                public string cap_number_2;
                public string cap_number_3;
                public string cap_number_4;
                public string cap_number_5;
            }
        }

        [Serializable]
        public class IapProduct
        {
            public string product_id;
            public float price_usd;
            public string product_type;
            public int coin_get;
            public int slam_get;
            public int coupon_get;
            public int lock_get;
        }

        /// <summary>
        /// GetSlammerBySlammerID indexes this array by position, while GetSlammerBySetID matches
        /// set_id; emo_texts comes from a bracketed string split on commas.
        /// </summary>
        [Serializable]
        public class Slammer
        {
            public int slammer_id;
            public int set_id;
            public int coin_bonus_mult;
            public int xp_bonus_mult;
            public int stack_rarity_bonus;
            public int extra_slam_bonus;
            public int ovr_mass;
            public int ovr_min_throw_force;
            public int ovr_max_throw_force;
            public string slammer_prefab;
            public string fx_prefab;
            public string material;
            public string texture;
            public string normal_map_texture;
            public string fx_texture;
            [JsonConverter(typeof(ArrayConverter<string>))]
            public string[] emo_texts;
            public string slammer_name;
        }

        /// <summary>
        /// Coin- and coupon-priced pack offers that GetProductByID searches by product_id.
        /// </summary>
        [Serializable]
        public class Kiosk
        {
            public string product_id;
            public string pack_type;
            public int pack_amount;
            public int price_coin;
            public int price_coupon;
        }

        [Serializable]
        public class Achievement
        {
            public string achievement_id;
            public string event_type;
            public int event_goal;
            public string googleplay_id;
        }

        /// <summary>
        /// Four URL strings and two integer versions, read by key; nothing here picks between them.
        /// </summary>
        [Serializable]
        public class AssetBundle
        {
            public string bundle_id;
            public string asset_type;
            public string url_development_ios;
            public string url_development_android;
            public string url_master_ios;
            public string url_master_android;
            public int version_development;
            public int version_master;
        }

        /// <summary>
        /// Uses id as a position in Slammers, not a match on slammer_id: id 3 returns the fourth
        /// entry whatever its slammer_id, and an id outside 0 to Length-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Slammer GetSlammerBySlammerID(int id)
        {
            return Slammers[id];
        }

        /// <summary>
        /// Linear scan that returns the first Street whose street_id equals id, or null when none
        /// does; a null Streets array makes the foreach throw.
        /// </summary>
        public Street GetStreetByStreetID(int id)
        {
            foreach (Street s in Streets)
            {
                if (s.street_id == id)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Treats mission ids as starting at 1, so id 1 reads Missions[0] and id 5 reads
        /// Missions[4]; id 0 or anything past Length throws IndexOutOfRangeException.
        /// </summary>
        public Mission GetMissionByID(int id)
        {
            return Missions[id-1];
        }

        /// <summary>
        /// Returns the first Slammer in array order whose set_id equals id, or null; later slammers
        /// with the same set_id are never returned.
        /// </summary>
        public Slammer GetSlammerBySetID(int id)
        {
            foreach (Slammer s in Slammers)
            {
                if (s.set_id == id)
                { 
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches Kiosks, not IapProducts, comparing product_id with ordinal, case-sensitive
        /// equality, and returns the first match or null.
        /// </summary>
        public Kiosk GetProductByID(string productID)
        {
            foreach (Kiosk k in Kiosks)
            {
                if (k.product_id == productID)
                { 
                    return k;
                }
            }
            return null;
        }
    }
}
