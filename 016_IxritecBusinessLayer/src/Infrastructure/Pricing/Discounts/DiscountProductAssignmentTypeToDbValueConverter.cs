/*
 * Translates discount product assignment kinds to and from their stored text form through one map.
 * Both directions throw on a value outside the map: KeyNotFoundException for an unmapped enum
 * value, and InvalidOperationException for an unknown or null string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    internal class DiscountProductAssignmentTypeToDbValueConverter
    {
        private const string AllProducts = "AllProducts";
        private const string SingleProduct = "SingleProduct";
        private const string ListOfProducts = "ListOfProducts";
        private const string ProductGroup = "ProductGroup";
        private const string ProductCategory = "ProductCategory";

        private static readonly Dictionary<DiscountProductAssignmentType, string> Items = new Dictionary<DiscountProductAssignmentType, string>
        {
            {DiscountProductAssignmentType.AllProducts, AllProducts},
            {DiscountProductAssignmentType.SingleProduct, SingleProduct},
            {DiscountProductAssignmentType.ListOfProducts, ListOfProducts},
            {DiscountProductAssignmentType.ProductGroup, ProductGroup},
            {DiscountProductAssignmentType.ProductCategory, ProductCategory}
        };

        internal string Convert(DiscountProductAssignmentType status)
        {
            return Items[status];
        }

        internal DiscountProductAssignmentType Convert(string status)
        {
            // Matching ignores case, so "singleproduct" yields SingleProduct.
            return Items.First(x => string.Compare(status, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
