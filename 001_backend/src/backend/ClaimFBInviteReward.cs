/*
 * Builds the ClaimFBInviteReward request; its single parameter, the player id, is stored under
 * player_id, and Type returns the matching MessageType.
 */
using System;

namespace backend 
{
    public class ClaimFBInviteReward : Request
    {
        public struct Params
        {
            public string playerID;
        }

        public ClaimFBInviteReward(ClaimFBInviteReward.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.ClaimFBInviteReward;
            }
        }
    }
}
