/*
 * Builds the AddSlammer request from a player id and two integer ids, which go into apiParameters
 * as text.
 */
using System;

namespace backend 
{
    public class AddSlammer : Request
    {
        public struct Params
        {
            public string playerID;
            public int slammerID;
            public int setID;
        }

        public AddSlammer(AddSlammer.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            // Integers are sent in decimal form via ToString; for example, slammerID 12 becomes
            // the string 12.
            this.apiParameters["slammer_id"] = args.slammerID.ToString();
            this.apiParameters["set_id"] = args.setID.ToString();
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.AddSlammer;
            }
        }
    }
}
