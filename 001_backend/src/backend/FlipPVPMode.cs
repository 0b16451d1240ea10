/*
 * Builds the FlipPVPMode request between the slamming player and the waiting player, with two
 * flipped-caps values passed through as strings.
 */
using System;

namespace backend
{
    public class FlipPVPMode : Request
    {
        public struct Params
        {
            public string slamingPlayerID;
            public string waitingPlayerID;
            public string capsFlippedTheirs;
            public string capsFlippedOwn;
        }

        public FlipPVPMode(FlipPVPMode.Params args, Action<Response> response) : base(response)
        {
            this.apiParameters["slaming_player_id"] = args.slamingPlayerID;
            this.apiParameters["waiting_player_id"] = args.waitingPlayerID;
            // capsFlippedTheirs is sent under caps_flipped and capsFlippedOwn under
            // caps_flipped_owned, so the key names differ from the field names.
            this.apiParameters["caps_flipped"] = args.capsFlippedTheirs;
            this.apiParameters["caps_flipped_owned"] = args.capsFlippedOwn;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.FlipPVPMode;
            }
        }
    }
}
