/*
 * Builds the PlacementViewed request, carrying the same placement_id and player_id pair as
 * PlacementAvailable under a different MessageType.
 */
using System;

namespace backend
{
    public class PlacementViewed : Request
    {
        public struct Params
        {
            public string placementID;
            public string playerID;
        }

        public PlacementViewed(PlacementViewed.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["placement_id"] = args.placementID;
            this.apiParameters["player_id"] = args.playerID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.PlacementViewed;
            }
        }
    }
}
