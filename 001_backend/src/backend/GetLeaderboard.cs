/*
 * Builds the GetLeaderboard request from a player id and a leaderboard name, both sent as given,
 * and passes its two callbacks to the base class.
 */
using System;

namespace backend 
{
    public class GetLeaderboard : Request
    {
        public struct Params
        {
            public string playerID;
            public string leaderboardName;
        }

        public GetLeaderboard(GetLeaderboard.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["leaderboard_name"] = args.leaderboardName;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.GetLeaderboard;
            }
        }
    }
}
