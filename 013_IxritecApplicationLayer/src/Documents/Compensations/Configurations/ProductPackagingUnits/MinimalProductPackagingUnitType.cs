/*
 * Packaging-unit strategy registered as "MinimalUoM" that proposes the product's minimal package
 * for a compensation item.
 */
using Ixritec.BusinessLayer.Products;
using ProductPackage = Ixritec.ApplicationLayer.Products.ProductPackage;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductPackagingUnits
{
    internal class MinimalProductPackagingUnitType : ProductPackagingUnitType
    {
        internal MinimalProductPackagingUnitType() : base("MinimalUoM")
        {
        }

        /// <summary>
        /// Returns null when the product has no minimal package; otherwise wraps the business-layer
        /// package in the application-layer ProductPackage.
        /// </summary>
        internal override ProductPackage GetProductPackage(EditableCompensationDraft editableCompensationDraft, Product product)
        {
            ProductPackage productPackageInstance = null;
            var productPackage = product.GetMinimalPackage();
            if (productPackage != null)
            {
                productPackageInstance = new ProductPackage(productPackage);
            }
            return productPackageInstance;
        }
    }
}
