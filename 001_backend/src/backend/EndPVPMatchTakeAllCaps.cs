/*
 * Builds the EndPVPMatchTakeAllCaps request: like EndPVPMatch it sends player, street and result,
 * and it adds the opponent id under opponent_id.
 */
using System;

namespace backend
{
    public class EndPVPMatchTakeAllCaps : Request
    {
        public struct Params
        {
            public string playerID;
            public string opponentID;
            public string streetID;
            public int matchResult;
        }

        public EndPVPMatchTakeAllCaps(EndPVPMatchTakeAllCaps.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["opponent_id"] = args.opponentID;
            this.apiParameters["street_id"] = args.streetID;
            // The result integer is written as text under match_won, the same key EndPVPMatch
            // uses, with no range check.
            this.apiParameters["match_won"] = args.matchResult.ToString();
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.EndPVPMatchTakeAllCaps;
            }
        }

    }
}
