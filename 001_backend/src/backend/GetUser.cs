/*
 * Builds the GetUser request, sending both the Facebook id and the player id; either may be left
 * null in Params and is then stored as null.
 */
using System;

namespace backend 
{
    public class GetUser : Request
    {
        public struct Params
        {           
            public string playerID;
            public string facebookID;
        }

        public GetUser(GetUser.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) 
        {
            this.apiParameters["fb_id"] = args.facebookID;
            this.apiParameters["player_id"] = args.playerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.GetUser;
            }
        }
    }
}
