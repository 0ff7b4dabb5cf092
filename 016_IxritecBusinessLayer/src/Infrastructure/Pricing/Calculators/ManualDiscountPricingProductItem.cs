using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    /// <summary>
    /// Encapsulates an item relevant for manual discounts, one that has no internal id, but must be identified by product and rowType only
    /// </summary>
    internal class ManualDiscountPricingProductItem : ManualDiscountPricingItem
    {
        #region Constructors
        /// <summary>
        /// The id comes from DocumentItem.IdentifierForProduct, so the same product and row type
        /// give the same id.
        /// </summary>
        internal ManualDiscountPricingProductItem(Product product, CodelistItem rowType) : base(DocumentItem.IdentifierForProduct(product, rowType))
        {
            Product = product;
            RowType = rowType;
        }
        #endregion

        #region Member
        /// <summary>
        /// Kept so the target product can be read again without parsing the identifier.
        /// </summary>
        internal Product Product { get; private set; }
        internal CodelistItem RowType { get; private set; }
        #endregion

        #region Overrides
        /// <summary>
        /// Tells callers this item targets a product, not a line.
        /// </summary>
        internal override ManualDiscountPricingItemType Type
        {
            get { return ManualDiscountPricingItemType.Product; }
        }
        #endregion
    }
}
