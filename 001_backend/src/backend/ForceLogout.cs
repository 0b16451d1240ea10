/*
 * Builds the ForceLogout request; the player id is its only parameter, stored under player_id, and
 * Type returns MessageType.ForceLogout.
 */
using System;

namespace backend
{
    public class ForceLogout : Request
    {
        public struct Params
        {
            public string playerID;
        }

        public ForceLogout(ForceLogout.Params args, Action<Response> response) : base(response)
        {
            this.apiParameters["player_id"] = args.playerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.ForceLogout;
            }
        }
    }
}
