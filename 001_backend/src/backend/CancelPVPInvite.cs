/*
 * Builds the request that withdraws an invite one player sent another; Type tags it
 * CancelPVPInvite.
 */
using System;

namespace backend
{
    public class CancelPVPInvite : Request
    {
        public struct Params
        {
            public string playerID;
            public string invitedPlayerID;
        }

        public CancelPVPInvite(CancelPVPInvite.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            // The invited player's id goes under player_id_invited, not invitor_id as in the
            // accept and decline requests.
            this.apiParameters["player_id_invited"] = args.invitedPlayerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.CancelPVPInvite;
            }
        }
    }
}
