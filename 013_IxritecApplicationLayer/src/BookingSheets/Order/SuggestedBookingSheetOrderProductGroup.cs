/*
 * Application-layer view of a business-layer suggested order product group. It holds summed
 * suggested and confirmed quantities and exposes rebates and values from the wrapped group. Create
 * loads the products, marks the group virtual when exactly one product exists, and computes the
 * first totals from temporary product wrappers. GetProductsAsync builds the live product list on
 * the custom scheduler and subscribes to each product's quantity and unit events; these recompute
 * the totals from that list and raise the group's own events. UnHookEvents detaches the group from
 * both the wrapped group and its products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class SuggestedBookingSheetOrderProductGroup : BookingSheetProductGroup
    {
        /// <summary>
        /// The wrapped business object. Its rebate events are subscribed in the constructor and
        /// removed in UnHookEvents.
        /// </summary>
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrderProductGroup _bookingSheetProductGroup;
        private readonly BookingSheetDefinition _bookingSheetDefinition;
        private readonly SuggestedBookingSheetOrderProductGroupFilterType _suggestedBookingSheetOrderProductGroupFilterType;
        private readonly Func<bool> _canAddToBasket;
        /// <summary>
        /// The total is in the group's unit. RecalculateQuantities sets it at creation, and it is
        /// recomputed from _products whenever a product's quantity or unit changes.
        /// </summary>
        private decimal _suggestedQuantity;
        private decimal _confirmedQuantity;
        /// <summary>
        /// This stays null until GetProductsAsync runs. IsEmpty and
        /// GetFailedValidationWithNotZeroRebate read it without a null check, so they need that
        /// call first.
        /// </summary>
        private List<SuggestedBookingSheetOrderProduct> _products;

        private SuggestedBookingSheetOrderProductGroup(
            Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrderProductGroup bookingSheetProductGroup,
            BookingSheetDefinition bookingSheetDefinition,
            string commonGroupIdentificator,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType,
            bool isVirtual,
            Func<bool> canAddToBasket)
            : base(bookingSheetProductGroup, commonGroupIdentificator, isVirtual)
        {
            _bookingSheetProductGroup = bookingSheetProductGroup;
            _bookingSheetDefinition = bookingSheetDefinition;
            _suggestedBookingSheetOrderProductGroupFilterType = suggestedBookingSheetOrderProductGroupFilterType;
            _canAddToBasket = canAddToBasket;
            // Once subscribed, the wrapped group holds a reference to this object until
            // UnHookEvents removes both handlers.
            _bookingSheetProductGroup.ConfirmedRebateChanged += HandleConfirmedRebateChanged;
            _bookingSheetProductGroup.SuggestedRebateChanged += HandleSuggestedRebateChanged;
        }

        public event EventHandler SuggestedQtyChanged;
        public event EventHandler SuggestedRebateChanged;
        public event EventHandler ConfirmedRebateChanged;
        public event EventHandler ConfirmedQtyChanged;
        internal event EventHandler RefreshValidationNeeded;

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal SuggestedQty => _suggestedQuantity;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SuggestedRebate => _bookingSheetProductGroup.SuggestedRebate.GetValueOrDefault();

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal ConfirmedQty => _confirmedQuantity;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ConfirmedRebate => _bookingSheetProductGroup.ConfirmedRebate.GetValueOrDefault();

        public decimal? SuggestedValue => _bookingSheetProductGroup.SuggestedValue;
        public decimal? ConfirmedValue => _bookingSheetProductGroup.ConfirmedValue;

        /// <summary>
        /// Copied onto each product at the moment it is hooked in GetProductsAsync. It must
        /// therefore be set before that call, and a later change does not reach products that are
        /// already loaded.
        /// </summary>
        internal Func<Task> RefreshValidationResultTask { get; set; }

        /// <summary>
        /// Each call first detaches from the previous product list, then replaces it with a new
        /// list built on CustomTaskScheduler from items loaded under the group's filter type. From
        /// then on, quantity and unit changes on these products update the group totals.
        /// </summary>
        public async Task<CollectionPresenter<SuggestedBookingSheetOrderProduct>> GetProductsAsync()
        {
            UnHookEventsOnItems();
            _products = new List<SuggestedBookingSheetOrderProduct>();
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var product in LoadItems(
                    _bookingSheetProductGroup.SuggestedBookingSheetOrderProducts,
                    _suggestedBookingSheetOrderProductGroupFilterType)
                    .Select(product => SuggestedBookingSheetOrderProduct.Create(
                        product, this, _bookingSheetDefinition, _canAddToBasket)))
                {
                    HookEvents(product);
                    _products.Add(product);
                }
            });
            return new CollectionPresenter<SuggestedBookingSheetOrderProduct>(_products);
        }

        /// <summary>
        /// Saving runs on the scheduler only when GetCanAdjustRebatesAsync allows it. Otherwise the
        /// method throws InvalidOperationException instead of doing nothing.
        /// </summary>
        public async Task SaveRebatesAsync()
        {
            if (await GetCanAdjustRebatesAsync())
            {
                await CustomTaskScheduler.Schedule(() => _bookingSheetProductGroup.SaveRebates());
            }
            else
            {
                throw new InvalidOperationException("Rebates cannot be modified due to AdjustBookingSheetRebates setting");
            }
        }

        /// <summary>
        /// Follows the same permission rule as SaveRebatesAsync, but reverts the rebates instead of
        /// saving them.
        /// </summary>
        public async Task RevertRebatesAsync()
        {
            if (await GetCanAdjustRebatesAsync())
            {
                await CustomTaskScheduler.Schedule(() => _bookingSheetProductGroup.RevertRebates());
            }
            else
            {
                throw new InvalidOperationException("Rebates cannot be modified due to AdjustBookingSheetRebates setting");
            }
        }

        /// <summary>
        /// isVirtual is judged on the unfiltered count. For example, a group with one product is
        /// virtual even if the Confirmed filter later leaves no items. The collection is then
        /// reloaded under the filter type, and the totals are summed from that filtered set.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static SuggestedBookingSheetOrderProductGroup Create(
            Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrderProductGroup bookingSheetProductGroup,
            BookingSheetDefinition bookingSheetDefinition,
            string commonGroupIdentificator,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType,
            Func<bool> canAddToBasket)
        {
            var collection = bookingSheetProductGroup.SuggestedBookingSheetOrderProducts;
            collection.LoadItems();
            var isVirtual = collection.Count() == 1;

            var productGroup = new SuggestedBookingSheetOrderProductGroup(
                bookingSheetProductGroup, bookingSheetDefinition,
                commonGroupIdentificator, suggestedBookingSheetOrderProductGroupFilterType, isVirtual, canAddToBasket);

            var loadedCollection = LoadItems(collection, suggestedBookingSheetOrderProductGroupFilterType);

            productGroup.RecalculateQuantities(loadedCollection);

            return productGroup;
        }

        /// <summary>
        /// All returns true for an empty list, so a group whose filter loaded no products counts as
        /// empty. A product keeps the group non-empty if either of its quantities is non-zero.
        /// </summary>
        internal override bool IsEmpty()
        {
            return _products.All(product => product.ConfirmedQty == decimal.Zero && product.SuggestedQty == decimal.Zero);
        }

        /// <summary>
        /// The product handlers are detached as well. Call this before discarding the group so that
        /// the wrapped group stops referencing it.
        /// </summary>
        internal void UnHookEvents()
        {
            if (_bookingSheetProductGroup != null)
            {
                _bookingSheetProductGroup.ConfirmedRebateChanged -= HandleConfirmedRebateChanged;
                _bookingSheetProductGroup.SuggestedRebateChanged -= HandleSuggestedRebateChanged;
            }
            UnHookEventsOnItems();
        }

        /// <summary>
        /// Does nothing before GetProductsAsync. Each product receives two things: whether the
        /// group's confirmed rebate is non-zero, and the failed validations tied to a product with
        /// a positive confirmed rebate.
        /// </summary>
        internal async Task RefreshValidationResultAsync(IList<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            if (_products != null)
            {
                var failedValidationWithNotZeroRebate = await GetFailedValidationWithNotZeroRebate(failedValidations);
                foreach (var product in _products)
                {
                    await product.RefreshValidationResultAsync(ConfirmedRebate != decimal.Zero, failedValidationWithNotZeroRebate);
                }
            }
        }

        protected virtual void OnRefreshValidationNeeded()
        {
            var handler = RefreshValidationNeeded;
            handler?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSuggestedQtyChanged()
        {
            var handler = SuggestedQtyChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnConfirmedRebateChanged()
        {
            var handler = ConfirmedRebateChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A failed validation is kept when its budget equals the budget of some product with a
        /// positive confirmed rebate. The Contains check stops a validation shared by several
        /// products from being added twice. Both budgets are awaited for every pair, so 3 products
        /// and 4 failures give 12 pairs.
        /// </summary>
        private async Task<List<BookingSheetOrderValidationBudgetResult>> GetFailedValidationWithNotZeroRebate(IList<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            var failedValidationsWithRebate = new List<BookingSheetOrderValidationBudgetResult>();
            foreach (var product in _products)
            {
                foreach (var failedValidation in failedValidations)
                {
                    var productBudget = await failedValidation.GetBudgetAsync();
                    var budget = await product.GetBudgetAsync();
                    if (productBudget.Equals(budget) && product.ConfirmedRebate > 0 && !failedValidationsWithRebate.Contains(failedValidation))
                    {
                        failedValidationsWithRebate.Add(failedValidation);
                    }
                }
            }

            return failedValidationsWithRebate;
        }

        /// <summary>
        /// The three handlers keep the group totals in step with the product. The group's
        /// validation task is handed down to the product as it currently stands.
        /// </summary>
        private void HookEvents(SuggestedBookingSheetOrderProduct product)
        {
            product.SuggestedQtyChanged += HandleProductSuggestedQtyChanged;
            product.ConfirmedQtyChanged += HandleProductConfirmedQtyChanged;
            product.UnitChanged += HandleProductUnitChanged;
            product.RefreshValidationResultTask = RefreshValidationResultTask;
        }

        /// <summary>
        /// Builds temporary product wrappers only to sum their quantities converted to the group
        /// unit; for example, 2 and 3.5 give 5.5. Each wrapper then has UnHookEvents called, since
        /// none of them is kept.
        /// </summary>
        private void RecalculateQuantities(IEnumerable<Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrderProduct> loadedCollection)
        {
            var products = loadedCollection
                .Select(x => SuggestedBookingSheetOrderProduct.Create(x, this, _bookingSheetDefinition,  _canAddToBasket))
                .ToList();

            _suggestedQuantity = products.Sum(x => x.GetSuggestedQuantyToGroupUnit());
            _confirmedQuantity = products.Sum(x => x.GetConfirmedQuantyToGroupUnit());
            foreach (var product in products)
            {
                product.UnHookEvents();
            }
        }

        private void OnSuggestedRebateChanged()
        {
            var handler = SuggestedRebateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnConfirmedQtyChanged()
        {
            var handler = ConfirmedQtyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reloads the same collection in place, with a filter chosen by the type. Confirmed or
        /// Suggested limits the load to products filled in that column, and any other value loads
        /// all items. The collection itself is returned, so it reflects whatever was loaded last.
        /// </summary>
        private static IEnumerable<Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrderProduct> LoadItems(
            SuggestedBookingSheetOrderProductCollection collection,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType)
        {
            switch (suggestedBookingSheetOrderProductGroupFilterType)
            {
                case SuggestedBookingSheetOrderProductGroupFilterType.Confirmed:
                    var confrimedItemsFilter = new BookingSheetOrderProductCollectionFilterBuilder();
                    confrimedItemsFilter
                        .FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);
                    collection.LoadItems(confrimedItemsFilter);
                    break;
                case SuggestedBookingSheetOrderProductGroupFilterType.Suggested:
                    var suggestedItemsFilter = new BookingSheetOrderProductCollectionFilterBuilder();
                    suggestedItemsFilter
                        .FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Suggested);
                    collection.LoadItems(suggestedItemsFilter);
                    break;
                default:
                    collection.LoadItems();
                    break;
            }

            return collection;
        }

        /// <summary>
        /// The total is recomputed before the event is raised, so handlers reading ConfirmedQty see
        /// the new value. A validation refresh is then requested.
        /// </summary>
        private void HandleProductConfirmedQtyChanged(object sender, EventArgs eventArgs)
        {
            UpdatedConfirmedQty();
            OnConfirmedQtyChanged();
            OnRefreshValidationNeeded();
        }

        /// <summary>
        /// Mirrors the confirmed handler for the suggested total and its event.
        /// </summary>
        private void HandleProductSuggestedQtyChanged(object sender, EventArgs eventArgs)
        {
            UpdatedSuggestedQty();
            OnSuggestedQtyChanged();
            OnRefreshValidationNeeded();
        }

        private void UpdatedConfirmedQty()
        {
            if (_products != null)
            {
                _confirmedQuantity = _products.Sum(x => x.GetConfirmedQuantyToGroupUnit());
            }
        }

        private void UpdatedSuggestedQty()
        {
            if (_products != null)
            {
                _suggestedQuantity = _products.Sum(x => x.GetSuggestedQuantyToGroupUnit());
            }
        }

        private void UnHookEventsOnItems()
        {
            if (_products != null)
            {
                foreach (var target in _products)
                {
                    target.SuggestedQtyChanged -= HandleProductSuggestedQtyChanged;
                    target.ConfirmedQtyChanged -= HandleProductConfirmedQtyChanged;
                    target.UnitChanged -= HandleProductUnitChanged;
                    target.RefreshValidationResultTask = null;
                    target.UnHookEvents();
                }
            }
        }

        /// <summary>
        /// A unit change alters both converted totals, so both are recomputed and both events
        /// raised. Unlike the quantity handlers, this one requests no validation refresh.
        /// </summary>
        private void HandleProductUnitChanged(object sender, EventArgs eventArgs)
        {
            UpdatedConfirmedQty();
            UpdatedSuggestedQty();
            OnConfirmedQtyChanged();
            OnSuggestedQtyChanged();
        }

        /// <summary>
        /// Rebate events from the wrapped group are handed to PostInUiContext instead of being
        /// raised directly on the calling thread.
        /// </summary>
        private void HandleConfirmedRebateChanged(object sender, EventArgs eventArgs)
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnConfirmedRebateChanged);
        }

        private void HandleSuggestedRebateChanged(object sender, EventArgs eventArgs)
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnSuggestedRebateChanged);
        }
    }
}
