/*
 * Result of a purchase or receipt request: a receipt string plus the inherited error, with offer
 * id, status and transaction id exposed read-only and added to the text dump.
 */
using System;
using System.Text;

namespace IAPC.Metro.Util
{
    public class PurchaseTemplate : BaseOfCallbackTemplate
    {
        public string Receipt { get { return receipt; } }
        public string OfferId
        {
            get
            {
                return offerId;
            }
        }
        public ProductPurchaseStatuses Status
        {
            get
            {
                return status; ;
            }
        }


        public Guid TransactionId
        {
            get
            {
                return transactionId;
            }
        }

        /// <summary>
        /// Only receipt and error are set here, so Status keeps its default, Succeeded, and
        /// TransactionId stays Guid.Empty.
        /// </summary>
        internal PurchaseTemplate(string receipt, string error = null) : base(error)
        {
            this.receipt = receipt;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            // Null receipt and offer id print as empty text; status and transaction id are value
            // types and always have a value to print.
            sb.AppendLine(string.Format("Receipt : {0}", receipt == null ? string.Empty : receipt));
            sb.AppendLine(string.Format("Status : {0}", status));
            sb.AppendLine(string.Format("OfferId : {0}", offerId == null ? string.Empty : offerId));
            sb.AppendLine(string.Format("TransactionId : {0}", transactionId.ToString()));
            return sb.ToString();
        }

        string receipt;

        private string offerId;
        private ProductPurchaseStatuses status;
        private Guid transactionId;
    }
    public enum ProductPurchaseStatuses
    {
        Succeeded,
        AlreadyPurchased,
        NotFulfilled,
        NotPurchased
    }
}
