/*
 * Builds signed JSON requests for the server and tracks each request's lifecycle. Each concrete
 * request fills the sorted apiParameters dictionary in its constructor. At serialization the base
 * class adds the action name, versions, compression flag and platform, computes an HMAC-SHA1 over
 * the concatenated values, and writes a JSON object holding the action and the non-empty
 * parameters. OnSend marks the request active, counts the attempt and restarts a stopwatch.
 * OnResponse stops the stopwatch, records the elapsed time on the response, runs the callback and
 * marks the request finished. Two static maps translate between wire action names and MessageType
 * values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace backend
{
    /// A default request/response communication with the server
    /// This can be very easily overrided to create a custom request protocol
    /// 
    /// In order to create a Request class, you need to implement the following methods
    /// 1. Type
    ///     Returns the MessageType, typically it is "MessageType.YourRequestName". Thanks to this you can query which request/response caused the event.
    ///     
    /// 2. public YourRequestName(Request.Params args, Action<Response> action)
    ///     Use this constructor to create a custom request.
    ///     Inside this constructor you can access the apiParameters which is a dictionary containing the key-value pairs sent with this request.
    ///     
    /// 3. Implement your response class
    ///     You NEED to store your response in the RawData property!
    /// 
    public abstract class Request : Message
    {
        /// <summary>
        /// Key for the HMAC in GenerateRequestHash; the server must sign with the same value for
        /// the passwd field to match.
        /// </summary>
        private const string Password = "REPLACE_WITH_SHARED_SECRET";
        /// <summary>
        /// Maps wire action names to message types. Response constructors index this map, so an
        /// action string missing here makes building that response throw.
        /// </summary>
        public static readonly Dictionary<string, MessageType> Str2TypeMap;
        /// <summary>
        /// Reverse map used by Name. It is derived from Str2TypeMap, so a MessageType with no entry
        /// there makes Name throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<MessageType, string> Type2STrMap;
        /// <summary>
        /// Runs once, before Request is first used. Assigning through the indexer lets a repeated
        /// key overwrite the earlier entry instead of throwing. The closing loop then fills the
        /// reverse map, where one name ends up kept if two names share a type.
        /// </summary>
        static Request()
        {
            Str2TypeMap = new Dictionary<string, MessageType>();
            Type2STrMap = new Dictionary<MessageType, string>();

            Str2TypeMap["get_user"] = MessageType.GetUser;
            Str2TypeMap["register_user"] = MessageType.RegisterUser;
            Str2TypeMap["link_account"] = MessageType.LinkAccount;
            Str2TypeMap["refresh_slammer"] = MessageType.RefreshSlammer;
            Str2TypeMap["tutorial_slammer"] = MessageType.TutorialSlammer;
            Str2TypeMap["use_slams"] = MessageType.UseSlams;
            Str2TypeMap["buy_product"] = MessageType.BuyProduct;
            Str2TypeMap["get_global_data"] = MessageType.GetGlobalData;
            Str2TypeMap["get_data_version"] = MessageType.GetDataVersion;
            Str2TypeMap["accept_pvp_invite"] = MessageType.AcceptPVPInvite;
            Str2TypeMap["add_slammer"] = MessageType.AddSlammer;
            Str2TypeMap["decline_pvp_invite"] = MessageType.DeclinePVPInvite;
            Str2TypeMap["end_pvp_match"] = MessageType.EndPVPMatch;
            Str2TypeMap["equip_slammer"] = MessageType.EquipSlammer;
            Str2TypeMap["flip_pvp_mode"] = MessageType.FlipPVPMode;
            Str2TypeMap["get_facebook_user"] = MessageType.GetFacebookUser;
            Str2TypeMap["get_opponent"] = MessageType.GetOpponent;
            Str2TypeMap["get_street_members"] = MessageType.GetStreetMembers;
            Str2TypeMap["get_data_version"] = MessageType.GetDataVersion;
            Str2TypeMap["open_booster_pack"] = MessageType.OpenBoosterPack;
            Str2TypeMap["open_tutorial_booster"] = MessageType.OpenTutorialBooster;
            Str2TypeMap["reconnect_pvp"] = MessageType.ReconnectPVP;
            Str2TypeMap["save_achievement"] = MessageType.SaveAchievement;
            Str2TypeMap["send_pvp_invite"] = MessageType.SendPVPInvite;
            Str2TypeMap["start_pvp_match"] = MessageType.StartPVPMatch;
            Str2TypeMap["unlock_slammer"] = MessageType.UnlockSlammer;
            Str2TypeMap["cancel_pvp_invite"] = MessageType.CancelPVPInvite;
            Str2TypeMap["keep_alive"] = MessageType.KeepAlive;
            Str2TypeMap["mark_set_view"] = MessageType.MarkSetView;
            Str2TypeMap["subscribe_pvp_match"] = MessageType.SubscribePVPMatch;
            Str2TypeMap["shuffle_caps"] = MessageType.ShuffleCaps;
            Str2TypeMap["end_pvp_match_take_all_caps"] = MessageType.EndPVPMatchTakeAllCaps;
            Str2TypeMap["refresh_collection"] = MessageType.RefreshCollection;
            Str2TypeMap["placement_available"] = MessageType.PlacementAvailable;
            Str2TypeMap["placement_viewed"] = MessageType.PlacementViewed;
            Str2TypeMap["update_region"] = MessageType.UpdateRegion;
            Str2TypeMap["send_device_info"] = MessageType.SendDeviceInfo;
            Str2TypeMap["open_rematch_pack"] = MessageType.OpenRematchPack;
            Str2TypeMap["claim_pack"] = MessageType.ClaimPack;
            Str2TypeMap["send_facebook_info"] = MessageType.SendFacebookInfo;
            Str2TypeMap["force_logout"] = MessageType.ForceLogout;
            Str2TypeMap["renew_mission"] = MessageType.RenewMission;
            Str2TypeMap["claim_mission"] = MessageType.ClaimMission;
            Str2TypeMap["unlock_mission"] = MessageType.UnlockMission;
            Str2TypeMap["get_leaderboard"] = MessageType.GetLeaderboard;
            Str2TypeMap["send_facebook_invite"] = MessageType.SendFBInvite;
            Str2TypeMap["claim_coin_reward"] = MessageType.ClaimFBInviteReward;
            foreach(KeyValuePair<string, MessageType> kvp in Str2TypeMap)
                Type2STrMap[kvp.Value] = kvp.Key;
        }
        /// <summary>
        /// Kept sorted by key, so the hash and the emitted JSON both walk the parameters in the
        /// same fixed key order.
        /// </summary>
        protected readonly SortedDictionary<string, string> apiParameters;
        private readonly Action<Response> responseCallback;
        /// <summary>
        /// Optional second callback, run only by OnResponseWorkerThread; when it is null nothing is
        /// called there.
        /// </summary>
        private readonly Action<Response> responseCallbackWorkerThread;
        /// <summary>
        /// Times the span from the latest OnSend to OnResponse. It is reset on every send, so after
        /// a retry it covers only the last attempt.
        /// </summary>
        private readonly Stopwatch watch;
        /// <summary>
        /// A new request starts Inactive with zero attempts and becomes Active only through OnSend.
        /// </summary>
        protected Request(Action<Response> response, Action<Response> responseWorkerThread = null) {
            responseCallback = response;
            responseCallbackWorkerThread = responseWorkerThread;
            apiParameters = new SortedDictionary<string, string>();
            watch = new Stopwatch();
            Status = RequestStatus.Inactive;
            Attempts = 0;
        }
        public string Name { get { return Request.Type2STrMap[Type]; } }
        public RequestStatus Status { get; private set; }
        public long EllapsedTimeMS { get { return watch.ElapsedMilliseconds; } }
        public int Attempts { get; private set; }

        /// <summary>
        /// Runs only the optional worker-thread callback; status and timing are left to OnResponse.
        /// </summary>
        public void OnResponseWorkerThread(Response response) {
            if (responseCallbackWorkerThread != null)
                responseCallbackWorkerThread(response);
        }

        /// <summary>
        /// The stopwatch stops before the callback runs, so the recorded time excludes the
        /// callback's own work. The status becomes Finished only after the callback returns, so an
        /// exception thrown inside it leaves the request Active.
        /// </summary>
        public long OnResponse(Response response) {
            watch.Stop();
            response.EllapsedTimeMS = watch.ElapsedMilliseconds;

            responseCallback(response);
            Status = RequestStatus.Finished;


            return response.EllapsedTimeMS;
        }

        /// <summary>
        /// Returns the request to Inactive without clearing Attempts or the stopwatch.
        /// </summary>
        public void Reset() { Status = RequestStatus.Inactive; }
        /// <summary>
        /// Called by MessageCenter.SendMessage before serialization. Each send increments Attempts,
        /// so a request sent three times reports 3, and the timer restarts from zero.
        /// </summary>
        public override void OnSend() {
            Status = RequestStatus.Active;
            Attempts++;
            watch.Reset(); watch.Start();
        }

        /// <summary>
        /// Order matters here. All metadata fields are set before hashing so the signature covers
        /// them, and passwd is added only after the hash is computed, then written alongside the
        /// other parameters.
        /// </summary>
        protected override string Serialize() {
            apiParameters["action"] = Name;
            apiParameters["client_version"] = BackendService.Instance.ClientVersion;
            apiParameters["apiVersion"] = BackendService.Instance.APIVersion;

            // Tells the server whether to compress; ResponseRequest reads the same Config flag to
            // decide whether to decompress the result.
            apiParameters["zip"] = Config.RequestCompression ? "1" : "0";
            apiParameters["platform"] = this.GetPlatformIdentifier();

            apiParameters["passwd"] = GenerateRequestHash(apiParameters);

            return CreateRequestSignature(apiParameters);
        }
        /// <summary>
        /// Concatenates the values in ascending key order with no separators and strips
        /// backslashes. The text is ASCII-encoded, so non-ASCII characters become '?', then signed
        /// with HMAC-SHA1 under Password. The 20-byte digest is returned as 28 Base64 characters.
        /// Keys are not part of the signed text: values '1' under key a and 'x' under key b sign
        /// the string "1x". Null values add nothing.
        /// </summary>
        protected string GenerateRequestHash(SortedDictionary<string, string> dic)
        {
            StringBuilder builder = new StringBuilder();
           
            foreach (string val in dic.Values) {
                builder.Append(val);
            }
             
            ASCIIEncoding encoding = new ASCIIEncoding();
             
            byte[] byteSharedSecret = encoding.GetBytes(Password);
            byte[] byteData = encoding.GetBytes(builder.ToString().Replace("\\", string.Empty));
             
            byte[] hash;
            string hashBase64;
            // The using block disposes the HMAC object once the digest has been taken.
            using (HMACSHA1 hmac = new HMACSHA1(byteSharedSecret)) {
                hash = hmac.ComputeHash(byteData);
                hashBase64 = Convert.ToBase64String(hash);
            }
             
            return hashBase64;
        }
        /// <summary>
        /// Writes the JSON by hand. The action goes once at the top level and is skipped inside
        /// params, and null or empty values are left out. For get_user with player_id p1 and
        /// compression off, params list apiVersion, client_version, passwd, platform, player_id and
        /// zip in that key order.
        /// </summary>
        protected string CreateRequestSignature(SortedDictionary<string, string> dic)
        {
            /*
             {"action":"actionname", "params":{"param":"value"}}
            */
            StringBuilder builder = new StringBuilder();
            builder.Append("{\"action\":\"");
            builder.Append(Name);
            builder.Append("\",\"params\":{");
            
            // Last throws InvalidOperationException on an empty dictionary. A comma follows every
            // emitted pair except the one whose key sorts last in the dictionary.
            string lastKey = dic.Last().Key;
            foreach(KeyValuePair<string, string> kvp in dic) {
                if(kvp.Key != "action" && !string.IsNullOrEmpty(kvp.Value)) {
                    builder.Append("\"");
                    builder.Append(kvp.Key);
                    builder.Append("\":\"");
                    builder.Append(kvp.Value);
                    builder.Append("\"");
                    if(kvp.Key != lastKey)
                        builder.Append(",");
                }
            }
    
            builder.Append("}}");
         
            return builder.ToString();
        }
        /// <summary>
        /// Fixed value sent as the platform parameter on every request.
        /// </summary>
        private string GetPlatformIdentifier() {
            return "google";
        }
    }

    /// <summary>
    /// Records achievement progress for a player; the point values are passed through as strings.
    /// </summary>
    public class SaveAchievement : Request
	{
		public struct Params
		{
			public string playerID;
			public string achievementId;
			public string goalPoint;
			public string currentPoint;
			public int finishUpdate;
		}
		
		/// <summary>
		/// These fields are already strings, so ToString returns the same text, but it throws
		/// NullReferenceException if any of them is null.
		/// </summary>
		public SaveAchievement(SaveAchievement.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["achievement_id"] = args.achievementId.ToString();
			apiParameters["goal_point"] = args.goalPoint.ToString();
			apiParameters["current_point"] = args.currentPoint.ToString();
			// The int flag is sent as its decimal text, e.g. 1 becomes "1".
			apiParameters["finish_update"] = args.finishUpdate.ToString();
		}
		
		override public MessageType Type{ get{ return MessageType.SaveAchievement; }}
	}
	
    /// <summary>
    /// Sends device, attribution and push details, one API parameter per field.
    /// </summary>
    public class SendDeviceInfo : Request
	{
		public struct Params
		{
			public string playerID;
			public string facebookId;
			public string advertisingId;
			public string afAttrStatus;
			public string afAttrAdGroupName;
			public string afAttrAdId;
			public string afAttrAdSetName;
			public string afAttrAdAgency;
			public string afAttrCampaign;
			public string afAttrClickId;
			public string afAttrClickTime;
			public string afAttrInstallTime;
			public string afAttrMediaSource;
			public string afAttrSiteId;
			public string appsFlyerId;
			public string appStore;
			public string deviceName;
			public string deviceType;
			public string hardwareVersion;
			public string operatingSystem;
			public string operatingSystemVersion;
			public string unityDeviceId;
			public string timezoneOffset;
			public string userLanguage;
			public string pushToken;
		}
		
		/// <summary>
		/// Fields are copied one to one. Any left null or empty are dropped from the JSON and add
		/// nothing to the hash.
		/// </summary>
		public SendDeviceInfo(SendDeviceInfo.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["fb_id"] = args.facebookId;
			apiParameters["advertising_id"] = args.advertisingId;
			apiParameters["af_attr_status"] = args.afAttrStatus;
			apiParameters["af_attr_adgroup_name"] = args.afAttrAdGroupName;
			apiParameters["af_attr_ad_id"] = args.afAttrAdId;
			apiParameters["af_attr_ad_set_name"] = args.afAttrAdSetName;
			apiParameters["af_attr_ad_agency"] = args.afAttrAdAgency;
			apiParameters["af_attr_campaign"] = args.afAttrCampaign;
			apiParameters["af_attr_click_id"] = args.afAttrClickId;
			apiParameters["af_attr_click_time"] = args.afAttrClickTime;
			apiParameters["af_attr_install_time"] = args.afAttrInstallTime;
			apiParameters["af_attr_media_source"] = args.afAttrMediaSource;
			apiParameters["af_attr_site_id"] = args.afAttrSiteId;
			apiParameters["apps_flyer_id"] = args.appsFlyerId;
			apiParameters["app_store"] = args.appStore;
			apiParameters["device_name"] = args.deviceName;
			apiParameters["device_type"] = args.deviceType;
			apiParameters["hardware_version"] = args.hardwareVersion;
			apiParameters["operating_system"] = args.operatingSystem;
			apiParameters["operating_system_version"] = args.operatingSystemVersion;
			apiParameters["unity_device_id"] = args.unityDeviceId;
			apiParameters["timezone_offset"] = args.timezoneOffset;
			apiParameters["user_language"] = args.userLanguage;
			apiParameters["push_token"] = args.pushToken;
		}
		
		override public MessageType Type{ get{ return MessageType.SendDeviceInfo; }}
	}

    public class SendFBInvite : Request
	{
        public struct Params
        {
            public string playerID;
            public string receiverIDs;
        }

        /// <summary>
        /// receiverIDs is sent as one string; any joining of several IDs has to be done by the
        /// caller.
        /// </summary>
        public SendFBInvite(SendFBInvite.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["receivers"] = args.receiverIDs;
		}
		
		override public MessageType Type{ get{ return MessageType.SendFBInvite; }}
	}
	
    public class SendFacebookInfo : Request
	{
		public struct Params
		{
			public string playerID;
			public string facebookId;
			public string firstName;
			public string lastName;
			public string age;
			public string birthday;
			public string email;
			public string gender;
			public string locale;
			public string thirdPartyId;
			public string timezone;
			public string updatedAt;
			public string totalFriends;
			public string registeredAt;
		}
		
		/// <summary>
		/// Profile fields are copied unchanged; null or empty ones are omitted from the JSON by
		/// CreateRequestSignature.
		/// </summary>
		public SendFacebookInfo(SendFacebookInfo.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["fb_id"] = args.facebookId;
			apiParameters["first_name"] = args.firstName;
			apiParameters["last_name"] = args.lastName;
			apiParameters["age"] = args.age;
			apiParameters["birthday"] = args.birthday;
			apiParameters["email"] = args.email;
			apiParameters["gender"] = args.gender;
			apiParameters["locale"] = args.locale;
			apiParameters["third_party_id"] = args.thirdPartyId;
			apiParameters["timezone"] = args.timezone;
			apiParameters["updated_at"] = args.updatedAt;
			apiParameters["total_friends"] = args.totalFriends;
			apiParameters["registered_at"] = args.registeredAt;
		}
		
		override public MessageType Type{ get{ return MessageType.SendFacebookInfo; }}
	}

    public class SendPVPInvite : Request
	{
		public struct Params
		{
			public string playerID;
			public string streetID;
		}
		
		/// <summary>
		/// Sends the player and street IDs unchanged.
		/// </summary>
		public SendPVPInvite(SendPVPInvite.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["street_id"] = args.streetID;
		}
		
		override public MessageType Type{ get{ return MessageType.SendPVPInvite; }}
	}

    public class ShuffleCaps : Request
	{
		public struct Params
		{
			public string playerID;
		}
		
		public ShuffleCaps(ShuffleCaps.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
		}
		
		override public MessageType Type{ get{ return MessageType.ShuffleCaps; }}
	}

    /// <summary>
    /// Reports a single-player slam result; booleans are sent as "1" or "0".
    /// </summary>
    public class SinglePlayerSlammer : Request
	{
		public struct Params
		{
			public string playerID;
			public string capsFlipped;
			public bool stackFliped;
            public bool isFullStackFlipped;
		}
		
		/// <summary>
		/// With stackFliped true and isFullStackFlipped false, this sends stack_flipped "1" and
		/// full_stack "0"; the flipped caps go as given.
		/// </summary>
		public SinglePlayerSlammer(SinglePlayerSlammer.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["stack_flipped"] = args.stackFliped ? "1":"0";
			apiParameters["caps_flipped"] = args.capsFlipped;
            apiParameters["full_stack"] = args.isFullStackFlipped ? "1" : "0";
		}
		
		/// <summary>
		/// The type differs from the class name, so the action name sent is use_slams.
		/// </summary>
		override public MessageType Type{ get{ return MessageType.UseSlams; }}
	}

    public class StartPVPMatch : Request
	{
		public struct Params
		{
			public string playerID;
			public string opponentID;
			public string streetID;
			public string matchUserState;
			public string matchOpponentState;
		}
		
		public StartPVPMatch(StartPVPMatch.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["opponent_id"] = args.opponentID;
			apiParameters["street_id"] = args.streetID;
			apiParameters["match_user_state"] = args.matchUserState;
			apiParameters["match_opponent_state"] = args.matchOpponentState;
		}
		
		override public MessageType Type{ get{ return MessageType.StartPVPMatch; }}
	}

    public class SubscribePVPMatch : Request
	{
		public struct Params
		{
			public string playerID;
		}
		
		public SubscribePVPMatch(SubscribePVPMatch.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
		}
		
		override public MessageType Type{ get{ return MessageType.SubscribePVPMatch; }}
	}

    public class TutorialBooster : Request
	{
		public struct Params
		{
			public string playerID;
		}
		
		/// <summary>
		/// Unlike the other requests in this file, forwards a worker-thread callback to the base
		/// class, run through OnResponseWorkerThread.
		/// </summary>
		public TutorialBooster(TutorialBooster.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread)
		{
			apiParameters["player_id"] = args.playerID;
		}
		
		/// <summary>
		/// Maps to the action name open_tutorial_booster.
		/// </summary>
		override public MessageType Type{ get{ return MessageType.OpenTutorialBooster; }}
	}
	

    public class TutorialSlammer : Request
	{
		public struct Params
		{
			public string playerID;
			public string capsFlipped;
			public bool addXP;
			public bool stackFliped;
			public bool addCoins;
		}
		
		/// <summary>
		/// The three flags become "1" or "0"; capsFlipped is passed through unchanged.
		/// </summary>
		public TutorialSlammer(TutorialSlammer.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["add_xp"] = args.addXP ? "1":"0";
			apiParameters["add_coins"] = args.addCoins ? "1":"0";
			apiParameters["caps_flipped"] = args.capsFlipped;
			apiParameters["stack_flipped"] = args.stackFliped ? "1":"0";
		}
		
		override public MessageType Type{ get{ return MessageType.TutorialSlammer; }}
	}

    public class UnlockMission : Request
	{
		public struct Params
		{
			public string playerID;
			public int missionID;
		}
		
		/// <summary>
		/// The mission ID is sent as its decimal string.
		/// </summary>
		public UnlockMission(UnlockMission.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["mission_id"] = args.missionID.ToString();
		}
		
		override public MessageType Type{ get{ return MessageType.UnlockMission; }}
	}
	
    public class UnlockSlammer : Request
	{
		public struct Params
		{
			public string playerID;
			public int slammerID;
		}
		
		/// <summary>
		/// The slammer ID is sent as its decimal string.
		/// </summary>
		public UnlockSlammer(UnlockSlammer.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			apiParameters["slammer_id"] = args.slammerID.ToString();
		}
		
		override public MessageType Type{ get{ return MessageType.UnlockSlammer; }}
	}
	
    public class UpdateRegion : Request
	{
		public struct Params
		{
			public string playerID;
			public string region;
		}
		
		public UpdateRegion(UpdateRegion.Params args, Action<Response> response) : base(response)
		{
			apiParameters["player_id"] = args.playerID;
			// The region string is sent as given.
			apiParameters["region"] = args.region;
		}
		
		override public MessageType Type{ get{ return MessageType.UpdateRegion; }}
	}
}
