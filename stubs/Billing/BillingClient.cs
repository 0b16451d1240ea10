// Stand-in for the device's store billing SDK (Google Play Billing, as Unity IAP wraps it): plain;
// it takes the product ids to sell and answers every purchase unpaid (failed). Only a test's own
// code can make it answer paid, through AnswerPaid (internal: no setting or start option reaches it).
using System;
using System.Collections.Generic;

namespace Billing
{
    public static class BillingClient
    {
        /// <summary>
        /// Set by a test only: then a purchase of an initialised product is answered paid.
        /// </summary>
        internal static bool AnswerPaid;

        private static readonly HashSet<string> productIds = new HashSet<string>();

        public static void Initialize(IEnumerable<string> ids)
        {
            productIds.Clear();
            productIds.UnionWith(ids);
        }

        /// <summary>
        /// Answers at once: paid, with the store's receipt (JSON) and the transaction id, or
        /// failed, with neither. A product not initialised always fails.
        /// </summary>
        public static void Purchase(string productId, Action<bool, string, string> answer)
        {
            if (!AnswerPaid || !productIds.Contains(productId))
            {
                answer(false, null, null);
                return;
            }

            string transactionId = Guid.NewGuid().ToString("N");
            answer(true, "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + transactionId + "\",\"ProductID\":\"" + productId + "\"}", transactionId);
        }
    }
}
