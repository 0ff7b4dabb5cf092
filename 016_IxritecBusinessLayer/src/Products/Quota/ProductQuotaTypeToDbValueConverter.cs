/*
 * Translates ProductQuotaType values to and from the strings that SpentStatement in
 * ProductQuotaSpendingRepository compares PQ_IntType against.
 */
namespace Ixritec.BusinessLayer.Products.Quota
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ProductQuotaTypeToDbValueConverter
    {
        internal const string InTotal = "InTotal";
        internal const string PerCustomer = "PerCustomer";
        internal const string PerActivity = "PerActivity";
        internal const string PerOrder = "PerOrder";

        private readonly static Dictionary<ProductQuotaType, string> Items = new Dictionary<ProductQuotaType, string>
        {
            { ProductQuotaType.InTotal, InTotal },
            { ProductQuotaType.PerCustomer, PerCustomer },
            { ProductQuotaType.PerActivity, PerActivity },
            { ProductQuotaType.PerOrder, PerOrder }
        };

        /// <summary>
        /// Throws KeyNotFoundException for an enum value without an entry.
        /// </summary>
        internal string Convert(ProductQuotaType productQuotaType) => Items[productQuotaType];

        /// <summary>
        /// Compares ordinally ignoring case, so "intotal" gives InTotal; a null or unknown string
        /// matches no entry and First throws InvalidOperationException.
        /// </summary>
        internal ProductQuotaType Convert(string productQuotaType) => Items.First(x => string.Compare(productQuotaType, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
    }
}
