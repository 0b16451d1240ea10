/*
 * Builds the ClaimMission request from a player id and a numeric mission id.
 */
using System;

namespace backend 
{
    public class ClaimMission : Request
    {
        public struct Params
        {
            public string playerID;
            public int missionID;
        }

        public ClaimMission(ClaimMission.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            // The mission id is sent as decimal text via ToString; for example, 4 becomes the
            // string 4.
            this.apiParameters["mission_id"] = args.missionID.ToString();
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.ClaimMission;
            }
        }
    }
}
