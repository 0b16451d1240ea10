/*
 * Builds the MarkSetView request for one player and set, with the cap ids passed as a single
 * preformatted string under cap_ids.
 */
using System;

namespace backend
{

    public class MarkSetView : Request
    {
        public struct Params
        {
            public string playerID;
            public string capsIds;
            public string setId;
        }

        public MarkSetView(MarkSetView.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["cap_ids"] = args.capsIds;
            // setId is a string here and is sent as given, unlike AddSlammer's integer setID.
            this.apiParameters["set_id"] = args.setId;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.MarkSetView;
            }
        }
    }
}
