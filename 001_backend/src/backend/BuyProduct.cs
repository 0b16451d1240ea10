/*
 * Builds the BuyProduct request from a purchase receipt and its store, price and analytics session
 * details, copying each Params field into apiParameters under a snake_case key.
 */
using System;

namespace backend
{
    public class BuyProduct : Request
    {
        public struct Params
        {
            public string playerID;
            public string receipt;
            public string productId;
            public string purchaseToken;
            public bool sandbox;
            public string packageName;
            public string localCurrency;
            public string localPrice;
            public string transactionID;
            public string ip;
            public string ddnaUserID;
            public string ddnaSessionID;
            public string ddnaFirstLaunch;
            public string ddnaCustomSessionID;
            public string ddnaUserCountry;
            public string ddnaPlatform;
            public string ddnaSessionStart;
        }

        public BuyProduct(BuyProduct.Params args, Action<Response> response) : base(response) 
        {
            // Every field except sandbox is passed through as a string, null included, so any
            // formatting of localPrice or ddnaSessionStart happens before the call.
            this.apiParameters["player_id"] = args.playerID;
            this.apiParameters["receipt"] = args.receipt;
            this.apiParameters["product_id"] = args.productId;
            this.apiParameters["purchase_token"] = args.purchaseToken;
            // The sandbox flag is sent as 1 when true and 0 when false.
            this.apiParameters["sandbox"] = !args.sandbox ? "0" : "1";
            this.apiParameters["package_name"] = args.packageName;
            this.apiParameters["local_currency"] = args.localCurrency;
            this.apiParameters["local_price"] = args.localPrice;
            this.apiParameters["transaction_id"] = args.transactionID;
            this.apiParameters["ip"] = args.ip;
            // The ddna-prefixed fields keep that prefix in their keys; for example, ddnaUserID
            // goes under ddna_userid.
            this.apiParameters["ddna_userid"] = args.ddnaUserID;
            this.apiParameters["ddna_session_id"] = args.ddnaSessionID;
            this.apiParameters["ddna_first_launch"] = args.ddnaFirstLaunch;
            this.apiParameters["ddna_custom_session_id"] = args.ddnaCustomSessionID;
            this.apiParameters["ddna_user_country"] = args.ddnaUserCountry;
            this.apiParameters["ddna_platform"] = args.ddnaPlatform;
            // ddnaSessionStart is the one field whose key gains a suffix, ddna_session_start_ts.
            this.apiParameters["ddna_session_start_ts"] = args.ddnaSessionStart;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.BuyProduct;
            }
        }
    }
}
