/*
 * Holds the name, description and image link to show for a purchase; every value is settable, and
 * the second constructor presets only the name.
 */
using System;

namespace IAPC.Metro.Util
{
    public class ProductPurchaseDisplayPropertiesTemplate
    {
        public ProductPurchaseDisplayPropertiesTemplate()
        {
        }

        public ProductPurchaseDisplayPropertiesTemplate(string name)
        {
            this.Name = name;
        }

        public string Description
        {
            get;
            set;
        }
        public Uri Image
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }
    }
}
