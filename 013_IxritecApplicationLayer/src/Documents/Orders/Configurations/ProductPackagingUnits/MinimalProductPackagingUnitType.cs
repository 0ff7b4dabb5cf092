/*
 * Packaging unit type registered as "MinimalUoM": it asks the business-layer product for its
 * minimal package and wraps it as an application-layer ProductPackage.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductPackagingUnits
{
    class MinimalProductPackagingUnitType : ProductPackagingUnitType
    {
        #region Constructors

        internal MinimalProductPackagingUnitType()
            : base("MinimalUoM")
        {
        }

        #endregion

        #region Internal Methods

        internal override ProductPackage GetProductPackage(EditableOrderDraft editableOrderDraft, BusinessLayer.Products.Product product)
        {
            ProductPackage productPackage = null;

            BusinessLayer.Products.ProductPackage blProductPackage = product.GetMinimalPackage();

            // A null from GetMinimalPackage passes through as a null result instead of an empty
            // wrapper.
            if (blProductPackage != null)
            {
                productPackage = new ProductPackage(blProductPackage);
            }

            return productPackage;
        }

        #endregion
    }
}
