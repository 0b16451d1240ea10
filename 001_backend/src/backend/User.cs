/*
 * Holds the local player's profile, currencies, cap collection and slammers, and sends the backend
 * requests made for that player. Request methods build a Params object, send it through
 * BackendService.Instance.SendRequest and copy fields from the JSON response into this object in a
 * callback. Many also pass a second, worker-thread lambda that parses the response, and the main
 * callback then reads what it filled in. Currency changes go through SetCoins, SetBills and
 * SetSlams, which report deltas to ATManager, while ParseUserData writes the backing fields
 * directly. Only the four JsonProperty members are written to and restored from the file at
 * UserManager.UserDataPath. A session starts with Create, then LoginGuest, RegisterGuest or
 * RegisterFacebook, and each of their success paths ends in OnLoginSuccessful.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace backend
{
	/// <summary>
	/// Opt-in serialization means only the members marked JsonProperty (player id, Facebook id,
	/// global data version and region) are saved to the local file and restored by Create. Every
	/// other member starts at its default after loading and is filled by ParseUserData at login.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class User
	{
		// Id in database
		[JsonProperty("player_id")]
		public string PlayerID { get; private set; }

		// Facebook Id in database
		[JsonProperty("fb_id")]
		public string FacebookID { get; private set; }

		[JsonProperty("global_data_version")]
		public string GlobalDataVersion { get; set; }

		[JsonProperty("region")]
		public string Region { get; private set; }

		/// <summary>
		/// Stored unescaped: ParseUserData runs Uri.UnescapeDataString on the server value, which
		/// reverses the Uri.EscapeDataString applied to names sent at registration and linking.
		/// </summary>
		public string DisplayName { get; private set; }

		/// <summary>
		/// Public field that stays null until ParseUserRewardPacksData succeeds. ClaimPack and
		/// UpdateTotalWin dereference it, so they expect user data to have been parsed first.
		/// </summary>
		public RewardPacksData LastRewardPacksData;

		/// <summary>
		/// Kept as the raw string from the server. RefreshSlammer reads last_slam_count from its
		/// own response instead of this value.
		/// </summary>
		public string LastSlamCount { get; private set; }

		public int XP { get; set; }

		public int Tier { get; private set; }

		public int SlammerID { get; private set; }

		public int TotalDraws { get; private set; }

		public int TotalWins { get; private set; }

		public int TotalLoses { get; private set; }

		public int Combo { get; private set; }

		public float TotalSpendUSD { get; private set; }

		/// <summary>
		/// Its millisecond timestamp also decides UserGroup in ParseUserData.
		/// </summary>
		public DateTime CreatedAt { get; private set; }

		// Key is capId
		public Dictionary<string, Cap> Caps { get; private set; }

		/// <summary>
		/// Replaced whole from the login response. UpdateAchievements sends changes to the server
		/// but does not write them back into this list.
		/// </summary>
		public List<Achievement> Achievements { get; private set; }

		/// <summary>
		/// Keyed by the slammer id as a decimal string, so int ids are converted with ToString
		/// before lookups. ParseSlammers rebuilds it from scratch.
		/// </summary>
		public Dictionary<string, Slammer> Slammers { get; private set; }

		/// <summary>
		/// True for a user made by Create when no saved file exists, and for the users built in
		/// GetOpponent and LoginFacebookAsGuest. Create sets it to false when the saved file was
		/// loaded.
		/// </summary>
		public bool IsNewUser { get; private set; }

		/// <summary>
		/// A guest is any user without a Facebook id, so ReplaceUserData or a successful account
		/// link flips this without any other state change.
		/// </summary>
		public bool IsGuest { get { return string.IsNullOrEmpty(FacebookID); } }

		// Caps sum user's current
		public int CapsSum { get; private set; }

		/// <summary>
		/// Derived in ParseUserData as the creation timestamp in milliseconds modulo 2, so an even
		/// timestamp gives 0 and an odd one gives 1. The public setter lets other code override it.
		/// </summary>
		public int UserGroup { get; set; }

		// Unlocked slammers count
		public int UnlockedSlammersCount
		{
			// Walks Slammers on every read and counts only Available and Equipped entries;
			// Slammers must already be set by ParseSlammers or the loop throws. Example: one
			// Equipped, two Available and one entry of another status give 3.
			get
			{
				int itemCount = 0;
				foreach (Slammer slammer in Slammers.Values)
				{
                    if (slammer.Status == SlammerStatus.Available
                        || slammer.Status == SlammerStatus.Equipped)
                    {
						itemCount++;
					}
				}
				return itemCount;
			}
		}

		/// <summary>
		/// Backing field. ParseUserData writes it directly, so loading data raises no BillChanged
		/// event and no analytics record.
		/// </summary>
		private int bills;

		public int Bills
		{
			get
			{
				return this.bills;
			}
		}

        /// <summary>
        /// Records the difference with ATManager as earned or used, fires BillChanged, and only
        /// then stores the value, so a handler that reads Bills still sees the old amount. Example:
        /// going from 50 to 80 reports 30 earned in the third currency slot, and going from 80 to
        /// 50 reports 30 used. Setting the same value does nothing.
        /// </summary>
        public void SetBills(int value, string reason)
        {
            if (value != this.bills)
            {
                if (ATManager.Instance != null)
                {
                    if (value > this.bills)
                    {
                        ATManager.Instance.RecordVirtualCurrenciesEarned(0, 0, value - this.bills, reason);
                    }
                    else
                    {
                        ATManager.Instance.RecordVirtualCurrenciesUsed(0, 0, this.bills - value, reason);
                    }
                }

                if (this.BillChangedAction != null)
                    this.BillChangedAction(value);
                this.bills = value;
            }
        }

        /// <summary>
        /// Backing field, written directly by ParseUserData without analytics.
        /// </summary>
        private int coins;


        public int Coins
		{
			get
			{
				return this.coins;
			}
		}

        /// <summary>
        /// Same delta reporting as SetBills, but in the first currency slot and with no change
        /// event. Example: going from 100 to 40 records 60 used with the given reason.
        /// </summary>
        public void SetCoins(int value, string reason)
        {
            if (this.coins != value)
            {
                if (ATManager.Instance != null)
                {
                    if (value > this.coins)
                    {
                        ATManager.Instance.RecordVirtualCurrenciesEarned(value - this.coins, 0, 0, reason);
                    }
                    else
                    {
                        ATManager.Instance.RecordVirtualCurrenciesUsed(this.coins - value, 0, 0, reason);
                    }
                }

                this.coins = value;
            }
        }

        private int slams;

		public int Slams
		{
			get
			{
				return this.slams;
			}
		}

        /// <summary>
        /// Slams use the second currency slot of the ATManager calls, and no event is raised.
        /// </summary>
        public void SetSlams(int value, string reason)
        {
            if (value != this.slams)
            {
                if (ATManager.Instance != null)
                {
                    if (value > this.slams)
                    {
                        ATManager.Instance.RecordVirtualCurrenciesEarned(0, value - this.slams, 0, reason);
                    }
                    else
                    {
                        ATManager.Instance.RecordVirtualCurrenciesUsed(0, this.slams - value, 0, reason);
                    }
                }

                this.slams = value;
            }
        }

        /// <summary>
        /// Backing field for Level. ParseUserData assigns it directly, so a login never counts as a
        /// level-up.
        /// </summary>
        private int level;

		public int Level
		{
			get
			{
				return this.level;
			}

			// Only a strictly higher value counts as a level-up. LevelUp handlers run before the
			// field changes and receive the new level as their argument, while the ATManager
			// unlock record runs afterwards with the stored value. Equal or lower values are
			// stored without any notification.
			set
			{
				var levelUp = value > level;
                if (levelUp)
				{
					if (this.LevelUpAction != null)
						this.LevelUpAction (value);
				}

                level = value;

                if (levelUp)
                {
                    if (ATManager.Instance != null)
                    {
                        ATManager.Instance.RecordUnlockLevel(level);
                    }
				}
			}
		}

		/// <summary>
		/// Deserialized from invite_rewards at login. ClaimFBInviteCoinReward zeroes its rewards
		/// and clears its inviters after a successful claim.
		/// </summary>
		public InviteRewards InviteRewards { get; private set; }

		/// <summary>
		/// Null until CreatePVPController runs, and every use in this class checks for null first.
		/// </summary>
		public PVPController PVP { get; private set; }

		/// <summary>
		/// Built in ParseUserData from the missions node. OpenBoosterPack and UnlockSlammer call it
		/// without a null check, so they need user data parsed first.
		/// </summary>
		public MissionController Missions { get; private set; }

		// Volatile flag for debounce login more than once
		private volatile bool dbgCheck = false;

		/// <summary>
		/// Private delegate behind the LevelUp event, raised only from the Level setter.
		/// </summary>
		private Action<int> LevelUpAction;

		/// <summary>
		/// Private delegate behind the BillChanged event, raised only from SetBills.
		/// </summary>
		private Action<int> BillChangedAction;


        /// <summary>
        /// Add and remove take a lock on this instance so that subscriptions from different threads
        /// do not lose each other's delegate combine.
        /// </summary>
        public event Action<int> LevelUp
        {
			add
			{
				lock (this)
				{
					this.LevelUpAction += value;
				}

			}

			remove
			{
				lock (this)
				{
					this.LevelUpAction -= value;
				}
			}
		}

		/// <summary>
		/// Same locking pattern as LevelUp, guarding BillChangedAction.
		/// </summary>
		public event Action<int> BillChanged
		{
			add
			{
				lock (this)
				{
					this.BillChangedAction += value;
				}

			}

			remove
			{
				lock (this)
				{
					this.BillChangedAction -= value;
				}
			}
		}

		/// <summary>
		/// Used instead of the private constructor. When the saved file exists it is loaded, which
		/// restores only the opt-in JSON fields, and that user is marked as not new. Otherwise it
		/// returns an empty new user whose ids stay unset until registration.
		/// </summary>
		public static User Create()
		{
			if (Utils.ExistsFile (UserManager.UserDataPath)) 
			{
				var user = Utils.ReadJSONFile<User>(UserManager.UserDataPath);
                user.IsNewUser = false;
				return user;
			}

            return new User();
		}

        /// <summary>
        /// Private, so outside code gets instances from Create. GetOpponent and
        /// LoginFacebookAsGuest use it for extra users that are filled from responses without
        /// touching the local file.
        /// </summary>
        private User()
        {
            IsNewUser = true;
        }

		/// <summary>
		/// Update, OnApplicationPause and the SubscribeMatch calls skip their PVP work while this
		/// has not run.
		/// </summary>
		public void CreatePVPController()
		{
			this.PVP = new PVPController(this);
		}

		/// <summary>
		/// Sets the region from the device longitude without contacting the server. RegisterGuest
		/// and RegisterFacebook send this.Region, so calling this first gives them a value to send.
		/// </summary>
		public void InitRegionForNewPlayer()
		{
			this.Region = ParseRegion();
		}

		/// <summary>
		/// Sends UpdateRegion only when the computed code differs from the stored one, and on
		/// success stores and saves the new region. ServerPing.Instance.StartPing runs after that
		/// success, or straight away when nothing changed, but not when the request fails.
		/// </summary>
		public void UpdateRegion()
		{
			var currentRegion = ParseRegion();

			if (!string.IsNullOrEmpty(currentRegion) && currentRegion != this.Region)
			{
				var p = new UpdateRegion.Params()
				{
					region = currentRegion,
					playerID = this.PlayerID,
				};
				BackendService.Instance.SendRequest(new UpdateRegion(p, (response) =>
				{
					var res = response as ResponseRequest;
					if (res != null)
					{
						this.Region = currentRegion;
                        this.Serialize();

                        ServerPing.Instance.StartPing();
					}
				}));
			}
            else
            {
                ServerPing.Instance.StartPing();
            }
		}

		/// <summary>
		/// Maps the ATManager location longitude to a fixed code. The range [50, 180) gives "AP"
		/// and [-180, -15) gives "US". Everything else gives "EU", including 180 exactly and the
		/// band from -15 up to 50. Example: longitude 100 gives "AP", -74 gives "US" and 10 gives
		/// "EU".
		/// </summary>
		private string ParseRegion()
		{
			var longitude = ATManager.Instance.locationData.Longitude;

			if (longitude >= 50 && longitude < 180)
			{
				return "AP";
			}
			if (longitude >= -180 && longitude < -15)
			{
				return "US";
			}
			return "EU";
		}

        /// <summary>
        /// Reports a tutorial slam and overwrites slams, coins, bills, XP and level from the
        /// response, using 0 for any missing field. XP is set before Level, so LevelUp handlers
        /// already see the new XP. The callback runs on success and failure alike.
        /// </summary>
        public void UseTutorialSlammer(List<string> caps, bool addXP, bool stackFlipped, Action callback)
        {
            var p = new TutorialSlammer.Params()
            {
                addXP = addXP,
                addCoins = true,
                capsFlipped = Utils.StringArrayToString(caps),
                playerID = PlayerID,
                stackFliped = stackFlipped,
            };
            BackendService.Instance.SendRequest(new TutorialSlammer(p, (response) =>
            {
                var res = response as ResponseRequest;
                if (res != null)
                {
                    this.SetSlams(Utils.ParseProperty(res.JsonData, "slams", 0), "userTutorialSlammer");
                    this.SetCoins(Utils.ParseProperty(res.JsonData, "coins", 0), "userTutorialSlammer");
                    this.SetBills(Utils.ParseProperty(res.JsonData, "bills", 0), "userTutorialSlammer");
                    this.XP = Utils.ParseProperty(res.JsonData, "xp", 0);
                    this.Level = Utils.ParseProperty(res.JsonData, "level", 0);
                }
                if (callback != null)
                {
                    callback();
                }
            }));
        }

        /// <summary>
        /// coins, bills and caps are assigned only in the worker-thread lambda. The main callback
        /// applies the currencies, hands caps to the caller, and then checks whether the new caps
        /// complete a set. On error the caller receives null.
        /// </summary>
        public void OpenTutorialBooster(string productID, Action<string[]> callback)
        {
            string[] caps = null;
            int coins = 0;
            int bills = 0;

            var p = new TutorialBooster.Params()
            {
                playerID = PlayerID
            };
            BackendService.Instance.SendRequest(new TutorialBooster(p, (response) =>
            {
                var res = response as ResponseRequest;
                if (res != null)
                {
					this.SetCoins(coins, "buyTutorialBoosterPack");
					this.SetBills(bills, "buyTutorialBoosterPack");
                    callback(caps);
                    this.CheckForNewSlammer();
                }
                else
                {
                    callback(null);
                }
            }, (responseWorkerThread) =>
            {
                var res = responseWorkerThread as ResponseRequest;
                // ParseCaps with clear false merges the tutorial caps into Caps and marks ids not
                // seen before in lastNewCaps.
                coins = Utils.ParseProperty(res.JsonData["user"], "coins" , 0);
                bills = Utils.ParseProperty(res.JsonData["user"], "bills" , 0);
                caps = this.ParseCaps(res.JsonData["caps"], false);
            }));
        }

        /// <summary>
        /// Replaces the whole local collection from the collection node; clear is true, so nothing
        /// is marked new. On the main thread it then checks for completed sets and resubscribes
        /// PVP.
        /// </summary>
        public void RefreshCollection(Action<bool> finished)
        {
            var p = new RefreshCollection.Params()
            {
                playerID = PlayerID
            };
            BackendService.Instance.SendRequest(new RefreshCollection(p, (response) =>
            {
                var res = response as ResponseRequest;
                if (res != null)
                {
                    this.CheckForNewSlammer();
                    if (PVP != null)
                    {
                        PVP.SubscribeMatch();
                    }
                    if (finished != null) { finished(true); }
                }
                else
                {
                    if (finished != null) { finished(false); }
                }
            }, (responseWorkerThread) =>
            {
                var res = responseWorkerThread as ResponseRequest;
                this.ParseCaps(res.JsonData["collection"], true);
            }));
        }

        /// <summary>
        /// Each inner array in the result is one pack, with a cap id repeated once per copy. After
        /// applying currencies and calling back, it records the purchase, resubscribes PVP and
        /// reports the pack count to Missions. On error the caller gets null.
        /// </summary>
        public void OpenBoosterPack(string productID, string seriesID, bool premium, Action<List<string[]>> callback)
        {
            List<string[]> packs = null;
            int coins = 0;
            int bills = 0;

            var p = new OpenBoosterPack.Params()
            {
                playerID = PlayerID,
                productID = productID,
                seriesID = seriesID
            };
            BackendService.Instance.SendRequest(new OpenBoosterPack(p, (response) =>
            {
                var res = response as ResponseRequest;
                if (res != null)
                {
					this.SetCoins(coins, "buyBoosterPack");
					this.SetBills(bills, "buyBoosterPack");
                    callback(packs);
                    this.CheckForNewSlammer();
                    if (ATManager.Instance != null)
                    {
                        var product = GlobalDataManager.Data.GetProductByID(productID);
                        ATManager.Instance.RecordBuyPack(product);
                    }
                    if (PVP != null)
                    {
                        PVP.SubscribeMatch();
                    }
					this.Missions.OnOpenPack(premium, packs.Count);
                }
                else
                {
                    callback(null);
                }
            }, (responseWorkerThread) =>
            {
                var res = responseWorkerThread as ResponseRequest;
                coins = Utils.ParseProperty(res.JsonData["user"], "coins" , 0);
                bills = Utils.ParseProperty(res.JsonData["user"], "bills" , 0);
                packs = this.ParseBoosterPack(res.JsonData["packs"]);
            }));
        }

        /// <summary>
        /// Parses everything on the main thread. The rewards node replaces LastRewardPacksData and
        /// is stamped with the server time and the local unscaled time. The pack node is then
        /// merged into Caps the same way as a booster pack.
        /// </summary>
        public void ClaimPack(string productID, string packType, Action<bool, List<string[]>> callback)
        {
            var p = new ClaimPack.Params()
            {
                playerID = PlayerID,
                productID = productID,
                packType = packType
            };
            BackendService.Instance.SendRequest(new ClaimPack(p, (response) =>
            {
                var res = response as ResponseRequest;
                if (res != null)
                {
                    Debug.LogFormat("Response: {0}, [{1}], {2}", res.Type, res.EllapsedTimeMS, res.JsonData);
					this.ParseUserRewardPacksData(res.JsonData["rewards"], res.ServerTime);
					// Taken right after parsing, so it pairs with the server time from the same
					// response.
					this.LastRewardPacksData.LocalTime = Time.unscaledTime;
                    if (callback != null)
                    {
                        callback(true, this.ParseBoosterPack(res.JsonData["pack"]));
                    }
                    this.CheckForNewSlammer();
                    if (PVP != null)
                    {
                        PVP.SubscribeMatch();
                    }
                }
                else if (callback != null)
                {
                    callback(false, null);
                }
            }));
        }

        /// <summary>
        /// Currencies come from the user node. The pack node is a flat list of caps merged into
        /// Caps; unlike booster packs, these caps are not added to lastNewCaps and no set check
        /// follows.
        /// </summary>
        public void OpenRematchPack(string streetID, Action<bool> finished)
        {
			var p = new OpenRematchPack.Params()
			{
				playerID = PlayerID,
                streetID = streetID
			};
			BackendService.Instance.SendRequest(new OpenRematchPack(p, (response) =>
			{
				var res = response as ResponseRequest;
                if (res != null)
				{
					this.SetCoins(Utils.ParseProperty(res.JsonData["user"], "coins" , 0), "buyRematchPack");
					this.SetBills(Utils.ParseProperty(res.JsonData["user"], "bills" , 0), "buyRematchPack");
					this.ParseRematchPack(res.JsonData["pack"]);
					finished(true);
				}
				else
				{
					finished(false);
				}
			}));
        }

        /// <summary>
        /// slammerId must parse as an int and exist as a key in Slammers. On success the slammer
        /// found under the current SlammerID drops to Available before the new one becomes
        /// Equipped, so this path leaves a single Equipped entry.
        /// </summary>
        public void EquipSlammer(string slammerId, Action<bool> callback)
        {
            var slammerID = int.Parse(slammerId);

            BackendService.Instance.SendRequest(new EquipSlammer(new EquipSlammer.Params()
                {
					playerID = this.PlayerID,
					slammerID = slammerID
                },
                (response) =>
                {
                    var res = response as ResponseRequest;
                    if (res != null)
                    {
                        // The slammer equipped before is only unlocked now.
                        Slammer previous;
                        if (this.Slammers.TryGetValue(this.SlammerID.ToString(), out previous))
                        {
                            previous.Status = SlammerStatus.Available;
                        }
                        this.SlammerID = int.Parse(slammerId);
                        this.Slammers[slammerId].Status = SlammerStatus.Equipped;
                        if (ATManager.Instance != null)
                        {
                            var slammer = GlobalDataManager.Data.GetSlammerBySlammerID(this.SlammerID);
                            ATManager.Instance.RecordCollectionSlammerEquipped(slammer);
                        }
                        callback(true);
                    }
                    else
                    {
                        callback(false);
                    }
                }));
        }

        /// <summary>
        /// Same currency, XP and level updates as the tutorial slam, plus an optional stack_clear
        /// bonus; a missing or empty stack_clear node gives null. Errors also pass null, so a null
        /// bonus alone does not tell the caller whether the request worked.
        /// </summary>
        public void UseSinglePlayerSlammer(List<string> caps, bool stackFlipped, bool isFullStackFlipped, Action<ClearStackBonus> callback)
        {

			var p = new SinglePlayerSlammer.Params()
            {
                capsFlipped = Utils.StringArrayToString(caps),
                playerID = PlayerID,
                stackFliped = stackFlipped,
                isFullStackFlipped = isFullStackFlipped,
            };
            BackendService.Instance.SendRequest(new SinglePlayerSlammer(p, (response) =>
                {
                    var res = response as ResponseRequest;
                    if (res != null)
                    {
                        this.SetSlams(Utils.ParseProperty(res.JsonData, "slams", 0), "userSingleplayerSlammer");
                        this.SetCoins(Utils.ParseProperty(res.JsonData, "coins", 0), "userSingleplayerSlammer");
                        this.SetBills(Utils.ParseProperty(res.JsonData, "bills", 0), "userSingleplayerSlammer");
                        this.XP = Utils.ParseProperty(res.JsonData, "xp", 0);
                        this.Level = Utils.ParseProperty(res.JsonData, "level", 0);

                        JToken stackClear = res.JsonData["stack_clear"];
                        ClearStackBonus bonus = null;
                        if (stackClear != null && stackClear.HasValues)
                        {
                            bonus = stackClear.ToObject<ClearStackBonus>();
                        }
                        
                        callback(bonus);
                    }
                    else
                    {
                        callback(null);
                    }
                }));
        }

        /// <summary>
        /// Sends only the caps of the set still flagged NewUnlocked, as one joined id string. On
        /// success it clears the flag on every cap of that set, matching by the string form of
        /// SetID. int.Parse throws FormatException for a non-numeric setId before any request is
        /// sent.
        /// </summary>
        public void MarkSetView(string setId, Action<bool> callback)
        {
            var newSetID = int.Parse(setId);
            List<int> caps = new List<int>();
            foreach (Cap cap in Caps.Values)
            {
                if (cap.SetID == newSetID && cap.NewUnlocked == 1)
                {
                    caps.Add(cap.CapID);
                }
            }

            BackendService.Instance.SendRequest(new MarkSetView(new MarkSetView.Params()
                {
					playerID = this.PlayerID,
                    capsIds = Utils.StringArrayToString(caps),
                    setId = setId,
                },
                (response) =>
                {
                    var res = response as ResponseRequest;
                    if (res != null)
                    {
                        foreach (Cap cap in Caps.Values)
                        {
                            if (cap.SetID.ToString() == setId)
                            {
                                cap.NewUnlocked = 0;
                            }
                        }
                        callback(true);
                    }
                    else
                    {
                        callback(false);
                    }
                }));
        }

        /// <summary>
        /// On success marks the slammer Available, which requires it to already be a key in
        /// Slammers. It then recomputes Tier so that UnlockedSlammersCount includes it. The
        /// caller's callback runs before Missions.OnUnlockSlammer.
        /// </summary>
        public void UnlockSlammer(string slammerId, Action<bool> callback)
        {
            var slammerID = int.Parse(slammerId);

            BackendService.Instance.SendRequest(new UnlockSlammer(new UnlockSlammer.Params()
                {
					playerID = this.PlayerID,
					slammerID = slammerID
                },
                (response) =>
                {
                    var res = response as ResponseRequest;
                    if (res != null)
                    {
                        this.Slammers[slammerId].Status = SlammerStatus.Available;

                        this.UpdateTierNumber();
                        if (ATManager.Instance != null)
                        {
                            var slammer = GlobalDataManager.Data.GetSlammerBySlammerID(slammerID);
                            ATManager.Instance.RecordCollectionSlammerUnlocked(slammer, this.UnlockedSlammersCount);
                        }
                        callback(true);
                        this.Missions.OnUnlockSlammer();
                    }
                    else
                    {
                        callback(false);
                    }
                }));
        }

        /// <summary>
        /// Builds a separate User for the opponent and fills it with ParseUserData on the worker
        /// thread. The opponent gets its own caps, slammers and reward data, and nothing on this
        /// user changes.
        /// </summary>
        public void GetOpponent(string opponentId, Action<User> callback)
        {
            var opponent = new User();
			var p = new GetOpponent.Params()
			{
				playerID = this.PlayerID,
				opponentID = opponentId
			};
			BackendService.Instance.SendRequest(new GetOpponent(p, (response) =>
			{
				var res = response as ResponseRequest;
				if (res != null)
				{
					opponent.LastRewardPacksData.LocalTime = Time.unscaledTime;
					callback(opponent);
				}
				else
				{
					callback(null);
				}
			}, (responseWorkerThread) =>
			{
                var res = responseWorkerThread as ResponseRequest;
				opponent.ParseUserData(res.JsonData, res.ServerTime);
				}));
		}

        /// <summary>
        /// On success the callback receives the new slam count, the last_slam_count time and the
        /// server time, both times converted from milliseconds.
        /// </summary>
        public void RefreshSlammer(Action<int, DateTime, DateTime> callback)
        {
            BackendService.Instance.SendRequest(new RefreshSlammer(new RefreshSlammer.Params()
                {
					playerID = this.PlayerID
				},
                (response) =>
                {
                    var res = response as ResponseRequest;
                    if (res != null)
                    {
                        this.SetSlams(res.JsonData["slams"].ToObject<int>(), "refreshSlammer");
                        var slamTime = Utils.GetDateTimeFromMS(res.JsonData["last_slam_count"].ToObject<long>());
                        var serverTime = Utils.GetDateTimeFromMS(res.ServerTime);
                        callback(this.slams, slamTime, serverTime);
                    }
                    else
                    {
                        // On an error the slams stay, and the next refill is counted from the
                        // last server time, so the caller polls again a refill later.
                        var lastServerTime = Utils.GetDateTimeFromMS(BackendService.Instance.LastServerTimeMS);
                        callback(this.slams, lastServerTime, lastServerTime);
                    }
                }));
        }

        /// <summary>
        /// The member list is deserialized on the worker thread and handed to the callback on
        /// success.
        /// </summary>
        public void GetStreetMembers(string streetId, Action<List<StreetMember>> callback)
        {
            var newStreetID = int.Parse(streetId);
            List<StreetMember> members = null;
			var p = new GetStreetMembers.Params()
			{
				playerID = this.PlayerID,
                streetID = newStreetID
			};
			BackendService.Instance.SendRequest(new GetStreetMembers(p, (response) =>
			{
				var res = response as ResponseRequest;
                if (res != null)
				{
                    callback(members);
				}
				else
				{
                    callback(null);
				}
			}, (responseWorkerThread) =>
			{
                var res = responseWorkerThread as ResponseRequest;
                members = res.JsonData["members"].ToObject<List<StreetMember>>();
			}));
		}

        /// <summary>
        /// Leaders and Player are both deserialized on the worker thread as lists of PlayerRank.
        /// onFailed takes no argument, so the error details are not passed on.
        /// </summary>
        public void GetLeaderboard(string leaderboardName, Action<RankMember> onSuccess, Action onFailed)
        {
            RankMember rankMember = new RankMember();
            BackendService.Instance.SendRequest(new GetLeaderboard(new GetLeaderboard.Params()
            {
                playerID = PlayerID,
                leaderboardName = leaderboardName
            },
                (response) =>
                {
                    var res = response as ResponseRequest;
                    if (res != null)
                    {
                        onSuccess(rankMember);
                    }
                    else
                    {
                        onFailed();
                    }
                },
                (responseWorkerThread) =>
                {
                    var res = responseWorkerThread as ResponseRequest;
                    rankMember.Leaders = res.JsonData["leaders"].ToObject<List<PlayerRank>>();
                    rankMember.Player = res.JsonData["player"].ToObject<List<PlayerRank>>();
                }));
        }
        
        // Helpers
        public SlammerStatus GetSlammerStatus(string slammerID)
        {
            Slammer slammer;
            if (!string.IsNullOrEmpty(slammerID) && this.Slammers.TryGetValue(slammerID, out slammer))
            {
                return slammer.Status;
            }
            return SlammerStatus.DoesntHave;
        }

        /// <summary>
        /// Locked wins over NewUnlocked: a cap with Locked 1 reports Locked even when NewUnlocked
        /// is also 1. Caps missing from the collection give DoesntHave.
        /// </summary>
        public CapStatus GetCapStatus(string capId)
        {
            Cap cap;
            if (this.Caps.TryGetValue(capId, out cap))
            {
                return cap.Locked == 1 ? CapStatus.Locked : (cap.NewUnlocked == 1 ? CapStatus.New : CapStatus.Normal);
            }
            return CapStatus.DoesntHave;
        }

        /// <summary>
        /// Caps missing from the collection count as 0 copies.
        /// </summary>
        public int GetCapCount(string capId)
        {
            Cap cap;
            if (this.Caps.TryGetValue(capId, out cap))
            {
                return cap.Amount;
            }
            return 0;
        }

        /// <summary>
        /// Gets the amount of caps by rarity.
        /// </summary>
        /// <returns>The amount of caps by rarity.</returns>
        public int GetAmountOfCapsByRarity(int rarity)
        {
            // Sums copies, not distinct caps, and indexes the global cap table at CapID minus 1,
            // so it expects cap id n at position n-1. Example: cap 3 with 2 copies and cap 7 with
            // 1 copy, both of the given rarity, give 3.
            int amount = 0;
            foreach (var cap in Caps.Values)
            {
                if (GlobalDataManager.Data.Caps[cap.CapID - 1].rarity == rarity)
                {
                    amount += cap.Amount;
                }
            }
            return amount;
        }

        /// <summary>
        /// The chosen friends get the app request InviteManager sends for slams, which the server
        /// then pays.
        /// </summary>
        public void InviteFriend(InvitableFriend[] invitingFriends)
        {
            // Only the friend ids are passed on.
            InviteManager.Instance.InviteForSlams(null, "InviteForSlamsPopup", invitingFriends.Select(friend => friend.id).ToList());
        }

        public void AddRandomCap(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
				// Random.Range with int bounds excludes the upper bound, so any index of the
				// global cap table can be picked and none past its end.
				AddCap(GlobalDataManager.Data.Caps[UnityEngine.Random.Range(0, GlobalDataManager.Data.Caps.Length)].cap_id.ToString());
            }
        }

		public void AddCap(params string[] capId)
		{
		}

        /// <summary>
        /// Overwrites both ids and saves at once, so the next Create loads the new identity.
        /// </summary>
        public void ReplaceUserData(string facebookId, string playerId)
        {
            this.FacebookID = facebookId;
            this.PlayerID = playerId;

			this.Serialize();
		}

		/// <summary>
		/// Writes only the opt-in JsonProperty members to the user data path.
		/// </summary>
		private void Serialize()
		{
			Utils.WriteJSONFile(UserManager.UserDataPath, this);
		}

		/// <summary>
		/// Reads the whole login payload: scalar fields from the user node, then missions, invite
		/// rewards, caps, achievements, slammers and rewards. Currencies and level go straight into
		/// the backing fields, so no events or analytics fire. Any exception is logged, and the
		/// fields assigned before it keep their new values.
		/// </summary>
		private void ParseUserData(JToken json, long serverTimeMS)
		{
			try
			{
				var userJSON = json["user"];
				this.DisplayName = Uri.UnescapeDataString(Utils.ParseProperty<string>(userJSON, "display_name", null));
				this.PlayerID = Utils.ParseProperty<string>(userJSON, "player_id", null);
				this.FacebookID = Utils.ParseProperty<string>(userJSON, "fb_id", null);
				this.LastSlamCount = Utils.ParseProperty<string>(userJSON, "last_slam_count", null);
				this.slams = Utils.ParseProperty<int>(userJSON, "slams", 0);
				this.XP = Utils.ParseProperty<int>(userJSON, "xp", 0);
				this.Tier = Utils.ParseProperty<int>(userJSON, "tier", 0);
				this.bills = Utils.ParseProperty<int>(userJSON, "bills", 0);
				this.coins = Utils.ParseProperty<int>(userJSON, "coins", 0);
				this.SlammerID = Utils.ParseProperty<int>(userJSON, "slammer_id", 0);
				this.level = Utils.ParseProperty<int>(userJSON, "level", 0);
				this.TotalDraws = Utils.ParseProperty<int>(userJSON, "total_draw", 0);
				this.TotalWins = Utils.ParseProperty<int>(userJSON, "total_win", 0);
				this.TotalLoses = Utils.ParseProperty<int>(userJSON, "total_lose", 0);
				this.Combo = Utils.ParseProperty<int>(userJSON, "combo", 0);
				this.TotalSpendUSD = Utils.ParseProperty<float>(userJSON, "total_usd_spent", 0f);
                this.Region = Utils.ParseProperty<string>(userJSON, "region", null);
                this.CreatedAt = Utils.ParseProperty<DateTime>(userJSON, "created_at", default(DateTime));
                long createdAT = Utils.GetTimestampMS(this.CreatedAt);
                this.UserGroup = (int)(createdAT % 2);

                this.Missions = new backend.MissionController(this, json["missions"]);
                this.InviteRewards = json["invite_rewards"].ToObject<InviteRewards>();
                // Cleared before ParseCaps runs with clear true, which never marks caps as new, so
                // right after a login no cap counts as freshly received.
                this.lastNewCaps.Clear();
				this.ParseCaps(json["caps"], true);
				var achievementsJSON = json["achievements"];
				this.Achievements = achievementsJSON.ToObject<List<Achievement>>();
				this.ParseSlammers(json);

				this.ParseUserRewardPacksData(json["rewards"], serverTimeMS);
            }
			catch(Exception e)
			{
				Logger.LogError("Error parsing user data: " + e);
			}
		}
		/// <summary>
		/// Replaces LastRewardPacksData with a fresh object and stamps the server time on it. If
		/// deserialization throws, the old object stays and the error is logged.
		/// </summary>
		private void ParseUserRewardPacksData(JToken json, long serverTimeMS)
		{
			try
			{
				this.LastRewardPacksData = JsonConvert.DeserializeObject<RewardPacksData>(json.ToString());
				this.LastRewardPacksData.ServerTimeMS = serverTimeMS;
			}
			catch (Exception e)
			{
				Debug.LogError("Error parsing user reward packs data: " + e);
			}
		}

        /// <summary>
        /// Each inner list is one pack, and its array holds one id per copy: cap 5 with Amount 2
        /// and cap 9 with Amount 1 yield ["5","5","9"]. Unknown caps are added to Caps using the
        /// response object itself and marked in lastNewCaps, while known ones get their Amount
        /// raised. Set counts are recomputed once after all packs.
        /// </summary>
        private List<string[]> ParseBoosterPack(JToken caps)
        {
            var packs = caps.ToObject<List<List<Cap>>>();
            var parsedCaps = new List<string[]>(packs.Count);

            foreach (var pack in packs)
            {
				// The array is sized from the amounts first so that the second loop can fill it by
				// index.
				int arraySize = 0;

				for(int i = 0; i < pack.Count;i++)
				{
					arraySize += pack[i].Amount;
				}
				
				string[] packCaps = new string[arraySize];

				int index = 0;
                for (int i = 0; i < pack.Count; i++)
                {
					var capId = pack[i].CapID.ToString();
					if(!this.Caps.ContainsKey(capId))
					{
						this.Caps.Add(capId, pack[i]);
                        if (!lastNewCaps.ContainsKey(capId))
                        {
                            lastNewCaps.Add(capId, true);
                        }
					}
					else
					{
						this.Caps[capId].Amount += pack[i].Amount;
					}
					for (int j = 0; j < pack[i].Amount; j++)
					{
						packCaps[index] = capId;
						index++;
					}

                }
				parsedCaps.Add(packCaps);
            }

            this.CalculateCapsSet();
            return parsedCaps;
        }

        private void ParseRematchPack(JToken caps)
        {
            var packs = caps.ToObject<List<Cap>>();

			for (int i = 0; i < packs.Count; i++)
			{
				var capId = packs[i].CapID.ToString();
				if (!this.Caps.ContainsKey(capId))
				{
					this.Caps.Add(capId, packs[i]);
				}
				else
				{
					this.Caps[capId].Amount += packs[i].Amount;
				}
			}

            this.CalculateCapsSet();
        }

        /// <summary>
        /// With clear true the collection is replaced and nothing is marked new; with clear false
        /// the caps are merged and new ids go to lastNewCaps. Returns one id per response entry in
        /// response order, so an id listed twice appears twice and its amounts add up. Caps is
        /// created on first use, sized to the response.
        /// </summary>
        public string[] ParseCaps(JToken caps, bool clear)
        {
            var collectionCaps = caps.ToObject<List<Cap>>();

            if (this.Caps == null)
            {
                this.Caps = new Dictionary<string, Cap>(collectionCaps.Count);
            }
            if (clear)
            {
                this.Caps.Clear();
            }

            var result = new string[collectionCaps.Count];
            for (int i = 0; i < collectionCaps.Count; i++)
            {
                var cap = collectionCaps[i];
                var capId = cap.CapID.ToString();
                if (!this.Caps.ContainsKey(capId))
                {
                    this.Caps.Add(capId, cap);
                    if (!clear && !lastNewCaps.ContainsKey(capId))
                    {
                        lastNewCaps.Add(capId, true);
                    }
                }
                else
                {
                    this.Caps[capId].Amount += cap.Amount;
                }
                result[i] = capId;
            }
            this.CalculateCapsSet();

            return result;
        }

        /// <summary>
        /// Recomputes CapsSum as the total number of copies and setCaps as the number of distinct
        /// caps per set. Example: set 3 holding cap A with 2 copies and cap B with 1 gives
        /// setCaps[3] = 2 and adds 3 to CapsSum.
        /// </summary>
        private void CalculateCapsSet()
        {
            this.CapsSum = 0;
            this.setCaps.Clear();
            foreach(var cap in Caps.Values)
            {
                this.CapsSum += cap.Amount;
				if (setCaps.ContainsKey(cap.SetID))
				{
					setCaps[cap.SetID] += 1;
				}
				else
				{
					setCaps[cap.SetID] = 1;
				}
            }
        }

        /// <summary>
        /// Builds a new dictionary each time instead of updating the old one, so code holding the
        /// previous Slammers dictionary no longer sees changes. Duplicate slammer ids in the
        /// response make Add throw.
        /// </summary>
        private void ParseSlammers(JToken json)
        {
			var slammersJSON = json["slammers"];
            var ownedSlammers = slammersJSON.ToObject<List<Slammer>>();
            this.Slammers = new Dictionary<string, Slammer>(ownedSlammers.Count);
			foreach(var slammer in ownedSlammers)
			{
				this.Slammers.Add(slammer.SlammerID.ToString(), slammer);
			}
        }

		/// <summary>
		/// Maps a set id to the number of distinct caps owned in that set. CheckForNewSlammer reads
		/// it.
		/// </summary>
		private Dictionary<int, int> setCaps = new Dictionary<int, int>();
        /// <summary>
        /// Cap ids received in packs or merges and not yet checked. CheckAndClearNewCap removes
        /// entries one at a time.
        /// </summary>
        private Dictionary<string, bool> lastNewCaps = new Dictionary<string, bool>();

		/// <summary>
		/// A set counts as complete when it holds exactly 12 distinct caps. For each complete set
		/// whose slammer is not yet in Slammers, it asks the server to add that slammer. On success
		/// it rebuilds Slammers from the response.
		/// </summary>
		private void CheckForNewSlammer()
		{
			foreach (var pair in setCaps)
			{
                if (pair.Value == 12)
                {
					var slammerData = GlobalDataManager.Data.GetSlammerBySetID(pair.Key);
                    if (!Slammers.ContainsKey(slammerData.slammer_id.ToString()))
                    {
						BackendService.Instance.SendRequest(new AddSlammer(new AddSlammer.Params()
							{
								playerID = PlayerID,
								setID = pair.Key,
                                slammerID = slammerData.slammer_id
							},
							(response) =>
							{
								var res = response as ResponseRequest;
								if (res != null)
								{
									this.ParseSlammers(res.JsonData);
								}
							}));
                    }
				}
			}
		}

		/// <summary>
		/// Scans the tier requirements from the highest down and takes the first one met, so Tier
		/// becomes that index plus 1. Example: requirements [1, 3, 6] with 4 unlocked slammers stop
		/// at 3, giving Tier 2. If none is met, Tier keeps its old value.
		/// </summary>
		private void UpdateTierNumber()
		{
			var oldTier = this.Tier;
			var slammerTierRequire = GlobalDataManager.Data.Config.slammer_tier_require;
			for (int tier = slammerTierRequire.Length - 1; tier >= 0; tier--)
			{
				var requirenment = slammerTierRequire[tier];
				if (UnlockedSlammersCount >= requirenment)
				{
					this.Tier = tier + 1;
					break;
				}
			}
			if (Tier > oldTier)
			{
				Debug.LogFormat("<color='lime'>Update tier from {0} to {1}</color>", oldTier, Tier);
			}
		}

		/// <summary>
		/// Forwards the frame delta to PVP and does nothing until CreatePVPController has run.
		/// </summary>
		public void Update(float delta)
		{
            if (this.PVP != null)
            {
                this.PVP.Update(delta);
            }

        }
		/// <summary>
		/// Passes pause changes to PVP when it exists.
		/// </summary>
		public void OnApplicationPause(bool pauseStatus)
		{
            if (PVP != null)
            {
                PVP.OnApplicationPause(pauseStatus);
            }
        }
		/// <summary>
		/// While the reward data has loot packs pending, the win delta is added to LootPackPVPWins
		/// before TotalWins is replaced. Example: TotalWins 10 and number 12 add 2.
		/// </summary>
		public void UpdateTotalWin(int number)
		{
			if (this.LastRewardPacksData.LootPackAmount > 0)
			{
				this.LastRewardPacksData.LootPackPVPWins += number - this.TotalWins;
			}
			this.TotalWins = number;
		}

        /// <summary>
        /// Sends one SaveAchievement request per entry, with goal and current points converted to
        /// strings.
        /// </summary>
        public void UpdateAchievements(Achievement[] achievements)
        {
            foreach(var achievement in achievements){
                
            
                var p = new SaveAchievement.Params();

                p.playerID = this.PlayerID;
				p.achievementId = achievement.AchievementID;
                p.goalPoint = achievement.GoalPoint.ToString();
				p.currentPoint = achievement.CurrentPoint.ToString();
				p.finishUpdate = achievement.FinishUpdate;

                BackendService.Instance.SendRequest(new SaveAchievement(p, (response) =>
                {
                    var res = response as ResponseRequest;
                    if (res != null)
                    {

                    }
                    else // ResponseError
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// On success only slams are read back from the user node, and the callback gets true; on
        /// error it gets false.
        /// </summary>
        public void SendFBInvite (IEnumerable<string> receiverIDs, System.Action<bool> OnCompleted)
        {

            // Copies receiverIDs into a list only to log the count.
            Debug.LogFormat("<color='green'>Backend: send fb receiver ids: {0}</color>", (new List<string>(receiverIDs)).Count);

            BackendService.Instance.SendRequest ( new SendFBInvite(new SendFBInvite.Params
                {
                    playerID = this.PlayerID,
                    receiverIDs = Utils.StringArrayToString(receiverIDs, true)
                },
                (response) => {
                    var res = response as ResponseRequest;
                    if (res != null) {
                        var userJSON = res.JsonData ["user"];

                        int slam = Utils.ParseProperty (userJSON, "slams", 0);
                        this.SetSlams(slam, "sendFBInvite");

                        OnCompleted(true);
                    } else {
                        ResponseError resError = response as ResponseError;
                        OnCompleted(false);
                    }
                }
            ));
        }


        /// <summary>
        /// The claimed amount is the returned coins minus the local coins, taken before SetCoins
        /// overwrites them. Example: 100 local and 150 returned give 50. Invite rewards are reset
        /// locally after the callback; on error the callback gets 0.
        /// </summary>
        public void ClaimFBInviteCoinReward (System.Action<int> OnCompleted)
        {
            BackendService.Instance.SendRequest ( new ClaimFBInviteReward(
                new ClaimFBInviteReward.Params
                {
                    playerID = this.PlayerID,
                },
                (response) => {
                    var res = response as ResponseRequest;
                    if (res != null) {
                        var userJSON = res.JsonData ["user"];
                        int parsedCoins = Utils.ParseProperty (userJSON, "coins", 0);
                        int claimedCoins = parsedCoins - this.coins;

                        this.SetCoins(parsedCoins, "claimFBInviteCoin");

                        OnCompleted(claimedCoins);

                        this.InviteRewards.InstallReward = 0;
                        this.InviteRewards.ReferralReward = 0;
                        this.InviteRewards.Inviters.Clear();
                    } else {
                        ResponseError resError = response as ResponseError;
                        OnCompleted(0);
                    }
                }
            ));
        }

        /// <summary>
        /// Returns true once per cap id and then forgets it, so a second call for the same id
        /// returns false.
        /// </summary>
        public bool CheckAndClearNewCap(string capID)
        {
            if (this.lastNewCaps.ContainsKey(capID))
            {
                this.lastNewCaps.Remove(capID);
                return true;
            }
            return false;
        }

		/// <summary>
		/// The caller's callback runs before the set check, before the region update (which also
		/// starts the server ping) and before the session record.
		/// </summary>
		private void OnLoginSuccessful(Action<LoginResult> callback, ResponseRequest response)
		{
			Debug.LogFormat ("PlayerID: {0}, FB: {1}", PlayerID, FacebookID);
			callback(LoginResult.Success);
			this.CheckForNewSlammer();
            UpdateRegion();
            if (ATManager.Instance != null)
            {
                ATManager.Instance.RecordSessionStart();
            }
        }

		/// <summary>
		/// Runs in the worker-thread lambda: parses the payload, saves the opt-in fields, then sets
		/// dbgCheck.
		/// </summary>
		private void OnLoginSuccessfulParseUserData(ResponseRequest response)
		{
			this.ParseUserData(response.JsonData, response.ServerTime);
            this.Serialize();
			dbgCheck = true;
		}

		/// <summary>
		/// Records a new or returning Facebook login with ATManager. It then sends the profile
		/// fields, with numbers converted to strings, in a SendFacebookInfo request.
		/// </summary>
		private void OnFBAnalyticsDataReceived(FacebookManager.AnalyticsData data, bool register)
        {
            if (ATManager.Instance != null)
            {
                if (register)
                {
                    ATManager.Instance.RecordNewFacebook(data.data);
                }
                else
                {
                    ATManager.Instance.RecordLoginFacebook(data.data);
                }
            }

            var p = new SendFacebookInfo.Params();
            p.playerID = this.PlayerID;
            p.facebookId = FacebookManager.Instance.FacebookId;
            p.firstName = data.data.FirstName;
            p.lastName = data.data.LastName;
            p.age = data.data.Age.ToString();
            p.birthday = data.data.Birthday;
            p.email = data.data.Email;
            p.gender = data.data.Gender;
            p.locale = data.data.Locale;
            p.thirdPartyId = data.data.ThirdPartyID;
            p.timezone = data.data.TimeZone.ToString();
            p.updatedAt = data.data.UpdatedTime;
            p.totalFriends = data.data.TotalFriends.ToString();

            BackendService.Instance.SendRequest(new SendFacebookInfo(p, (response) =>
            {
            }));
        }

		/// <summary>
		/// Looks up the account by the stored PlayerID. Parsing and saving happen in the worker
		/// lambda; the main lambda then runs OnLoginSuccessful and records a guest login, or
		/// reports ServerError.
		/// </summary>
		public void LoginGuest(Action<LoginResult> callback)
		{
			this.dbgCheck = false;
			var getUser = new GetUser(
				new GetUser.Params()
				{
					playerID = this.PlayerID
				},
				(response) =>
				{
					var res = response as ResponseRequest;
					if (res != null)
					{
						this.OnLoginSuccessful(callback, res);
						if (ATManager.Instance != null)
                        {
                            ATManager.Instance.RecordLoginGuest();
                        }
                    }
					else
                    {
                        callback(LoginResult.ServerError);
                    }
                },
				// use this block for heavy load working like parsing json
				(responseWorkerThread) =>
				{
					this.OnLoginSuccessfulParseUserData(responseWorkerThread as ResponseRequest);
				});
			BackendService.Instance.SendRequest(getUser);
		}
		/// <summary>
		/// Any result other than Success from RegisterFacebook, including a failed Facebook login,
		/// falls back to LoginGuest with the same callback.
		/// </summary>
		public void LoginFacebook(Action<LoginResult> callback)
		{
			this.RegisterFacebook(delegate (LoginResult result)
			{
				if (result == LoginResult.Success)
				{
					callback(result);
				}
				else
				{
					this.LoginGuest(callback);
				}
			});
		}
		/// <summary>
		/// Reports Success right after asking FacebookManager to log out. No server request is
		/// made, and FacebookID keeps its value.
		/// </summary>
		public void LogoutFacebook(Action<LoginResult> callback)
		{
            FacebookManager.Instance.Logout();
            callback(LoginResult.Success);
		}

        /// <summary>
        /// Removes the local file, so the next Create returns a new user.
        /// </summary>
        public void DeleteUserData()
        {
            Utils.DeleteFile(UserManager.UserDataPath);
        }

		public void LoginFacebookAsGuest(Action<LoginResult,User> callback)
		{
			//switch from guest to facebook
			//If the facebookID exists on the server we log in as this FB user and caller sets up setup a dialog box to notify the switch data has occurred
			//  User can re-log as their original guest if they choose
			//else if the facebookID does not exist on the server 
			//  Then we setup the FB user id/ displayName on the current server user account (basically this modifies the guest and make it a FB user)
			// "link account" was deemed a better name that "switch from guest account to facebook"
			FacebookManager.Instance.Login(delegate (bool isLoggedIn) 
			{
				// Stays empty unless the Facebook id already has a server account, in which case
				// it holds that account for the SwitchAccount result.
				var u = new User();
				if (isLoggedIn) 
				{
					//check if the associated fb id/account exists on the backend, so we can call Login() instead of actually doing a linkAccount()
					BackendService.Instance.SendRequest(new GetFacebookUser(new GetFacebookUser.Params()
					{
						facebookID = FacebookManager.Instance.FacebookId,
					}, delegate (Response getFacebookUserResponse) 
						{
                            var res = getFacebookUserResponse as ResponseRequest;
                            if (res != null)
							{
								//there is an existing FB user in the backend with this fbID. caller will need to dialog to confirm if user wants to switch to this account by logging in, as their data will be from fbUser
								u.ParseUserData(res.JsonData, res.ServerTime);
                                callback(User.LoginResult.SwitchAccount, u);
                            }
							else
							{
								//we need the userName,  get the name from the fb SDK
								FacebookManager.Instance.FetchName(FacebookManager.Instance.FacebookId,delegate (string name) 
								{
									if (!string.IsNullOrEmpty(name)) 
									{
										//there is no existing user backend, so we can just modify the current guest user to become a FBuser
										BackendService.Instance.SendRequest(new LinkAccount(new LinkAccount.Params()
										{ 
											facebookID = FacebookManager.Instance.FacebookId,
											playerID = this.PlayerID, 
											displayName = Uri.EscapeDataString(name)
										}, (linkAccountResponse) =>
											{
                                                // Only a successful link stores the Facebook id and
                                                // saves. The callback and the restart below run
                                                // whatever the link outcome.
                                                if (linkAccountResponse is ResponseRequest)
                                                {
                                                    FacebookID = FacebookManager.Instance.FacebookId;
                                                    Serialize();
                                                }

                                                callback(linkAccountResponse is ResponseRequest ? LoginResult.Success : LoginResult.ServerError, u);

                                                //we need to display any Mission popups after a successful restart
                                                SceneManager.Instance.RestartGame(SceneManager.RestartReason.GuestLinkWithFacebook);

                                                if (ATManager.Instance != null)
                                                {
                                                    ATManager.Instance.RecordGuestToNewFacebook();
                                                }
											}));
									}
									else
									{
										callback(LoginResult.FBError,u);
									}
								});
							}
						}));

				}
				else
				{
						callback(LoginResult.FBError,u);
				}
			});
		}

        /**
         * switch a guest user to fb with the facebookID to playerId 
         * This is assumpted the facebookId does not exists on server
         * If facebook account is confirmed to belong to the another user already, 
         * simply log in the account using LoginFacebook(Action<LoginResult> callback)
         * */
        public void SwitchGuestToFacebook(string facebookID, string playerId, Action<LoginResult> callback)
        {
            // An empty name from FetchName ends with FBError, and no server request is sent.
            FacebookManager.Instance.FetchName(facebookID, delegate (string name)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    //there is no existing user backend, so we can just modify the current guest user to become a FBuser
                    BackendService.Instance.SendRequest(new LinkAccount(new LinkAccount.Params()
                    {
                        facebookID = facebookID,
                        playerID = playerId, 
                        displayName = Uri.EscapeDataString(name)
                    }, (linkAccountResponse) =>
                    {
                        if (linkAccountResponse is ResponseRequest)
                        {
                            FacebookID = FacebookManager.Instance.FacebookId;
                            Serialize();
                        }

                        callback(linkAccountResponse is ResponseRequest ? LoginResult.Success : LoginResult.ServerError);
                    }));
                }
                else
                {
                    callback(LoginResult.FBError);
                }
            });

        }

		/// <summary>
		/// Registers a new account with the placeholder name and the current region. As in guest
		/// login, the worker lambda parses and saves, and the main lambda finishes the login and
		/// records a new guest.
		/// </summary>
		public void RegisterGuest(Action<LoginResult> callback)
		{
			this.dbgCheck = false;
            BackendService.Instance.SendRequest(new RegisterUser(new RegisterUser.Params() { displayName = "GuestPlayer", region = this.Region }, delegate (Response response)
			{
				var res = response as ResponseRequest;
				if (res != null)
				{
					this.OnLoginSuccessful(callback, res);
                    if (ATManager.Instance)
                    {
						ATManager.Instance.RecordNewGuest();
                    }
                }
				else
                {
                    callback(LoginResult.ServerError);
                }
            },
			// use this block for heavy load working like parsing json
			(responseWorkerThread) =>
			{
				this.OnLoginSuccessfulParseUserData(responseWorkerThread as ResponseRequest);
			}));
		}

		/// <summary>
		/// Logs into Facebook, then tries GetUser by Facebook id. A found account logs in and sends
		/// analytics as a returning login. Otherwise it fetches the name and registers a new
		/// account, sending analytics as a new one. A failed Facebook login or an empty name gives
		/// FBError, and a failed registration gives ServerError.
		/// </summary>
		public void RegisterFacebook(Action<LoginResult> callback)
		{
			this.dbgCheck = false;
			FacebookManager.Instance.Login(delegate (bool isLoggedIn)
			{
				if (isLoggedIn)
				{
                    BackendService.Instance.SendRequest(new GetUser(new GetUser.Params()
                    {
                        facebookID = FacebookManager.Instance.FacebookId,
                    }, delegate (Response getUserResponse)
                    {
						var res = getUserResponse as ResponseRequest;
						if (res != null) 
						{
							this.OnLoginSuccessful(callback, res);
                            if (ATManager.Instance)
                            {
                                FacebookManager.Instance.FetchAnalyticsData((finished) => {
                                    if (finished)
                                    {
                                        this.OnFBAnalyticsDataReceived(FacebookManager.Instance.Analytics, false);
                                    }
                                });
                            }
                        }
						else
						{
							FacebookManager.Instance.FetchName(FacebookManager.Instance.FacebookId, delegate (string name) 
							{
								if (!string.IsNullOrEmpty(name))
								{
									BackendService.Instance.SendRequest(new RegisterUser(new RegisterUser.Params()
									{ 
										displayName = Uri.EscapeDataString(name), 
										facebookID = FacebookManager.Instance.FacebookId, 
										region = this.Region 
									}, delegate (Response registerUserResponse)
									{
										var regRes = registerUserResponse as ResponseRequest;
										if (regRes != null)
										{
											this.OnLoginSuccessful(callback, regRes);
											if (ATManager.Instance)
											{
												FacebookManager.Instance.FetchAnalyticsData((finished) => 
                                                {
                                                    if (finished)
                                                    {
                                                        this.OnFBAnalyticsDataReceived(FacebookManager.Instance.Analytics, true);
                                                    }
                                                });
											}
										}
                                        else
                                        {
                                            callback(LoginResult.ServerError);
                                        }
                                    },
									// use this block for heavy load working like parsing json
									(responseWorkerThread) =>
									{
										this.OnLoginSuccessfulParseUserData(responseWorkerThread as ResponseRequest);
									}));
								}
                                else
                                {
                                    callback(LoginResult.FBError);
                                }
                            });
						}
					},
					// use this block for heavy load working like parsing json
					(responseWorkerThread) =>
					{
						this.OnLoginSuccessfulParseUserData(responseWorkerThread as ResponseRequest);
					}));
                }
				else
				{
					callback(LoginResult.FBError);
				}
			});
		}

        /// <summary>
        /// SwitchAccount is returned only by LoginFacebookAsGuest, when the Facebook id already
        /// belongs to another server account.
        /// </summary>
        public enum LoginResult
        {
            /// <summary>
            /// Explicit 0, so the values that follow are 1, 2 and 3.
            /// </summary>
            Success = 0,
			FBError,
			ServerError,
			SwitchAccount,
        }
    }
}
