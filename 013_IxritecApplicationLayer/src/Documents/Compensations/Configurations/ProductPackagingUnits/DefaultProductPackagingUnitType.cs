/*
 * Packaging-unit strategy registered as "DefaultUoM" that proposes the product's default package
 * for a compensation item.
 */
using Ixritec.BusinessLayer.Products;
using ProductPackage = Ixritec.ApplicationLayer.Products.ProductPackage;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductPackagingUnits
{
    internal class DefaultProductPackagingUnitType : ProductPackagingUnitType
    {
        internal DefaultProductPackagingUnitType() : base("DefaultUoM")
        {
        }

        /// <summary>
        /// Returns null when the product has no default package; otherwise wraps the business-layer
        /// package in the application-layer ProductPackage.
        /// </summary>
        internal override ProductPackage GetProductPackage(EditableCompensationDraft editableCompensationDraft, Product product) 
        {
            ProductPackage productPackageInstance = null;
            var productPackage = product.GetDefaultPackage();
            if (productPackage != null)
            {
                productPackageInstance = new ProductPackage(productPackage);
            }
            return productPackageInstance;
        }
    }
}
