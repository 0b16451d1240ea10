/*
 * Read-only description of one store product with price text, name, id, active flag and expiration
 * date; its text dump prints each null string as empty.
 */
using System;
using System.Text;

namespace IAPC.Metro.Util
{
    public class ProductTemplate
    {
        #region Properties
        public string FormattedPrice { get { return formattedPrice; } }
        public string Name { get { return name; } }
        public string ProductId { get { return productId; } }
        public bool IsActive { get { return isActive; } }
        public DateTimeOffset ExpirationDate { get; private set; }
        #endregion
        #region variable

        /// <summary>
        /// The public properties above expose only getters, so these values can be assigned only
        /// from inside the class.
        /// </summary>
        string formattedPrice, name, productId;
        bool isActive;
        #endregion

        /// <summary>
        /// ExpirationDate is not part of this dump.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("FormattedPrice : {0}", (formattedPrice != null ? formattedPrice : string.Empty)));
            sb.AppendLine(string.Format("Name : {0}", (name != null ? name : string.Empty)));
            sb.AppendLine(string.Format("ProductId : {0}", (productId != null ? productId : string.Empty)));
            sb.AppendLine(string.Format("IsActive : {0}", isActive));
            return sb.ToString();
        }

        /// <summary>
        /// Unknown is the first member and so the default value of this enum.
        /// </summary>
        public enum ProductTypes
        {
            Unknown, Durable, Consumable
        }
    }
}
