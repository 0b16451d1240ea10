/*
 * Builds the EquipSlammer request from a player id and an integer slammer id.
 */
using System;

namespace backend
{
    public class EquipSlammer : Request
    {
        public struct Params
        {
            public string playerID;
            public int slammerID;
        }

        public EquipSlammer(EquipSlammer.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            // The slammer id is converted to decimal text, so 7 is sent as the string 7.
            this.apiParameters["slammer_id"] = args.slammerID.ToString();
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.EquipSlammer;
            }
        }
    }
}
