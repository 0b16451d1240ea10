/*
 * Builds the RegisterUser request from a display name, Facebook id and region, and unlike most
 * requests here it sends no player_id.
 */
using System;

namespace backend
{
    public class RegisterUser : Request
    {
        public struct Params
        {
            public string displayName;
            public string facebookID;
            public string region;
        }

        public RegisterUser(RegisterUser.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) 
        {
            this.apiParameters["fb_id"] = args.facebookID;
            this.apiParameters["display_name"] = args.displayName;
            // region is sent as given; this class does not check its format.
            this.apiParameters["region"] = args.region;
        }

        public override MessageType Type
        { 
            get
            {
                return MessageType.RegisterUser;
            }
        }

    }
}
