/*
 * Handles barcode scans for a compensation draft. Products carrying the scanned barcode are looked
 * up, non-combo only, and matched by internal id to the draft's compensated or compensation
 * product set, as CompensationProductType selects. In FocusOnProductPlusIncrementQty mode, the
 * matched product's item line gets one more unit of quantity. The line is picked by reason: the
 * reason set on this processor, or else the first reason the list presenter offers; a new line is
 * created when none matches. A single-slot semaphore serialises the two update paths, and the
 * quantity cap comes from the MaxAllowedPropertyValueAttribute on the item's Quantity property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Products;
using Product = Ixritec.ApplicationLayer.Products.Product;
using BusinessProduct = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Data
{
    public class CompensationBarcodeProcessor : DocumentBarcodeProcessor<Product>
    {
        private readonly EditableCompensationDraft _editableCompensationDraft;
        /// <summary>
        /// Fixed at construction; only FocusOnProductPlusIncrementQty makes ProcessItemAsync change
        /// anything.
        /// </summary>
        private readonly BarcodeScannerMode _barcodeScannerMode;
        /// <summary>
        /// Initial count 1, so it works as an async lock shared by both quantity-update methods.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Replaced on every IdentifyItems call and possibly narrowed by
        /// FilterByDefaultBarcodeIfNecessary.
        /// </summary>
        private List<Product> _products;
        /// <summary>
        /// Created on the first lookup and reused afterwards; each scan reloads it with a fresh
        /// filter.
        /// </summary>
        private ProductCollection _productsCollection;


        internal CompensationBarcodeProcessor(EditableCompensationDraft editableCompensationDraft, IBarcodeScanner barcodeScanner,
            IAudioPlayer audioPlayer, BarcodeScannerMode barcodeScannerMode) 
            : base(barcodeScanner, audioPlayer, false)
        {
            _editableCompensationDraft = editableCompensationDraft;
            _barcodeScannerMode = barcodeScannerMode;
            _semaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Chooses which of the draft's product sets scans are matched against and which update
        /// path ProcessItemAsync takes.
        /// </summary>
        public CompensationDraftProductType CompensationProductType { get; set; }

        /// <summary>
        /// When null, the first reason offered by the compensated item list presenter is used.
        /// </summary>
        public CodelistItem CompensatedReason { get; set; }

        /// <summary>
        /// When null, the first reason offered by the compensation item list presenter is used.
        /// </summary>
        public CodelistItem CompensationReason { get; set; }

        /// <summary>
        /// The scanned product is expected to be in the set chosen by CompensationProductType,
        /// where it is found by its business-layer internal id. Any other product type or scanner
        /// mode does nothing.
        /// </summary>
        protected override async Task ProcessItemAsync(Product product)
        {
            if (_barcodeScannerMode == BarcodeScannerMode.FocusOnProductPlusIncrementQty)
            {
                if (CompensationProductType == CompensationDraftProductType.Compensated)
                {
                    var productBelongingToTheOrder = _editableCompensationDraft.AvailableCompensatedProducts.CompensatedProducts
                     .First(x => x.Key == product.BlProduct.ProductInternalId)
                     .Value;

                    // Prefers EditableCompensatedItems and falls back to
                    // EditableCompensatedItemListPresenter when that is null.
                    var editableItemListPresenter = productBelongingToTheOrder.EditableCompensatedItems ?? productBelongingToTheOrder.EditableCompensatedItemListPresenter;

                    await UpdateCompensatedItemQuantityAsync(editableItemListPresenter);
                }
                else if (CompensationProductType == CompensationDraftProductType.Compensation)
                {
                    var productBelongingToTheOrder = _editableCompensationDraft.AvailableCompensationProducts.CompensationProducts
                     .FirstOrDefault(x => x.Key == product.BlProduct.ProductInternalId)
                     .Value;

                    var editableItemListPresenter = productBelongingToTheOrder.EditableCompensationItems ?? productBelongingToTheOrder.EditableCompensationItemListPresenter;

                    await UpdateCompensationItemQuantityAsync(editableItemListPresenter);
                }
            }
        }

        protected override async Task<BarcodeScanResult<Product>> GetBarcodeScanResult(string barcode)
        {
            // A null lookup result is replaced with an empty array, so a miss gives BarcodeFound
            // false and leaves IdentifiedItems unset.
            var items = await FindItemByBarcodeAsync(barcode) ?? new BusinessProduct[0];

            // Materialised once so that Any and IdentifyItems do not enumerate the lookup twice.
            var itemsToolArray = items.ToArray();
            var barcodeFound = itemsToolArray.Any();

            var barcodeScanResult = new BarcodeScanResult<Product>
            {
                BarcodeFound = barcodeFound
            };

            if (barcodeFound)
            {
                barcodeScanResult.IdentifiedItems = IdentifyItems(itemsToolArray);
            }

            return barcodeScanResult;
        }

        private async Task<IEnumerable<BusinessProduct>> FindItemByBarcodeAsync(string barcode)
        {
            IEnumerable<BusinessProduct> result = null;
            // Runs on the custom scheduler; the result is copied with ToList inside the delegate,
            // so it does not change when the collection is reloaded on a later scan.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_productsCollection == null)
                {
                    _productsCollection = new ProductCollection();
                }

                var productCollectionFilterBuilder = new ProductCollectionFilterBuilder();
                productCollectionFilterBuilder.FilterProductsWithBarcode(barcode);
                productCollectionFilterBuilder.FilterNonComboProducts();
                _productsCollection.LoadItems(productCollectionFilterBuilder);

                result = _productsCollection.ToList();
            });

            return result;
        }

        /// <summary>
        /// Keeps only found products whose ids are keys in the chosen draft set. Keys with a null
        /// value are first given the business product through AddProduct, then the values for the
        /// matching keys are collected. For example, found ids {5, 8} and set keys {5, 9} give just
        /// the entry for 5, and 8 is dropped. If the chosen set is null, or neither type applies,
        /// the result is empty.
        /// </summary>
        private IEnumerable<Product> IdentifyItems(IEnumerable<BusinessProduct> items)
        {
            _products = new List<Product>();

            var itemsIds = new HashSet<int>(items.Select(x => x.ProductInternalId));

            if (CompensationProductType == CompensationDraftProductType.Compensated && _editableCompensationDraft.AvailableCompensatedProducts != null)
            {
                // The matches are snapshotted with ToList, so the loop walks a fixed copy while
                // AddProduct runs.
                foreach (var orderProduct in _editableCompensationDraft.AvailableCompensatedProducts.CompensatedProducts.Where(x => itemsIds.Contains(x.Key)).ToList())
                {
                    if (_editableCompensationDraft.AvailableCompensatedProducts.CompensatedProducts[orderProduct.Key] == null)
                    {
                        var product = items.First(x => x.ProductInternalId == orderProduct.Key);
                        _editableCompensationDraft.AvailableCompensatedProducts.AddProduct(product);
                    }
                }

                _products.AddRange(_editableCompensationDraft.AvailableCompensatedProducts.CompensatedProducts.Where(x => itemsIds.Contains(x.Key))
                    .Select(x => x.Value).ToList());

                FilterByDefaultBarcodeIfNecessary();
            }
            else if (CompensationProductType == CompensationDraftProductType.Compensation && _editableCompensationDraft.AvailableCompensationProducts != null)
            {
                foreach (var orderProduct in _editableCompensationDraft.AvailableCompensationProducts.CompensationProducts.Where(x => itemsIds.Contains(x.Key)).ToList())
                {

                    if (_editableCompensationDraft.AvailableCompensationProducts.CompensationProducts[orderProduct.Key] == null)
                    {
                        var product = items.First(x => x.ProductInternalId == orderProduct.Key);
                        _editableCompensationDraft.AvailableCompensationProducts.AddProduct(product);
                    }

                }
                _products.AddRange(_editableCompensationDraft.AvailableCompensationProducts.CompensationProducts.Where(x => itemsIds.Contains(x.Key))
                    .Select(x => x.Value).ToList());

                FilterByDefaultBarcodeIfNecessary();
            }

            return _products;
        }

        /// <summary>
        /// Applies only when the draft allows automatic default-barcode selection. If no product is
        /// flagged IsDefaultBarcodeProduct, the list stays as it is. For example, three matches
        /// with one flagged leave just that one.
        /// </summary>
        private void FilterByDefaultBarcodeIfNecessary()
        {
            if (_editableCompensationDraft.IsAutomaticallyBarcodeDefaultSelectionAllowed && _products != null)
            {
                var products = _products.Where(x => x.BlProduct.IsDefaultBarcodeProduct).ToList();
                if (products.Count > 0)
                {
                    _products = products;
                }
            }
        }

        /// <summary>
        /// Loads the presenter's items if they are not loaded yet and settles on a reason. It then
        /// takes the first item line whose reason id matches, or creates one for that reason, and
        /// adds one unit below the cap.
        /// </summary>
        private async Task UpdateCompensatedItemQuantityAsync(EditableCompensatedItemListPresenter editableCompensatedItemListPresenter)
        {
            IEnumerable<EditableCompensatedItem> editableCompensatedItems = editableCompensatedItemListPresenter.EditableCompensatedItems;
            var compensatedReason = CompensatedReason;
            EditableCompensatedItem editableCompensatedItem = null;

            // Held across loading, matching and creation, so two quick scans cannot both create a
            // line for the same reason.
            await _semaphore.WaitAsync();

            try
            {
                if (editableCompensatedItems == null)
                {
                    editableCompensatedItems = await editableCompensatedItemListPresenter.GetEditableCompensatedItemsAsync();
                }

                if (compensatedReason == null)
                {
                    var availableReasons = await editableCompensatedItemListPresenter.GetAvailableReasonsAsync();
                    compensatedReason = availableReasons.FirstOrDefault();
                }

                foreach (var itemInCollection in editableCompensatedItems)
                {
                    var itemReason = await itemInCollection.GetReasonAsync();

                    if (itemReason.CodelistItemInternalId == compensatedReason.CodelistItemInternalId)
                    {
                        editableCompensatedItem = itemInCollection;
                        break;
                    }
                }

                if (editableCompensatedItem == null)
                {
                    editableCompensatedItem = await editableCompensatedItemListPresenter.CreateNewEditableCompensatedItemAsync(compensatedReason);
                }

                // The cap is read by reflection on each call, and the increment happens only while
                // the quantity is strictly below it. For example, with a cap of 999 a quantity of
                // 999 stays 999.
                if (editableCompensatedItem.Quantity < typeof(EditableCompensatedItem).GetRuntimeProperty("Quantity")
                    .GetCustomAttribute<MaxAllowedPropertyValueAttribute>(false).MaxAllowedValue.Value)
                {
                    await editableCompensatedItem.SetQuantityAsync(editableCompensatedItem.Quantity + decimal.One);
                }
            }
            finally
            {
                _semaphore.Release();
            }

            // Raised after the lock is released, and even when the cap blocked the increment.
            editableCompensatedItem.OnBarcodeScannerQuantityChanged();
        }

        /// <summary>
        /// Same flow as the compensated path, except that a missing reason is allowed and matched
        /// as described in the loop.
        /// </summary>
        private async Task UpdateCompensationItemQuantityAsync(EditableCompensationItemListPresenter editableCompensationItemListPresenter)
        {
            IEnumerable<EditableCompensationItem> editableCompensationItems = editableCompensationItemListPresenter.EditableCompensationItems;
            var compensationReason = CompensationReason;
            EditableCompensationItem editableCompensationItem = null;

            await _semaphore.WaitAsync();

            try
            {
                if (editableCompensationItems == null)
                {
                    editableCompensationItems = await editableCompensationItemListPresenter.GetEditableCompensationItemsAsync();
                }

                if (compensationReason == null)
                {
                    var availableReasons = await editableCompensationItemListPresenter.GetAvailableReasonsAsync();
                    compensationReason = availableReasons.FirstOrDefault();
                }

                foreach (var itemInCollection in editableCompensationItems)
                {
                    var itemReason = await itemInCollection.GetReasonAsync();

                    // Both reasons present means their ids are compared; both absent counts as a
                    // match; one present and one absent skips the line. For example, with no
                    // reason chosen, an existing line that has no reason is reused.
                    if (itemReason != null && compensationReason != null)
                    {
                        if (itemReason.CodelistItemInternalId != compensationReason.CodelistItemInternalId)
                            continue;

                        editableCompensationItem = itemInCollection;
                        break;
                    }

                    if (itemReason == null && compensationReason == null)
                    {
                        editableCompensationItem = itemInCollection;
                        break;
                    }
                }

                if (editableCompensationItem == null)
                {
                    editableCompensationItem = await editableCompensationItemListPresenter.CreateNewEditableCompensationItemAsync(compensationReason);
                }

                if (editableCompensationItem.Quantity < typeof(EditableCompensationItem).GetRuntimeProperty("Quantity")
                    .GetCustomAttribute<MaxAllowedPropertyValueAttribute>(false).MaxAllowedValue.Value)
                {
                    await editableCompensationItem.SetQuantityAsync(editableCompensationItem.Quantity + decimal.One);
                }
            }
            finally
            {
                _semaphore.Release();
            }

            editableCompensationItem.OnBarcodeScannerQuantityChanged();
        }
    }
}
