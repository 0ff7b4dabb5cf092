/*
 * Turns a scanned barcode into application-layer order products for an editable order draft and,
 * in one scanner mode, raises the ordered quantity. GetBarcodeScanResult first looks up
 * business-layer products by customer product code when that is allowed, and falls back to a
 * barcode lookup. IdentifyItemsAsync then maps the found product ids onto the keys of the chosen
 * product list, adding missing entries while holding that list's lock. In quick order mode a key
 * matches by starting with the product id; otherwise the key is the id itself. ProcessItemAsync
 * then adds one to the first available item type under its own semaphore.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Barcodes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderBarcodeProcessor : DocumentBarcodeProcessor<OrderProduct>
    {
        private readonly EditableOrderDraft _order;
        private readonly BarcodeScannerMode _barcodeScannerMode;
        private readonly bool _allowScaCusProdCodes;
        /// <summary>
        /// Lets only one UpdateQuantityAsync run at a time, so two quick scans of the same product
        /// cannot both read the same quantity and both write that quantity plus one.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        internal OrderBarcodeProcessor(EditableOrderDraft order, IBarcodeScanner barcodeScanner, IAudioPlayer audioPlayer,
            BarcodeScannerMode barcodeScannerMode, bool useOnlyHwKeyboard, bool allowScaCusProdCodes)
            : base(barcodeScanner, audioPlayer, useOnlyHwKeyboard)
        {
            _order = order;
            _barcodeScannerMode = barcodeScannerMode;
            _allowScaCusProdCodes = allowScaCusProdCodes;
            _semaphore = new SemaphoreSlim(1);
            _semaphoreProducts = new SemaphoreSlim(1);
        }

        #region Properties

        internal BarcodeScannerMode BarcodeScannerMode { get; set; }
        public OrderDraftProductSet OrderDraftProductSet { get; set; }
        /// <summary>
        /// Result of the latest identification. IdentifyItemsAsync rebuilds it on each call and
        /// FilterByDefaultBarcodeIfNecessary may narrow it.
        /// </summary>
        private List<OrderProduct> _orderProducts;
        private readonly SemaphoreSlim _semaphoreProducts;
        #endregion

        protected override async System.Threading.Tasks.Task ProcessItemAsync(OrderProduct product)
        {
            // The quantity is raised only in the focus-plus-increment mode given at construction,
            // and only when the order is not in quick order mode. The product is cast to
            // OrderProductAggregated, so in this mode the identified items must be of that type.
            if (_barcodeScannerMode == BarcodeScannerMode.FocusOnProductPlusIncrementQty && !_order.OrderMode.IsQuickOrderModeEnabled)
            {
                var aggregatedProductToOrder = (OrderProductAggregated)product;
                var editableOrderItemListPresenter = aggregatedProductToOrder.EditableOrderItems ??
                                               aggregatedProductToOrder.GetEditableOrderItemListPresenter();
                // Types with a sequence number come first, smallest first, then ties are broken by
                // value; types without a sequence number come last because false sorts before
                // true. Example: sequence numbers null, 2 and 1 select the type with 1. First
                // throws when no types are available.
                var firstType = (await editableOrderItemListPresenter.GetAvailableTypesAsync())
                                .OrderBy(x => x.SequenceNumber == null)
                                .ThenBy(x => x.SequenceNumber)
                                .ThenBy(x => x.Value)
                                .First();
                await UpdateQuantityAsync(editableOrderItemListPresenter, firstType);
            }
        }

        protected override async Task<BarcodeScanResult<OrderProduct>> GetBarcodeScanResult(string barcode)
        {
            // A null lookup result is treated as an empty array, so BarcodeFound is false and
            // IdentifiedItems is never set.
            var resultingItemsArray =
                (await FindItemByBarcodeAsync(barcode))?.ToArray() ??
                new BusinessLayer.Documents.Orders.OrderProduct[0];
            var barcodeFound = resultingItemsArray.Any();
            var barcodeScanResult = new BarcodeScanResult<OrderProduct>
            {
                BarcodeFound = barcodeFound
            };

            if (barcodeFound)
            {
                barcodeScanResult.IdentifiedItems = await IdentifyItemsAsync(resultingItemsArray);
            }
            return barcodeScanResult;
        }

        private async Task<IEnumerable<BusinessLayer.Documents.Orders.OrderProduct>> FindItemByBarcodeAsync(string barcode)
        {
            List<BusinessLayer.Documents.Orders.OrderProduct> resultingItems = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // CAS 19792 Order - Order Edition
                // Import product by product code
                if (_allowScaCusProdCodes)
                {
                    // Customer product codes for this customer and sales team are tried first. An
                    // empty match is turned into null so that the barcode lookup below runs as the
                    // fallback.
                    var itemsWithCusCodeFound = _order.BlOrderDraft.AvailableProducts.GetProductsWithCustomerCode(
                        barcode, _order.Customer, _order.SalesTeam).ToList();
                    resultingItems = itemsWithCusCodeFound.Any() ? itemsWithCusCodeFound : null;
                }

                if (resultingItems == null)
                {
                    var selectedOrderProductCollection = _order.BlOrderDraft.AvailableProducts;
                    resultingItems = selectedOrderProductCollection.GetProductsWithBarcode(barcode).ToList();
                }
            });
            return resultingItems;
        }

        private async Task<IEnumerable<OrderProduct>> IdentifyItemsAsync(IEnumerable<BusinessLayer.Documents.Orders.OrderProduct> items)
        {
            _orderProducts = new List<OrderProduct>();
            // Found products that share an id collapse into one entry.
            var itemsIds = new HashSet<int>(items.Select(x => x.ProductInternalId));
            OrderProductListPresenter orderProducts = null;
            // OrderDraftProductSet decides which product list is searched. Any other value leaves
            // orderProducts null, so the result is empty.
            if (OrderDraftProductSet == OrderDraftProductSet.All)
            {
                orderProducts = _order.AvailableProducts;
            }
            else if (OrderDraftProductSet == OrderDraftProductSet.Ordered)
            {
                orderProducts = _order.OrderedProducts;
            }
            else if (OrderDraftProductSet == OrderDraftProductSet.TemplateOrDraft)
            {
                orderProducts = _order.SourceProducts;
            }

            if (orderProducts != null)
            {
                var products = orderProducts.OrderProducts;
                // Holds the list's update lock while matching and adding, so other updates of the
                // same list cannot change its keys in between. The finally block releases the lock
                // even if adding fails.
                await orderProducts.LockUpdateOrderProducts.WaitAsync();
                try
                {
                    var matchedProducts = GetMatchedProducts(products, itemsIds);

                    foreach (var orderProduct in matchedProducts)
                    {
                        // A key can exist before its product does; in that case the business-layer
                        // product is added to the list first and then read back.
                        if (products[orderProduct.Key] == null)
                        {
                            var blOrderProduct = GetProductById(items, orderProduct.Key);

                            await orderProducts.AddOrderProductAsync(blOrderProduct);
                        }
                        _orderProducts.Add(products[orderProduct.Key]);
                    }
                }
                finally
                {
                    orderProducts.LockUpdateOrderProducts.Release();
                }
            }

            FilterByDefaultBarcodeIfNecessary();
            return _orderProducts;
        }

        private BusinessLayer.Documents.Orders.OrderProduct GetProductById(IEnumerable<BusinessLayer.Documents.Orders.OrderProduct> products, string key)
        {
            BusinessLayer.Documents.Orders.OrderProduct blOrderProduct;
            // First throws if no product matches the key; the keys come from GetMatchedProducts,
            // which derives them from these same ids.
            if (_order.OrderMode.IsQuickOrderModeEnabled)
            {
                // The id must be followed by a non-digit, so id 12 does not match key "123".
                blOrderProduct = products.First(x => KeyStartsWithId(key, x.ProductInternalId.ToString()));
            }
            else
            {
                blOrderProduct = products.First(x => key.Equals(x.ProductInternalId.ToString()));
            }
            return blOrderProduct;
        }

        private List<KeyValuePair<string, OrderProduct>> GetMatchedProducts(CustomOrderedDictionary<string, OrderProduct> products, HashSet<int> foundItems)
        {
            var matchedProducts = new List<KeyValuePair<string, OrderProduct>>();
            if (_order.OrderMode.IsQuickOrderModeEnabled)
            {
                foreach (var foundItem in foundItems)
                {
                    // Only the first key that starts with the id is used, so a product with
                    // several quick-order keys yields a single match.
                    var key = products.Keys.Where(x => KeyStartsWithId(x, foundItem.ToString())).ToList();
                    if (key.Any())
                    {
                        var keyString = key.First();
                        matchedProducts.Add(new KeyValuePair<string, OrderProduct>(keyString, products[keyString]));
                    }
                }
            }
            else
            {
                // In this mode every key in the list is parsed as an integer, so the list's keys
                // must all be numeric or int.Parse throws.
                var items = products.Keys.Where(x => foundItems.Contains(int.Parse(x)));
                matchedProducts.AddRange(items.Select(x => new KeyValuePair<string, OrderProduct>(x, products[x])));
            }
            return matchedProducts;
        }

        private static bool KeyStartsWithId(string key, string id)
        {
            // Example with id "12": key "12" matches because the lengths are equal, key "12-3"
            // matches because '-' is not a digit, and key "120" does not match.
            return key.StartsWith(id) && (key.Length == id.Length || !char.IsDigit(key[id.Length]));
        }

        private void FilterByDefaultBarcodeIfNecessary()
        {
            // When automatic default-barcode selection is allowed, products marked as default
            // barcode products take priority; if none is marked, all matches are kept. Example:
            // three matches with one default product leave just that one.
            if (_order.IsAutomaticallyBarcodeDefaultSelectionAllowed && _orderProducts != null)
            {
                var currentFoundOrderProducts = _orderProducts.Where(x => x.BlProduct.IsDefaultBarcodeProduct).ToList();
                if (currentFoundOrderProducts.Count > 0)
                {
                    _orderProducts = currentFoundOrderProducts;
                }
            }
        }

        private async Task UpdateQuantityAsync(EditableOrderItemListPresenter editableOrderItemListPresenter, CodelistItem type)
        {
            await _semaphore.WaitAsync();
            EditableStandardOrderItem editableOrderItem;
            try
            {
                //Update the stardard order item
                var initOrderItems = editableOrderItemListPresenter.EditableOrderItems ??
                                    await editableOrderItemListPresenter.GetEditableOrderItemsAsync();

                // Finds the standard item whose type has the same codelist id as the chosen type.
                // The cast inside the predicate only runs for standard items because &&
                // short-circuits.
                editableOrderItem = initOrderItems.FirstOrDefault(x =>
                    x.ItemType.Type.Equals(OrderItemType.Standard) &&
                    ((EditableStandardOrderItem)x).Type.CodelistItemInternalId ==
                    type.CodelistItemInternalId) as EditableStandardOrderItem;
                if (editableOrderItem != null)
                {
                    // Reads the upper bound through reflection from the attribute on
                    // EditableOrderItem.Quantity. When the quantity has already reached that
                    // bound, the scan leaves it unchanged.
                    var maxQuantity = (MaxAllowedPropertyValueAttribute)typeof(EditableOrderItem)
                        .GetRuntimeProperty("Quantity")
                        .GetCustomAttribute(typeof(MaxAllowedPropertyValueAttribute), false);
                    if (editableOrderItem.Quantity < maxQuantity.MaxAllowedValue.Value)
                    {
                        await editableOrderItem.SetQuantityAsync(editableOrderItem.Quantity + 1);
                    }
                }
                else
                {
                    // There is no matching item yet, so a new one is created with quantity 1.
                    editableOrderItem = await editableOrderItemListPresenter.CreateNewEditableOrderItemAsync(type, 1, null);
                }
            }
            finally
            {
                _semaphore.Release();
            }
            // Runs after the semaphore has been released, on whichever item was found or created.
            editableOrderItem.UpdateQuantity();
        }

        private async Task UpdateOrderItemQuantityAsync(OrderProductItem orderProductItem)
        {
        }
    }
}
