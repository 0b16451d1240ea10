/*
 * Builds the RefreshSlammer request; like RefreshCollection it sends only player_id, but it takes
 * a single callback.
 */
using System;

namespace backend 
{
    public class RefreshSlammer : Request
    {
        public struct Params
        {
            public string playerID;
        }

        public RefreshSlammer(RefreshSlammer.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.RefreshSlammer;
            }
        }
    }
}
