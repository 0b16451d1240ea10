/*
 * Builds the ReconnectPVP request naming the player and the opponent under player_id and
 * opponent_id, with a single callback.
 */
using System;

namespace backend 
{
    public class ReconnectPVP : Request
    {
        public struct Params
        {
            public string playerID;
            public string opponentID;
        }

        public ReconnectPVP(ReconnectPVP.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["opponent_id"] = args.opponentID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.ReconnectPVP;
            }
        }
    }
}
