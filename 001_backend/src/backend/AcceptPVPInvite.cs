/*
 * Builds the request that accepts a PVP invite: the constructor copies the three ids from Params
 * into apiParameters, and Type tags it AcceptPVPInvite.
 */
using System;

namespace backend
{
    public class AcceptPVPInvite : Request
    {
        public struct Params
        {
            public string playerID;
            public string invitorID;
            public string streetID;
        }

        public AcceptPVPInvite(AcceptPVPInvite.Params args, Action<Response> response) : base(response) 
        {
            // Strings are stored as given, with no check for null or empty.
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["invitor_id"] = args.invitorID;
            this.apiParameters["street_id"] = args.streetID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.AcceptPVPInvite;
            }
        }
    }
}
