/*
 * Packaging-unit strategy registered as "LastUsedUoM". It reuses the unit the product had in the
 * last final compensation of the same type as the draft. It falls back to the product's package
 * with the smallest quantity when there is no such compensation or the product was not on it.
 */
using System.Linq;
using Ixritec.BusinessLayer.Products;
using System;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductPackagingUnits
{
    internal class LastUsedProductPackagingUnitType : ProductPackagingUnitType
    {
        internal LastUsedProductPackagingUnitType() : base("LastUsedUoM") 
        {
        }

        internal override Ixritec.ApplicationLayer.Products.ProductPackage GetProductPackage(EditableCompensationDraft editableCompensationDraft, Product product)
        {
            Ixritec.ApplicationLayer.Products.ProductPackage productPackageInstance = null;
            ProductPackage productPackage;
            // The draft's business-layer object finds the previous final compensation; null sends
            // the lookup to the minimum-quantity fallback.
            var lastFinalCompensation = editableCompensationDraft.CompensationBlDraft.GetLastFinalCompensationOfSameType();
            if (lastFinalCompensation != null)
            {
                // Items are loaded before the search, and the first item whose product equals the
                // requested one decides the unit.
                lastFinalCompensation.CompensationItems.LoadItems();
                var compensationItem = lastFinalCompensation.CompensationItems.FirstOrDefault(x => x.Product.Equals(product));
                if (compensationItem != null)
                {
                    productPackage = compensationItem.Unit;
                }
                else
                {
                    productPackage = GetPackageWithMinimumQty(product);
                }
            }
            else
            {
                productPackage = GetPackageWithMinimumQty(product);
            }
            // Null from either path gives a null result rather than a wrapper.
            if (productPackage != null)
            {
                productPackageInstance = new Ixritec.ApplicationLayer.Products.ProductPackage(productPackage);
            }
            return productPackageInstance;
        }

        /// <summary>
        /// Scans the packages for the lowest Qty. Because the comparison is a strict greater-than,
        /// ties keep the earlier package: quantities 6, 1, 1 yield the first package with Qty 1. An
        /// empty collection yields null.
        /// </summary>
        private ProductPackage GetPackageWithMinimumQty(Product product)
        {
            var allPackages = product.GetAllPackages();
            allPackages.LoadItems();
            ProductPackage minimalProductPackage = allPackages.FirstOrDefault();
            foreach (ProductPackage productPackage in allPackages)
            {
                if (minimalProductPackage.Qty > productPackage.Qty)
                {
                    minimalProductPackage = productPackage;
                }
            }
            return minimalProductPackage;
        }
    }
}
