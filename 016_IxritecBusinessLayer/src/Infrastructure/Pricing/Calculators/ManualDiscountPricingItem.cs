/*
 * Base for manual-discount targets. Each subclass passes an identifying string to this
 * constructor, where it becomes the read-only DocumentId, and states which kind of target it is
 * through the abstract Type property.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    internal abstract class ManualDiscountPricingItem
    {
        #region Constructors
        protected ManualDiscountPricingItem(string internalId)
        {
            DocumentId = internalId;
        }
        #endregion

        #region Properties
        internal string DocumentId { get; private set; }
        /// <summary>
        /// Passes obj and DocumentId to the static object.Equals(object, object), so the result is
        /// true when obj equals this item's DocumentId string.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj, DocumentId);
        }
        #endregion

        #region Abstracts
        /// <summary>
        /// Type of item relevant for manual discounts (<seealso cref="ManualDiscountPricingHeaderItem"/>, <seealso cref="ManualDiscountPricingProductItem"/>, <seealso cref="ManualDiscountPricingRowItem"/>)
        /// </summary>
        internal abstract ManualDiscountPricingItemType Type { get; }
        #endregion
    }
}
