/*
 * Builds the GetStreetMembers request for a player and a street; its two callbacks go to the base
 * class.
 */
using System;

namespace backend
{

    public class GetStreetMembers : Request
    {
        public struct Params
        {
            public string playerID;
            public int streetID;
        }

        public GetStreetMembers(GetStreetMembers.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) 
        {
            this.apiParameters["player_id"] = args.playerID;
            // Here the street id is an int converted to text, while other requests take it as a
            // string.
            this.apiParameters["street_id"] = args.streetID.ToString();
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.GetStreetMembers;
            }
        }
    }
}
