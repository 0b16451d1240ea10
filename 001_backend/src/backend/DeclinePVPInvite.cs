/*
 * Builds the request that declines a PVP invite from invitorID, with two flags the caller can set.
 */
using System;

namespace backend
{
    public class DeclinePVPInvite : Request
    {
        public struct Params
        {
            public string playerID;
            public string invitorID;
            public bool doNotDisturb;
            public bool autoDecline;
        }

        public DeclinePVPInvite(DeclinePVPInvite.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["invitor_id"] = args.invitorID;
            // Both flags are encoded as 1 for true and 0 for false, so a Params left at its
            // default sends 0 for each.
            this.apiParameters["do_not_disturb"] = !args.doNotDisturb ? "0" : "1";
            this.apiParameters["auto_decline"] = !args.autoDecline ? "0" : "1";
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.DeclinePVPInvite;
            }
        }
    }
}
