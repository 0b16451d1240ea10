/*
 * Builds the OpenRematchPack request for a player and a street, passing the street id as a string
 * under street_id.
 */
using System;

namespace backend
{
    public class OpenRematchPack : Request
    {
        public struct Params
        {
            public string playerID;
            public string streetID;
        }

        public OpenRematchPack(OpenRematchPack.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            // Unlike GetStreetMembers, this request receives the street id already as text.
            this.apiParameters["street_id"] = args.streetID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.OpenRematchPack;
            }
        }
    }
}
