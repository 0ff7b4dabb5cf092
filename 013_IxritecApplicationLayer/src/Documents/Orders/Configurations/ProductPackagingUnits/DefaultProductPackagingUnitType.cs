/*
 * Packaging unit type registered as "DefaultUoM": it asks the business-layer product for its
 * default package and wraps it as an application-layer ProductPackage.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductPackagingUnits
{
    class DefaultProductPackagingUnitType : ProductPackagingUnitType
    {
        #region Constructors

        internal DefaultProductPackagingUnitType()
            : base("DefaultUoM")
        {
        }

        #endregion

        #region Internal Methods

        internal override ProductPackage GetProductPackage(EditableOrderDraft editableOrderDraft, BusinessLayer.Products.Product product)
        {
            ProductPackage productPackage = null;

            BusinessLayer.Products.ProductPackage blProductPackage = product.GetDefaultPackage();

            // A product with no default package gives null, so callers must handle a missing
            // package.
            if (blProductPackage != null)
            {
                productPackage = new ProductPackage(blProductPackage);
            }

            return productPackage;
        }

        #endregion
    }
}
