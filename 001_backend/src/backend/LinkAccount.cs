/*
 * Builds the LinkAccount request, sending the player id, the Facebook id and a display name under
 * player_id, fb_id and display_name.
 */
using System;

namespace backend 
{
    public class LinkAccount : Request
    {
        public struct Params
        {
            public string playerID;
            public string facebookID;
            public string displayName;
        }

        public LinkAccount(LinkAccount.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["fb_id"] = args.facebookID;
            this.apiParameters["player_id"] = args.playerID;
            // The display name is passed through untrimmed and unvalidated.
            this.apiParameters["display_name"] = args.displayName;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.LinkAccount;
            }
        }
    }
}
