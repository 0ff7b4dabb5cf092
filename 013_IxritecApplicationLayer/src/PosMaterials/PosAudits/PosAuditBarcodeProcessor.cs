/*
 * Turns a scanned barcode into point-of-sale materials of the current audit. A scan first searches
 * the customer's materials for products carrying the barcode. That search is narrowed by the
 * audit's current full-text search and, unless the audit is full, by its material type. The
 * matches are then mapped to the audit's own materials by internal id. ProcessItemAsync hands each
 * identified item to the audit.
 */
namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using BusinessLayer.PosMaterials;
    using BusinessLayer.Products;
    using Core.AyncSupport;
    using Core.Barcodes;

    public class PosAuditBarcodeProcessor : DocumentBarcodeProcessor<PosMaterialFoundByBarcode>
    {
        private readonly EditablePosAudit _editablePosAudit;

        internal PosAuditBarcodeProcessor(EditablePosAudit editablePosAudit, IBarcodeScanner barcodeScanner, Core.IAudioPlayer audoPlayer)
            : base(barcodeScanner, audoPlayer, false)
        {
            _editablePosAudit = editablePosAudit;
        }

        protected override async Task ProcessItemAsync(PosMaterialFoundByBarcode posMaterialFoundByBarcode)
        {
            await _editablePosAudit.ProcessPosmaterialFindByBarcodeScanerAsync(posMaterialFoundByBarcode.PosMaterial);
        }

        protected override async Task<BarcodeScanResult<PosMaterialFoundByBarcode>> GetBarcodeScanResult(string barcode)
        {
            var products = (await FindItemByBarcodeAsync(barcode)).ToArray();
            // BarcodeFound reflects the customer search alone, so it can be true while
            // IdentifiedItems is empty if no match belongs to the audit. When nothing is found,
            // IdentifiedItems is null rather than empty.
            var barcodeFound = products.Any();
            var result = new BarcodeScanResult<PosMaterialFoundByBarcode>
                             {
                                 BarcodeFound = barcodeFound,
                                 IdentifiedItems = barcodeFound ? await IdentifyItemsAsync(products, barcode) : null
                             };

            return result;
        }

        private async Task<IEnumerable<Product>> FindItemByBarcodeAsync(string barcode)
        {
            var result = new List<Product>();

            // The query runs inside the scheduled action and fills result there; the list is read
            // only after the await completes.
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        var posMaterials = _editablePosAudit.BlPosAudit.Customer.PosMaterials;
                        var filterBuilder = new PosMaterialCollectionFilterBuilder();

                        if (!string.IsNullOrEmpty(_editablePosAudit.CurrentAvailablePosMaterialsFullTextSearch))
                        {
                            filterBuilder.FilterPosMaterialsUsingFulltext(_editablePosAudit.CurrentAvailablePosMaterialsFullTextSearch);
                        }

                        // A full audit searches every material type; any other audit searches only
                        // its own type.
                        if (!_editablePosAudit.IsFullAudit)
                        {
                            filterBuilder.FilterPosMaterialsWithPosMaterialType(_editablePosAudit.BlPosAudit.PosMaterialType);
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
            // Ensures the audit's materials are loaded before they are looked up by id.
            await _editablePosAudit.InintPosMaterialsIfNeededAsync();

            var result = new List<PosMaterialFoundByBarcode>();

            foreach (var item in items)
            {
                // Items come from the customer's material collection, which is why the cast to the
                // business PosMaterial is expected to hold. Matches the audit does not know are
                // skipped.
                var posMaterial = _editablePosAudit.GetPosMaterial(((PosMaterial)item).PosMaterialInternalId);

                if (posMaterial != null)
                {
                    result.Add(new PosMaterialFoundByBarcode(posMaterial, barcode));
                }
            }

            return result;
        }
    }
}
