/*
 * Wraps a business-layer order product group for the UI, exposing its confirmed quantity, rebate
 * and value and a list of product wrappers. Create runs on the scheduler, marks the group virtual
 * when it has exactly one booking sheet product, and sets the first confirmed quantity from
 * throwaway product wrappers. GetProductsAsync builds the kept list and hooks each product's
 * quantity and unit events, which recompute the group quantity and post ConfirmedQtyChanged to the
 * UI context. Rebate events from the business group are passed on: a group rebate change is posted
 * to the UI, and a product rebate change raises RefreshValidationNeeded directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class OfficialBookingSheetOrderProductGroup : BookingSheetProductGroup
    {
        /// <summary>
        /// Business group whose rebate events are subscribed in the constructor and removed only by
        /// UnHookEvents.
        /// </summary>
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup _officialBookingSheetOrderDraftProductGroup;
        private readonly BookingSheetDefinition _bookingSheetDefinition;
        /// <summary>
        /// Passed to LoadItems both in Create and in GetProductsAsync, so the quantity and the
        /// listed products use the same filter.
        /// </summary>
        private readonly bool _filledProductsOnly;
        /// <summary>
        /// Sum of the product quantities converted to the group unit; set first by
        /// RecalculateQuantities and then by UpdatedConfirmedQty.
        /// </summary>
        private decimal _confirmedQuantity;
        /// <summary>
        /// Null until GetProductsAsync runs and replaced on each call; IsEmpty and
        /// UpdatedConfirmedQty read it.
        /// </summary>
        private List<OfficialBookingSheetOrderProduct> _products;

        private OfficialBookingSheetOrderProductGroup(Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup officialBookingSheetOrderDraftProductGroup, BookingSheetDefinition bookingSheetDefinition, string commonGroupIdentificator, bool filledProductsOnly, bool isVirtual)
            : base(officialBookingSheetOrderDraftProductGroup, commonGroupIdentificator, isVirtual)
        {
            _officialBookingSheetOrderDraftProductGroup = officialBookingSheetOrderDraftProductGroup;
            _bookingSheetDefinition = bookingSheetDefinition;
            _filledProductsOnly = filledProductsOnly;

            // These subscriptions keep this wrapper reachable from the business group until
            // UnHookEvents removes them.
            _officialBookingSheetOrderDraftProductGroup.ConfirmedRebateChanged += HandleConfirmedRebateChanged;
            _officialBookingSheetOrderDraftProductGroup.ConfirmedRebateOfProductChanged += HandleOnConfirmedRebateOfProductChanged;
        }

        public event EventHandler ConfirmedQtyChanged;
        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Raised synchronously on the thread of the business event, unlike the two public events,
        /// which are posted to the UI context.
        /// </summary>
        internal event EventHandler RefreshValidationNeeded;

        [MaxCountOfDigits(10), MaxCountOfDecimalPlaces(3)]
        public decimal ConfirmedQty => _confirmedQuantity;


        [MaxCountOfDigits(14), MaxCountOfDecimalPlaces(4)]
        public decimal ConfirmedRebate => _officialBookingSheetOrderDraftProductGroup.ConfirmedRebate ?? 0m;

        public decimal? ConfirmedValue => _officialBookingSheetOrderDraftProductGroup.ConfirmedValue;

        /// <summary>
        /// Copied onto each product only in HookEvents, so a value set later reaches the products
        /// only after the next GetProductsAsync.
        /// </summary>
        internal Func<Task> RefreshValidationResultTask { get; set; }

        public async Task<CollectionPresenter<OfficialBookingSheetOrderProduct>> GetProductsAsync()
        {
            // The old wrappers are unhooked before the list is replaced, so they can no longer
            // change this group's quantity.
            UnhookEventsOnItems();

            _products = new List<OfficialBookingSheetOrderProduct>();

            await CustomTaskScheduler.Schedule(() =>
                {
                    var loadedCollection = LoadItems(_officialBookingSheetOrderDraftProductGroup.OfficialBookingSheetOrderProducts, _filledProductsOnly);

                    foreach (var draftBookingSheetOrderProductGroup in loadedCollection
                        .Select(x => OfficialBookingSheetOrderProduct.Create(x, this, _bookingSheetDefinition)))
                    {
                        HookEvents(draftBookingSheetOrderProductGroup);
                        _products.Add(draftBookingSheetOrderProductGroup);
                    }
                });

            // The presenter wraps the same list that the event handlers and IsEmpty read.
            return new CollectionPresenter<OfficialBookingSheetOrderProduct>(_products);
        }

        public async Task SaveRebatesAsync()
        {
            // The setting is checked before anything is scheduled, so a refusal throws
            // InvalidOperationException and saves nothing.
            var canAdjustRebates = await GetCanAdjustRebatesAsync();

            if (!canAdjustRebates)
                throw new InvalidOperationException("Rebates cannot be modified due to AdjustBookingSheetRebates setting");

            await CustomTaskScheduler.Schedule(() => _officialBookingSheetOrderDraftProductGroup.SaveRebates());
        }

        public async Task RevertRebatesAsync()
        {
            // Same check as SaveRebatesAsync, so a refusal reverts nothing.
            var canAdjustRebates = await GetCanAdjustRebatesAsync();

            if (!canAdjustRebates)
                throw new InvalidOperationException("Rebates cannot be modified due to AdjustBookingSheetRebates setting");

            await CustomTaskScheduler.Schedule(() => _officialBookingSheetOrderDraftProductGroup.RevertRebates());
        }

        internal override bool IsEmpty()
        {
            // All is true for an empty list, so a group with no loaded products also counts as
            // empty.
            return _products.All(product => product.ConfirmedQty == 0);
        }

        internal void UnHookEvents()
        {
            if (_officialBookingSheetOrderDraftProductGroup != null)
            {
                _officialBookingSheetOrderDraftProductGroup.ConfirmedRebateChanged -= HandleConfirmedRebateChanged;
                _officialBookingSheetOrderDraftProductGroup.ConfirmedRebateOfProductChanged -= HandleOnConfirmedRebateOfProductChanged;
            }

            // Product wrappers are released as well, not just the group's own subscriptions.
            UnhookEventsOnItems();
        }

        internal async Task RefreshValidationResultAsync(IList<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            if (_products != null)
            {
                // The rebate-relevant failures are worked out once and then given to every
                // product, together with whether the group rebate is nonzero.
                var failedValidationWithNotZeroRebate = await GetFailedValidationWithNotZeroRebate(failedValidations);

                foreach (var product in _products)
                    await product.RefreshValidationResultAsync(ConfirmedRebate != 0, failedValidationWithNotZeroRebate);
            }
        }

        [SchedulerInvocationRequired]
        internal static OfficialBookingSheetOrderProductGroup Create(Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup officialBookingSheetOrderDraftProductGroup, BookingSheetDefinition bookingSheetDefinition, string commonGroupIdentificator, bool filledProductsOnly)
        {
            // The products must be loaded before Count; a group with exactly one booking sheet
            // product is virtual, while two or more are not.
            officialBookingSheetOrderDraftProductGroup.OfficialBookingSheetProducts.LoadItems();
            var isVirtual = officialBookingSheetOrderDraftProductGroup.OfficialBookingSheetProducts.Count() == 1;

            var result = new OfficialBookingSheetOrderProductGroup(officialBookingSheetOrderDraftProductGroup, bookingSheetDefinition, commonGroupIdentificator, filledProductsOnly, isVirtual);

            // The quantity comes from the order products (filtered as the instance will be), not
            // from the booking sheet products counted above.
            RecalculateQuantities(LoadItems(officialBookingSheetOrderDraftProductGroup.OfficialBookingSheetOrderProducts, filledProductsOnly), result, bookingSheetDefinition);
            return result;
        }

        protected virtual void OnRefreshValidationNeeded()
        {
            RefreshValidationNeeded?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnConfirmedRebateChanged()
        {
            ConfirmedRebateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnConfirmedQtyChanged()
        {
            ConfirmedQtyChanged?.Invoke(this, EventArgs.Empty);
        }

        private async Task<List<BookingSheetOrderValidationBudgetResult>> GetFailedValidationWithNotZeroRebate(IList<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            var failedValidationsWithRebate = new List<BookingSheetOrderValidationBudgetResult>();

            foreach (var product in _products)
            {
                foreach (var failedValidation in failedValidations)
                {
                    // Both budgets are awaited for every pairing, so 3 products and 2 failures
                    // give 6 product budget lookups.
                    var failedValidationBudget = await failedValidation.GetBudgetAsync();
                    var productBudget = await product.GetBudgetAsync();

                    // A failure is kept only if a product with the same budget has a rebate above
                    // zero; Contains stops one failure shared by several products being added
                    // twice.
                    if (failedValidationBudget.Equals(productBudget) && product.ConfirmedRebate > 0 && !failedValidationsWithRebate.Contains(failedValidation))
                    {
                        failedValidationsWithRebate.Add(failedValidation);
                    }
                }
            }


            return failedValidationsWithRebate;
        }

        private void HandleConfirmedRebateChanged(object sender, EventArgs eventArgs)
        {
            // Posted to the UI context rather than raised on the thread of the business event.
            ApplicationSessionContext.Instance.PostInUiContext(OnConfirmedRebateChanged);
        }

        private void HookEvents(OfficialBookingSheetOrderProduct officialBookingSheetOrderProduct)
        {
            officialBookingSheetOrderProduct.ConfirmedQtyChanged += HandleProductConfirmedQtyChanged;
            officialBookingSheetOrderProduct.UnitChanged += HandleProductUnitChanged;
            // Copies the current delegate; UnhookEventsOnItems clears it again.
            officialBookingSheetOrderProduct.RefreshValidationResultTask = RefreshValidationResultTask;
        }

        private static void RecalculateQuantities(IEnumerable<Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct> loadedCollection, OfficialBookingSheetOrderProductGroup result, BookingSheetDefinition bookingSheetDefinition)
        {
            // These wrappers exist only to compute the sum and are not stored in _products.
            var products = loadedCollection
                .Select(x => OfficialBookingSheetOrderProduct.Create(x, result, bookingSheetDefinition))
                .ToList();

            // For example, products worth 2 and 3 in the group unit give a confirmed quantity of
            // 5.
            result._confirmedQuantity = products.Sum(x => x.RecalculateConfirmedQuantyToGroupUnit());

            // Each temporary wrapper is unhooked because none of them is kept.
            foreach (var product in products)
                product.UnhookEvents();
        }

        private static IEnumerable<Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct> LoadItems(OfficialBookingSheetOrderProductCollection collection, bool filledProductsOnly)
        {
            if (filledProductsOnly)
            {
                var bookingSheetOrderProductCollectionFilterModifiers = new BookingSheetOrderProductCollectionFilterBuilder();
                bookingSheetOrderProductCollectionFilterModifiers.FilterFilledBookingSheetOrderProductsOnly(null);

                collection.LoadItems(bookingSheetOrderProductCollectionFilterModifiers);
            }
            else
            {
                collection.LoadItems();
            }

            // Returns the collection itself once it is loaded, so callers enumerate the items just
            // loaded.
            return collection;
        }

        private void UnhookEventsOnItems()
        {
            if (_products != null)
            {
                foreach (var draftBookingSheetOrderProductGroup in _products)
                {
                    draftBookingSheetOrderProductGroup.ConfirmedQtyChanged -= HandleProductConfirmedQtyChanged;
                    draftBookingSheetOrderProductGroup.UnitChanged -= HandleProductUnitChanged;
                    // Clearing the delegate stops a released product from starting validation
                    // refreshes.
                    draftBookingSheetOrderProductGroup.RefreshValidationResultTask = null;
                    draftBookingSheetOrderProductGroup.UnhookEvents();
                }
            }
        }

        private void HandleProductConfirmedQtyChanged(object sender, EventArgs eventArgs)
        {
            // The quantity is recomputed before the notification is posted, so handlers read the
            // new ConfirmedQty.
            UpdatedConfirmedQty();

            ApplicationSessionContext.Instance.PostInUiContext(OnConfirmedQtyChanged);
        }

        private void UpdatedConfirmedQty()
        {
            // Before GetProductsAsync has run, this keeps the value set by Create.
            if (_products != null)
                _confirmedQuantity = _products.Sum(x => x.RecalculateConfirmedQuantyToGroupUnit());
        }

        private void HandleProductUnitChanged(object sender, EventArgs e)
        {
            UpdatedConfirmedQty();

            ApplicationSessionContext.Instance.PostInUiContext(OnConfirmedQtyChanged);
        }

        private void HandleOnConfirmedRebateOfProductChanged(object sender, EventArgs e)
        {
            // Raised directly without posting, so the listener runs on the thread of the business
            // event.
            OnRefreshValidationNeeded();
        }
    }
}
