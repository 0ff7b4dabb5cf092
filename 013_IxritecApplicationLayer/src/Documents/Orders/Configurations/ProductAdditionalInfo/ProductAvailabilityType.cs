/*
 * Builds one product-availability entry per warehouse where the order product is available, each
 * labelled with the warehouse name and showing that warehouse's stock as a package breakdown.
 * GetProductAdditionalInfoAsync does the loading inside CustomTaskScheduler.Schedule and fills a
 * list captured by the lambda, which it returns only after the await completes.
 * GetAdditionalInfoValue turns each warehouse's raw quantity into that package text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Warehouses;

using Product = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class ProductAvailabilityType : OrderProductAdditionalInfoType
    {
        public ProductAvailabilityType()
            : base("ProductAvailability")
        {
        }

        internal override async Task<IEnumerable<BuildInOrderProductAdditionalInfo>> GetProductAdditionalInfoAsync(
            OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft,
            IAdditionalInfoFormater additionalInfoFormater)
        {
            var retVal = new List<BuildInOrderProductAdditionalInfo>();

            await CustomTaskScheduler.Schedule(() =>
            {
                WarehouseCollection wColl = new WarehouseCollection();
                WarehouseCollectionFilterBuilder filterb = new WarehouseCollectionFilterBuilder();
                // The filter is configured before LoadItems receives it, so the collection holds
                // only warehouses matching this product.
                filterb.FilterWarehousesWhereProductIsAvailable(orderProduct.BlProduct);

                wColl.LoadItems(filterb);

                foreach (Warehouse warehouse in wColl)
                {
                    ProductAvailabilityCollection availabilities = warehouse.ProductAvailabilities;

                    // Each warehouse's availabilities are loaded before the lookup by the
                    // product's internal id, so the quantity comes from that warehouse alone.
                    availabilities.LoadItems();
                    ProductAvailability availability = availabilities.GetProductAvailability(orderProduct.BlProduct.ProductInternalId);

                    string additionalInfoValue = GetAdditionalInfoValue(additionalInfoFormater, orderProduct.BlProduct, availability.Quantity);

                    // One entry is added per loaded warehouse; if no warehouse matches, the
                    // returned list is empty.
                    retVal.Add(new BuildInOrderProductAdditionalInfo(
                                    BuildInOrderProductAdditionalInfoType.ProductAvailability,
                                    warehouse.Name,
                                    additionalInfoValue,
                                    this.AdditionalProperties,
                                    additionalInfoFormater));
                }
            });

            return retVal;
        }

        /// <summary>
        /// Builds a text such as "2.083 Box / 25 Piece", with one part per package with a non-zero
        /// quantity, in the order the packages are loaded.
        /// </summary>
        private string GetAdditionalInfoValue(IAdditionalInfoFormater additionalInfoFormater, Product blProduct, Decimal quantity)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            var packages = blProduct.GetAllPackages();
            packages.LoadItems();

            foreach (var package in packages)
            {
                // Packages with a zero quantity are skipped, which also keeps the division below
                // from dividing by zero.
                if (package.Qty == 0)
                {
                    continue;
                }

                decimal calculatedQty;
                if (blProduct.IsWithFractionalQuantity && package.Qty != 0)
                {
                    // Fractional products keep three decimals: stock 50 in a package of 24 gives
                    // 50 / 24 = 2.0833…, shown as 2.083.
                    calculatedQty = Math.Round(quantity / (decimal)package.Qty, 3);
                }
                else
                {
                    // Non-fractional products round to a whole number: the same 50 / 24 becomes 2.
                    // Math.Round on decimal rounds midpoints to even, so 2.5 becomes 2.
                    calculatedQty = Math.Round(quantity / (decimal)package.Qty, 0);
                }

                sb.Append($"{additionalInfoFormater.GetValueForQuantity(calculatedQty)} {package.Name} / ");
            }

            // Removes the trailing " / " left after the last package; if no package contributed,
            // the builder stays empty and an empty string is returned.
            if (sb.Length > 3 && sb.ToString().EndsWith(" / "))
            {
                sb.Remove(sb.Length - 3, 3);
            }

            return sb.ToString().Trim();
        }
    }
}
