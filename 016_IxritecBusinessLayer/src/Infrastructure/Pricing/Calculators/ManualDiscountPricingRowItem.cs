using System;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    /// <summary>
    /// Encapsulates an item relevant for manual discounts, one that has an internal id and may be identified by it
    /// </summary>
    internal class ManualDiscountPricingRowItem : ManualDiscountPricingItem
    {
        #region Constructors
        /// <summary>
        /// The id identifies one line of the document.
        /// </summary>
        internal ManualDiscountPricingRowItem(string internalId) : base(internalId) {}
        #endregion

        #region Overrides
        /// <summary>
        /// Tells callers this item targets a single line.
        /// </summary>
        internal override ManualDiscountPricingItemType Type
        {
            get { return ManualDiscountPricingItemType.Item; }
        }
        #endregion
    }
}
