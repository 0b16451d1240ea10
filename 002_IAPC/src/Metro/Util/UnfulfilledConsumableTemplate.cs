/*
 * Read-only record of a consumable awaiting fulfilment, identified by product, offer and
 * transaction id, together with the result codes a fulfilment report can return.
 */
using System;

namespace IAPC.Metro.Util
{
    public class UnfulfilledConsumableTemplate
    {
        private string offerId;
        private string productId;
        private Guid transactionId;

        public string OfferId
        {
            get
            {
                return offerId;
            }
        }

        public string ProductId
        {
            get
            {
                return productId;
            }
        }

        public Guid TransactionId
        {
            get
            {
                return transactionId;
            }
        }
    }
    /// <summary>
    /// Succeeded is the first member and so the default value of this enum.
    /// </summary>
    public enum FulfillmentResults
    {
        Succeeded,
        NothingToFulfill,
        PurchasePending,
        PurchaseReverted,
        ServerError
    }
}
