/*
 * Builds the ClaimPack request, sending the player id, product id and pack type as given under
 * player_id, product_id and pack_type.
 */
using System;

namespace backend
{
    public class ClaimPack : Request
    {
        public struct Params
        {
            public string playerID;
            public string productID;
            public string packType;
        }

        public ClaimPack(ClaimPack.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["product_id"] = args.productID;
            // packType is free text here; nothing in this class ties it to a known pack.
            this.apiParameters["pack_type"] = args.packType;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.ClaimPack;
            }
        }
    }
}
