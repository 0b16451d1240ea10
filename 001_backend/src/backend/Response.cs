/*
 * Turns raw text received from the server into typed messages. Response.Create parses the JSON and
 * picks, in order, a request result, an error reply, a known server-pushed event or a generic info
 * message. Any parsing or lookup failure becomes a custom fatal error that carries the raw text.
 * Each resulting object serializes back to its stored raw data. ErrorCodes names numeric codes, of
 * which this file assigns only CUSTOM_FATAL_ERROR.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace backend
{
    class ErrorCodes
    {
        public const int DOUBLE_LOGIN = 520;
        public const int FORCE_UPDATE = 593;
        public const int MAINTENANCE_MODE = 542;
        public const int SESSION_TIMEOUT = 600;
        public const int DISCONNECTED_FROM_SERVER = 601;
        public const int CONNECTION_TIMEOUT = 602;
        public const int CONNECTION_SEVERED = 603;
        public const int CUSTOM_FATAL_ERROR = 610;
        public const int SERVER_SHUTTING_DOWN = 771;
        public const int OK = 0;
    }


    public abstract class Response : Message
    {
        protected Response() { }

        public string RawData { get; protected set; }
        public long EllapsedTimeMS { get; set; }
        public int ErrorCode { get; protected set; }
        public virtual MessageType RequestType { get; protected set; }

        /// <summary>
        /// A result key wins even when an error key is also present, and ServerEvent.Create is
        /// tried only when neither exists. Invalid JSON, a missing action and an action name absent
        /// from Request.Str2TypeMap all throw inside the constructors and are caught below.
        /// </summary>
        public static Message Create(MessageData raw)
        {
            try {
                JObject json = JObject.Parse(raw.message);
                JToken temp;
                if(json.TryGetValue("result", out temp))
                    return new ResponseRequest(json);
                if(json.TryGetValue("error", out temp)) {
                    Logger.LogError(raw.message);
                    return new ResponseError(json);
                }
                // Returns null when the action is missing or is not an event name, so the message
                // falls through to ResponseInfo.
                ServerEvent srvEvent = ServerEvent.Create(raw);
                if(srvEvent != null)
                    return srvEvent;

                return new ResponseInfo(json);
            }
            catch (System.Exception)
            {
                // The whole raw text becomes RawData, so the unparsed reply stays available to the
                // receiver.
                return ResponseError.CreateCustomError(ErrorCodes.CUSTOM_FATAL_ERROR, raw.message);
            }
        }

        protected override string Serialize()
        {
            return RawData;
        }
    }

    public class ResponseError : Response
    {
        /// <summary>
        /// Needs an action that names a known request type, or it throws. A missing error_code is
        /// only logged and leaves ErrorCode at 0. ErrorMessage is empty unless error.message
        /// exists, and stays null when there is no error object.
        /// </summary>
        public ResponseError(JObject json)
        {
            JToken temp;
            json.TryGetValue("action", out temp);
            if(temp == null) throw new SystemException("Missing action");
            RequestType = Request.Str2TypeMap[temp.ToString()];
            if(json.TryGetValue("error", out temp)) {
                JToken temp2 = temp.SelectToken("error_code");
                if(temp2 != null) {
                    ErrorCode = temp2.ToObject<int>();
                } else {
                    Debug.LogError("No error_code found!");
                }

                ErrorMessage = string.Empty;
                //Extract error message as well
                temp2 = temp.SelectToken("message");
                if(temp2 != null)
                    ErrorMessage = temp2.ToObject<string>();
            }
            RawData = json.ToString();
        }

        private ResponseError() {}

        public override MessageType Type { get { return MessageType.ResponseError; } }
        public override MessageType RequestType { get; protected set; }
        public string ErrorMessage {get; private set;}

        /// <summary>
        /// Built without JSON: RequestType is CustomError, the given text becomes RawData and
        /// ErrorMessage stays null.
        /// </summary>
        public static ResponseError CreateCustomError(int code, string message) {
            ResponseError err = new ResponseError();
            err.RequestType = MessageType.CustomError;
            err.ErrorCode = code;
            err.RawData = message;
            return err;
        }
    }


    public class ResponseInfo : Response {
        /// <summary>
        /// IsWelcome is true whenever a top-level welcome key exists, whatever its value; ErrorCode
        /// is always 0.
        /// </summary>
        public ResponseInfo(JObject json)
        {
            if (json["welcome"] != null)
                IsWelcome = true;
            RawData = json.ToString();
            ErrorCode = 0;
        }
        public override MessageType Type { get { return MessageType.ResponseInfo; } }
        public bool IsWelcome {get; private set;}
    }
    public class ResponseRequest : Response
    {
        /// <summary>
        /// Falls back from action to action_name, and throws if both are missing or the name is
        /// unknown. With compression on, the result token's text goes through
        /// Utils.DecompressResponse; otherwise the token is kept as is. server_time is optional,
        /// and ServerTime stays 0 without it.
        /// </summary>
        public ResponseRequest(JObject json)
        {
            JToken temp;
            json.TryGetValue("action", out temp);
            if(temp == null)
                json.TryGetValue("action_name", out temp);
            if(temp == null) throw new SystemException("Missing action!");
            ErrorCode = 0;
            RequestType = Request.Str2TypeMap[temp.ToString()];
            if(json.TryGetValue("result", out temp)) {
                if(Config.RequestCompression) {
                    JsonData = Utils.DecompressResponse(temp.ToString());
                } else {
                    JsonData = temp;
                }
            }
            else {
                throw new SystemException("Missing result!");
            }
            if(json.TryGetValue("server_time", out temp)) {
                ServerTime = temp.ToObject<long>();
            }
            RawData = json.ToString();
        }
        public override MessageType Type { get { return MessageType.ResponseRequest; } }
        public sealed override MessageType RequestType {get; protected set;}
        public JToken JsonData { get; private set; }
        public long ServerTime { get; protected set; }
    }

    // Not really a response
    public class ServerEvent : Message
    {
        private ServerEvent(EventType type, string raw, JToken json)
        {
            ServerEventType = type;
            RawData = raw;
            JsonData = json;
        }
        public string RawData { get; private set; }
        public JToken JsonData { get; private set; }

        /// <summary>
        /// Parses the text again on its own, so invalid JSON throws here; Response.Create catches
        /// it. Action names are matched case-sensitively against the upper-case keys below.
        /// </summary>
        public static ServerEvent Create(MessageData raw)
        {
            var json = JObject.Parse(raw.message);
            JToken temp;
            EventType type;
            if(json.TryGetValue("action", out temp) &&
                ServerEvent.Str2TypeMap.TryGetValue(temp.ToString(), out type)) {
                    return new ServerEvent(type, raw.message, json);
            }
            return null;
        }
        public override MessageType Type { get { return MessageType.ServerEvent; } }

        public enum EventType
        {
            MatchFound = 0,
            DeclinedMatch = 1,
            AcceptMatch = 2,
            StartMatch = 3,
            // In case the player's opponent canceled the join pvp match invitation
            CancelledInvite = 4,
            MissionComplete = 5
        }

        public EventType ServerEventType { get; private set; }

        public static readonly Dictionary<string, EventType> Str2TypeMap;
        static ServerEvent() {
            Str2TypeMap = new Dictionary<string, EventType>();
            Str2TypeMap["MATCH_FOUND"] = EventType.MatchFound;
            Str2TypeMap["DECLINED_MATCH"] = EventType.DeclinedMatch;
            Str2TypeMap["ACCEPT_MATCH"] = EventType.AcceptMatch;
            Str2TypeMap["START_MATCH"] = EventType.StartMatch;
            // The wire name CANCELLED_MATCH maps to the CancelledInvite event.
            Str2TypeMap["CANCELLED_MATCH"] = EventType.CancelledInvite;
            Str2TypeMap["MISSION_COMPLETE"] = EventType.MissionComplete;
        }
        protected override string Serialize()
        {
            return RawData;
        }

    }

}
