/*
 * Represents the document header as a manual-discount target. It keeps the passed id as DocumentId
 * and reports Header as its Type, so callers can branch on Type instead of checking the concrete
 * subclass.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    /// <summary>
    /// Encapsulates a header item relevant for manual discounts
    /// </summary>
    internal class ManualDiscountPricingHeaderItem : ManualDiscountPricingItem
    {
        #region Constructors
        internal ManualDiscountPricingHeaderItem(string internalId) : base(internalId) {}
        #endregion

        #region Overrides
        internal override ManualDiscountPricingItemType Type
        {
            get { return ManualDiscountPricingItemType.Header; }
        }
        #endregion
    }
}
