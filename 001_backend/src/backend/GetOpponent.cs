/*
 * Builds the GetOpponent request naming the player and the opponent by id, and hands both
 * callbacks, the second named for the worker thread, to the base class.
 */
using System;

namespace backend
{
    public class GetOpponent : Request
    {
        public struct Params
        {
            public string playerID;
            public string opponentID;
        }

        public GetOpponent(GetOpponent.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread)
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["opponent_id"] = args.opponentID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.GetOpponent;
            }
        }
    }
}
