/*
 * Builds the OpenBoosterPack request from player, product and series ids, all strings sent as
 * given, and passes both callbacks, the second named for the worker thread, to the base class.
 */
using System;

namespace backend
{

    public class OpenBoosterPack : Request
    {
        public struct Params
        {
            public string playerID;
            public string productID;
            public string seriesID;
        }

        public OpenBoosterPack(OpenBoosterPack.Params args, Action<Response> response, Action<Response> responseWorkerThread) : base(response, responseWorkerThread) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["product_id"] = args.productID;
            this.apiParameters["series_id"] = args.seriesID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.OpenBoosterPack;
            }
        }
    }
}
