/*
 * Builds the EndPVPMatch request reporting a finished PVP match on a street.
 */
using System;

namespace backend
{
    public class EndPVPMatch : Request
    {
        public struct Params
        {
            public string playerID;
            public string streetID;
            public int matchResult;
        }

        public EndPVPMatch(EndPVPMatch.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["street_id"] = args.streetID;
            // matchResult goes out under match_won as decimal text, so 1 becomes the string 1;
            // this class passes any integer through unchecked.
            this.apiParameters["match_won"] = args.matchResult.ToString();
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.EndPVPMatch;
            }
        }
    }
}
