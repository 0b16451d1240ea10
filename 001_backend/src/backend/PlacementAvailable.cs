/*
 * Builds the PlacementAvailable request from a placement id and a player id; PlacementViewed sends
 * the same two keys and differs only in its MessageType.
 */
using System;

namespace backend
{
    public class PlacementAvailable : Request
    {
        public struct Params
        {
            public string placementID;
            public string playerID;
        }

        public PlacementAvailable(PlacementAvailable.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["placement_id"] = args.placementID;
            this.apiParameters["player_id"] = args.playerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.PlacementAvailable;
            }
        }
    }
}
