/*
 * Carries the product list from a listing load together with the inherited error, and extends the
 * base text dump with one block per product.
 */
using System.Collections.Generic;
using System.Text;

namespace IAPC.Metro.Util
{
    public class LoadCompleteTemplate : BaseOfCallbackTemplate
    {
        List<ProductTemplate> products;
        public List<ProductTemplate> Products { get { return products; } }

        internal LoadCompleteTemplate(List<ProductTemplate> products, string error = null) : base(error)
        {
            this.products = products;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.AppendLine("Products : ");
            // A null list is reported as no products found, while an empty list prints only the
            // header line.
            if (products == null)
            {
                sb.AppendLine("No products Found");
                return sb.ToString();
            }
            foreach (var item in products)
            {
                sb.AppendLine(item.ToString());
            }

            return sb.ToString();
        }
    }

}
