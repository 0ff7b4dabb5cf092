/*
 * Turns a scanned barcode into POS material products for the delivery movement being edited.
 * GetBarcodeScanResult first searches the product catalogue for the barcode, then maps each
 * matching product to the movement's own POS material product. ProcessItemAsync passes a chosen
 * product back to the movement's barcode handling. Both lookups run their work through
 * CustomTaskScheduler. The catalogue search also applies the movement's current full-text search,
 * so the same barcode can give different results depending on that filter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialDeliveryMovementBarcodeProcessor : DocumentBarcodeProcessor<PosMaterialProduct>
    {
        private readonly EditablePosMaterialDeliveryMovement _editablePosMaterialDeliveryMovement;

        internal PosMaterialDeliveryMovementBarcodeProcessor(EditablePosMaterialDeliveryMovement editablePosMaterialDeliveryMovement,
            IBarcodeScanner barcodeScanner, IAudioPlayer audoPlayer)
            : base(barcodeScanner, audoPlayer, false)
        {
            _editablePosMaterialDeliveryMovement = editablePosMaterialDeliveryMovement;
        }

        protected override async Task ProcessItemAsync(PosMaterialProduct product)
        {
            await _editablePosMaterialDeliveryMovement.ProcessProductFindByBarcodeScanerAsync(product);
        }

        protected override async Task<BarcodeScanResult<PosMaterialProduct>> GetBarcodeScanResult(string barcode)
        {
            // A null lookup result is treated as no match, so the code below never sees null.
            var matchingItems = (await FindItemByBarcodeAsync(barcode)) ?? new Product[] {};
            // Materializes the sequence once, so Any and the later identification step do not each
            // run it again.
            matchingItems = matchingItems.ToArray();

            // BarcodeFound reflects only the catalogue match. IdentifiedItems can still be empty
            // when none of the matching products has a POS material counterpart in this movement.
            bool barcodeFound = matchingItems.Any();

            BarcodeScanResult<PosMaterialProduct> result = new BarcodeScanResult<PosMaterialProduct>()
            {
                BarcodeFound = barcodeFound
            };

            // When no product matched, IdentifiedItems is never assigned.
            if (barcodeFound)
            {
                result.IdentifiedItems = (await IdentifyItemsAsync(matchingItems));
            }

            return result;
        }

        private async Task<IEnumerable<Product>> FindItemByBarcodeAsync(string barcode)
        {
            List<Product> result = null;

            // The result is assigned inside the scheduled delegate and read only after the await
            // completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                var listOfMatchingProducts = new ProductCollection();

                ProductCollectionFilterBuilder filterBuilder = new ProductCollectionFilterBuilder();
                filterBuilder.FilterProductsWithBarcode(barcode);
                filterBuilder.FilterNonComboProducts();

                // The full-text filter is added only when a search string is set, which narrows
                // the barcode matches to that search.
                if (!string.IsNullOrEmpty(_editablePosMaterialDeliveryMovement.CurrentAvailableProductsFullTextSearch))
                {
                    filterBuilder.FilterProductsUsingFulltext(_editablePosMaterialDeliveryMovement.CurrentAvailableProductsFullTextSearch);
                }

                filterBuilder.FilterPOSProducts();

                filterBuilder.FilterProductsWithBarcode(barcode);
                listOfMatchingProducts.LoadItems(filterBuilder);

                result = listOfMatchingProducts.ToList();
            });

            return result;
        }

        private async Task<IEnumerable<PosMaterialProduct>> IdentifyItemsAsync(IEnumerable<Product> items)
        {
            // Makes sure the movement's POS material products are initialized before they are
            // looked up by internal id, and does this work on the scheduler.
            await CustomTaskScheduler.Schedule(_editablePosMaterialDeliveryMovement.InintPosMaterialProductsIfNeeded);

            var posMaterialProducts = new List<PosMaterialProduct>();

            foreach (var product in items)
            {
                var posMaterialProduct = _editablePosMaterialDeliveryMovement.GetPosMaterialProduct(product.ProductInternalId);

                // Products without a POS material counterpart are skipped instead of being added
                // as null.
                if (posMaterialProduct != null)
                {
                    posMaterialProducts.Add(posMaterialProduct);
                }
            }

            return posMaterialProducts;
        }
    }
}
