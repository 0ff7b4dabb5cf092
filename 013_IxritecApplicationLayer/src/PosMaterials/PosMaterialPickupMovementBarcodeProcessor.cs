/*
 * Handles barcode scans while a pickup movement is being edited. GetBarcodeScanResult looks up POS
 * materials whose products match the scanned barcode. When the movement has a current full-text
 * search, that search also narrows the lookup. Each hit is then mapped to the editable movement's
 * own POS material object, and ProcessItemAsync forwards a found material to that movement. The
 * lookup runs inside an awaited CustomTaskScheduler.Schedule callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialPickupMovementBarcodeProcessor : DocumentBarcodeProcessor<PosMaterialFoundByBarcode>
    {
        private readonly EditablePosMaterialPickupMovement _editablePosMaterialPickupMovement;

        internal PosMaterialPickupMovementBarcodeProcessor(EditablePosMaterialPickupMovement editablePosMaterialPickupMovement, IBarcodeScanner barcodeScanner, IAudioPlayer audoPlayer)
            : base(barcodeScanner, audoPlayer, false)
        {
            _editablePosMaterialPickupMovement = editablePosMaterialPickupMovement;
        }

        protected override async Task ProcessItemAsync(PosMaterialFoundByBarcode posMaterial)
        {
            await _editablePosMaterialPickupMovement.ProcessPosmaterialFindByBarcodeScanerAsync(posMaterial.PosMaterial);
        }

        protected override async Task<BarcodeScanResult<PosMaterialFoundByBarcode>> GetBarcodeScanResult(string barcode)
        {
            // A null lookup result is treated as an empty sequence, and ToArray fixes the matches
            // so they are enumerated only once.
            var items = (await FindItemByBarcodeAsync(barcode) ?? new Product[0]).ToArray();
            // BarcodeFound only reports whether the raw lookup matched anything. IdentifiedItems
            // can still end up empty when none of the matches resolve to a material of the
            // movement.
            var anyItemFound = items.Any();

            BarcodeScanResult<PosMaterialFoundByBarcode> barcodeScanResult = new BarcodeScanResult<PosMaterialFoundByBarcode>
                                                                                 {
                                                                                     BarcodeFound = anyItemFound,
                                                                                 };

            if (anyItemFound)
            {
                barcodeScanResult.IdentifiedItems = await IdentifyItemsAsync(items, barcode);
            }

            return barcodeScanResult;
        }

        private async Task<IEnumerable<Product>> FindItemByBarcodeAsync(string barcode)
        {
            List<Product> result = new List<Product>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // LoadItems is called on the movement's own PosMaterials collection with this
                // filter, not on a new collection.
                var posMaterials = _editablePosMaterialPickupMovement.PosMaterials;
                PosMaterialCollectionFilterBuilder filterBuilder = new PosMaterialCollectionFilterBuilder();

                // With non-empty search text, the barcode match is combined with that full-text
                // filter; with null or empty text, only the barcode filter applies.
                if (!string.IsNullOrEmpty(_editablePosMaterialPickupMovement.CurrentAvailablePosMaterialsFullTextSearch))
                {
                    filterBuilder.FilterPosMaterialsUsingFulltext(_editablePosMaterialPickupMovement.CurrentAvailablePosMaterialsFullTextSearch);
                }
                
                filterBuilder.FilterProductsWithBarcode(barcode);

                posMaterials.LoadItems(filterBuilder);

                foreach (var posMaterial in posMaterials)
                {
                    result.Add(posMaterial);
                }
            });

            return result;
        }

        private async Task<IEnumerable<PosMaterialFoundByBarcode>> IdentifyItemsAsync(IEnumerable<Product> items, string barcode)
        {
            // Makes sure the movement's materials are initialised before GetPosMaterial is used.
            // The loop below runs after the await, outside the scheduled callback.
            await CustomTaskScheduler.Schedule(() => _editablePosMaterialPickupMovement.InintPosMaterialsIfNeeded());

            List<PosMaterialFoundByBarcode> posMaterials = new List<PosMaterialFoundByBarcode>();

            foreach (var product in items)
            {
                // Each product is cast to the business PosMaterial to read its internal id, and a
                // product of another type throws InvalidCastException. Ids with no matching
                // material in the movement are skipped without error.
                var posMaterial = _editablePosMaterialPickupMovement.GetPosMaterial(((BusinessLayer.PosMaterials.PosMaterial)product).PosMaterialInternalId);
                if (posMaterial != null)
                {
                    posMaterials.Add(new PosMaterialFoundByBarcode(posMaterial, barcode));
                }
            }

            return posMaterials;
        }
    }
}
