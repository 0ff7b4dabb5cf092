/*
 * Turns a scanned barcode into location products. Business-layer products matching the barcode are
 * loaded and matched by internal id onto the product set chosen in EditableLocationProductSet.
 * Each processed product is then added to the location's selected element, and its
 * scanner-answered numeric questions are incremented.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Locations.Questions;
using BlProductCollection = Ixritec.BusinessLayer.Products.ProductCollection;
using BlProduct = Ixritec.BusinessLayer.Products.Product;
using Ixritec.BusinessLayer.Products;

using BlProductCollectionFilterBuilder = Ixritec.BusinessLayer.Products.ProductCollectionFilterBuilder;

namespace Ixritec.ApplicationLayer.Locations.Data
{
    public class LocationBarcodeProcessor : CollectionBarcodeProcessor<EditableLocationProduct>
    {
        private readonly EditableLocation _editableLocation;

        /// <summary>
        /// Created on the first lookup and reused for later scans; it is reloaded with a new
        /// barcode filter each time.
        /// </summary>
        private BlProductCollection _productsCollection;

        internal LocationBarcodeProcessor(EditableLocation editableLocation) :
            base(ApplicationSessionContext.Instance.BarcodeScanner,
                ApplicationSessionContext.Instance.AudioPlayer,
                false)
        {
            _editableLocation = editableLocation;
        }

        /// <summary>
        /// Chooses which product set IdentifyItems searches; any value other than Available,
        /// Current or Previous identifies no items.
        /// </summary>
        public EditableLocationProductSet EditableLocationProductSet { get; internal set; }

        /// <summary>
        /// The product is added to the selected element first, then its questions are updated, and
        /// only then is the selection change reported.
        /// </summary>
        protected override async Task ProcessItemAsync(EditableLocationProduct product)
        {
            await _editableLocation.SelectedElement.AddProductAsync(product);

            foreach (var question in await product.GetQuestionsAsync())
            {
                // The type check comes first so the cast runs only on numeric questions. Each scan
                // adds one: no answer becomes 1, and an answer of 3 becomes 4.
                if (question.Type == LocationQuestionType.Numeric && ((EditableNumericLocationQuestion)question).AnswerByScanner)
                {
                    EditableNumericLocationQuestion numericQuestion = (EditableNumericLocationQuestion)question;
                    if (numericQuestion.Answer is null)
                    {
                        numericQuestion.SetAnswer(1);
                    }
                    else
                    {
                        numericQuestion.SetAnswer(numericQuestion.Answer + 1);
                    }
                }
            }

            HandleOnSelectedItemChanged(product);
        }

        protected override async Task<BarcodeScanResult<EditableLocationProduct>> GetBarcodeScanResult(string barcode)
        {
            IEnumerable<BlProduct> itemsFound = await FindItemByBarcodeAsync(barcode);
            // A null lookup result is treated as no products, so BarcodeFound is false and
            // IdentifiedItems is left unset.
            BlProduct[] products = (itemsFound ?? new BlProduct[0]).ToArray();

            var isItemFound = products.Any();

            BarcodeScanResult < EditableLocationProduct > result = new BarcodeScanResult<EditableLocationProduct>();
            result.BarcodeFound = isItemFound;

            if (isItemFound)
            {
                result.IdentifiedItems = await IdentifyItems(products);
            }

            return result;
        }

        private async Task<IEnumerable<BlProduct>> FindItemByBarcodeAsync(string barcode)
        {
            BlProductCollectionFilterBuilder filter = new BlProductCollectionFilterBuilder();

            filter.FilterProductsWithBarcode(barcode);

            IEnumerable<BlProduct> result = null;

            // The filter is built outside the scheduled delegate, while the load and the copy run
            // inside it. ToList copies the loaded products so the returned list does not change
            // when a later scan reloads the shared collection.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_productsCollection is null)
                {
                    _productsCollection = new BlProductCollection();
                }

                _productsCollection.LoadItems(filter);

                result = _productsCollection.ToList();
            }
            );

            return result;
        }

        private async Task<IEnumerable<EditableLocationProduct>> IdentifyItems(IEnumerable<BlProduct> items)
        {
            // Ids of the products found for the barcode; every branch below matches on
            // ProductInternalId.
            var itemsIds = new HashSet<int>(items.Select(x => x.ProductInternalId));

            List<EditableLocationProduct> products = new List<EditableLocationProduct>();

            if (EditableLocationProductSet == EditableLocationProductSet.Available)
            {
                // The matching entries are copied with ToList before the loop, since
                // AddProductByBarcodeScannerAsync may change LocationProducts. Entries whose value
                // is still null are passed with their business-layer product to
                // AddProductByBarcodeScannerAsync before the values are collected below.
                foreach (var editableLocationProduct in _editableLocation.AvailableProducts.LocationProducts.Where(x => itemsIds.Contains(x.Key)).ToList())
                {
                    if (_editableLocation.AvailableProducts.LocationProducts[editableLocationProduct.Key] is null)
                    {
                        // First cannot fail here, because the key was taken from the ids of items.
                        BlProduct product = items.First(x => x.ProductInternalId == editableLocationProduct.Key);

                        await _editableLocation.AvailableProducts.AddProductByBarcodeScannerAsync(product);
                    }
                }

                products.AddRange(
                   _editableLocation.AvailableProducts.LocationProducts.Where(x => itemsIds.Contains(x.Key)).Select(x => x.Value));
            }
            else if (EditableLocationProductSet == EditableLocationProductSet.Current)
            {
                products.AddRange(
                    _editableLocation.CurrentProducts.Where(x => itemsIds.Contains(x.BlProduct.ProductInternalId)));
            }
            else if (EditableLocationProductSet == EditableLocationProductSet.Previous)
            {
                products.AddRange(
                    _editableLocation.PreviousProducts.Where(x => itemsIds.Contains(x.BlProduct.ProductInternalId)));
            }

            return products;
        }
    }
}
