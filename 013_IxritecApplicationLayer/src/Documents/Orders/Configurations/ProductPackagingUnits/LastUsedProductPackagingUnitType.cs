/*
 * Packaging unit type registered as "LastUsedUoM". It first asks the draft for the product's
 * historical order data, filtered to entries where the product was ordered. If such an entry
 * exists, the unit of measure of its first recorded quantity is used; otherwise the product's
 * package with the smallest quantity is taken. The chosen business-layer package is wrapped as an
 * application-layer ProductPackage, and null is returned when none was found.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductPackagingUnits
{
    using HistoricalProductOrderData = Ixritec.BusinessLayer.Documents.Orders.HistoricalProductOrderData;
    using OrderDraft = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;

    internal class LastUsedProductPackagingUnitType : ProductPackagingUnitType
    {
        #region Constructors

        internal LastUsedProductPackagingUnitType()
            : base("LastUsedUoM")
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the draft's history for this product and loads it through a builder set to
        /// FilterOnlyHistoricalOrderDataWhereProductWasOrdered; the loaded collection itself is
        /// returned.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<HistoricalProductOrderData> GetHistoricalProductOrderDataCollectionWhereProductWasOrdered(OrderDraft orderDraft, Ixritec.BusinessLayer.Products.Product product)
        {
            HistoricalProductOrderDataCollection historicalProductOrderDataCollection = orderDraft.GetHistoricalOrderDataForProduct(product);

            HistoricalProductOrderDataCollectionFilterBuilder filterBuilder = new HistoricalProductOrderDataCollectionFilterBuilder();
            filterBuilder.FilterOnlyHistoricalOrderDataWhereProductWasOrdered();
            historicalProductOrderDataCollection.LoadItems(filterBuilder);

            return historicalProductOrderDataCollection;
        }

        /// <summary>
        /// A linear scan keeps the package with the lowest Qty, and the strict comparison keeps the
        /// earlier package on a tie. With quantities 6, 1 and 12 the candidate goes from 6 to 1,
        /// and 1 stays. An empty collection returns null.
        /// </summary>
        private Ixritec.BusinessLayer.Products.ProductPackage GetPackageWithMinimumQty(Ixritec.BusinessLayer.Products.Product product)
        {
            Ixritec.BusinessLayer.Products.ProductPackageCollection productPackageCollection = product.GetAllPackages();
            productPackageCollection.LoadItems();

            Ixritec.BusinessLayer.Products.ProductPackage productPackage = productPackageCollection.FirstOrDefault();

            foreach (Ixritec.BusinessLayer.Products.ProductPackage item in productPackageCollection)
            {
                if (productPackage.Qty > item.Qty)
                {
                    productPackage = item;
                }
            }

            return productPackage;
        }

        #endregion

        #region Internal Methods

        internal override ProductPackage GetProductPackage(EditableOrderDraft editableOrderDraft, Ixritec.BusinessLayer.Products.Product product)
        {
            ProductPackage productPackage = null;

            Ixritec.BusinessLayer.Products.ProductPackage productPackageBusinessLayer;

            // Only the first entry of the filtered history collection is considered.
            HistoricalProductOrderData historicalProductOrderData = GetHistoricalProductOrderDataCollectionWhereProductWasOrdered(editableOrderDraft.BlOrderDraft, product).FirstOrDefault();

            if (historicalProductOrderData != null)
            {
                BusinessLayer.Documents.Orders.HistoricalProductOrderedQuantityCollection historicalProductOrderedQuantityCollection = historicalProductOrderData.HistoricallyOrderedQuantities;
                historicalProductOrderedQuantityCollection.LoadItems();

                // Takes the UoM of the first loaded quantity entry; this branch does not fall back
                // to the smallest package.
                productPackageBusinessLayer = historicalProductOrderedQuantityCollection.First().UoM;
            }
            else
            {
                productPackageBusinessLayer = GetPackageWithMinimumQty(product);
            }

            if (productPackageBusinessLayer != null)
            {
                productPackage = new ProductPackage(productPackageBusinessLayer);
            }

            return productPackage;
        }

        #endregion
    }
}
