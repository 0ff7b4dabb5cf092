/*
 * Wraps a business-layer confirmed/suggested product group for the application layer, exposing its
 * suggested and confirmed quantities, rebates and values, and building per-product wrappers on
 * demand. Create must run on the custom scheduler: it loads the group's products, marks the group
 * virtual when it holds exactly one, and sums quantities in the group unit from throwaway product
 * wrappers. GetProductsAsync later builds the live wrapper list, hooks each product's quantity and
 * unit events, and keeps ConfirmedQty in step as they fire. Rebate changes in the business group
 * are re-raised on the UI context, and UnHookEvents detaches the subscriptions this instance
 * makes.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.BookingSheets.Definition;
    using Ixritec.ApplicationLayer.Budgets;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.Attributes;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.BusinessLayer.BookingSheets.Order;

    /// <summary>
    /// Shares its name with the business-layer type it wraps, so that type is always written fully
    /// qualified here.
    /// </summary>
    public class ConfirmedSuggestedBookingSheetOrderProductGroup :
        Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetProductGroup
    {
        /// <summary>
        /// The wrapped business group; rebates, values and the product collection are read from it
        /// on each access rather than copied.
        /// </summary>
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProductGroup
            _bookingSheetProductGroup;

        private readonly Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition
            _bookingSheetDefinition;

        /// <summary>
        /// Chooses which products LoadItems yields: confirmed-only, suggested-only, or all of them
        /// for any other value.
        /// </summary>
        private readonly SuggestedBookingSheetOrderProductGroupFilterType
            _suggestedBookingSheetOrderProductGroupFilterType;

        /// <summary>
        /// Passed unchanged to every product wrapper this group creates.
        /// </summary>
        private readonly Func<bool> _canAddToBasket;

        /// <summary>
        /// Null until GetProductsAsync first runs; UpdateConfirmedQty, RefreshValidationResultAsync
        /// and UnHookEventsOnItems skip their work while it is null.
        /// </summary>
        private List<
            Ixritec.ApplicationLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProduct> _products;

        private
            ConfirmedSuggestedBookingSheetOrderProductGroup(
            Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProductGroup
                bookingSheetProductGroup,
            Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition,
            string commonGroupIdentificator,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType,
            bool isVirtual, 
            Func<bool> canAddToBasket)
            : base(bookingSheetProductGroup, commonGroupIdentificator, isVirtual)
        {
            this._bookingSheetProductGroup = bookingSheetProductGroup;
            this._bookingSheetDefinition = bookingSheetDefinition;
            this._suggestedBookingSheetOrderProductGroupFilterType = suggestedBookingSheetOrderProductGroupFilterType;
            this._canAddToBasket = canAddToBasket;

            // UnHookEvents is the only place that removes this handler, so the business group
            // holds a reference to this wrapper until it is called.
            this._bookingSheetProductGroup.ConfirmedRebateChanged +=
                this.HandleConfirmedRebateChanged;
        }

        public event EventHandler ConfirmedQtyChanged;

        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Raised right after ConfirmedQtyChanged whenever a product's confirmed quantity or unit
        /// changes.
        /// </summary>
        internal event EventHandler RefreshValidationNeeded;

        /// <summary>
        /// Set only in RecalculateQuantities, from the sum of the filtered products' suggested
        /// quantities converted to the group unit.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal SuggestedQty { get; private set; }

        /// <summary>
        /// A null rebate in the business group reads as zero here, while SuggestedValue and
        /// ConfirmedValue stay nullable.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SuggestedRebate
        {
            get
            {
                return this._bookingSheetProductGroup.SuggestedRebate.GetValueOrDefault();
            }
        }

        /// <summary>
        /// First set by RecalculateQuantities; UpdateConfirmedQty recomputes it from the live
        /// product list after each product quantity or unit change.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal ConfirmedQty { get; private set; }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ConfirmedRebate
        {
            get
            {
                return this._bookingSheetProductGroup.ConfirmedRebate.GetValueOrDefault();
            }
        }

        public decimal? SuggestedValue
        {
            get
            {
                return this._bookingSheetProductGroup.SuggestedValue;
            }
        }

        public decimal? ConfirmedValue
        {
            get
            {
                return this._bookingSheetProductGroup.ConfirmedValue;
            }
        }

        /// <summary>
        /// Copied to each product in HookEvents when it is hooked, so a value assigned after
        /// GetProductsAsync reaches existing products only once the list is rebuilt.
        /// </summary>
        internal Func<Task> RefreshValidationResultTask { get; set; }

        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>> GetProductsAsync()
        {
            // Old wrappers are detached first so that a repeated call does not leave earlier
            // products still raising events into this group.
            this.UnHookEventsOnItems();

            this._products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();

            // Loading from the business collection and creating the wrappers both happen inside
            // the scheduled action.
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in
                            LoadItems(
                                this._bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts,
                                this._suggestedBookingSheetOrderProductGroupFilterType).Select(
                                    x =>
                                        ConfirmedSuggestedBookingSheetOrderProduct.Create(
                                            x,
                                            this,
                                            this._bookingSheetDefinition,
                                            this._canAddToBasket)))
                        {
                            this.HookEvents(confirmedSuggestedBookingSheetOrderProduct);

                            this._products.Add(confirmedSuggestedBookingSheetOrderProduct);
                        }
                    });

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>(this._products);
        }

        public async Task SaveRebatesAsync()
        {
            // GetCanAdjustRebatesAsync comes from the base class; when it is false nothing is
            // saved and the caller gets an InvalidOperationException.
            if (await this.GetCanAdjustRebatesAsync())
            {
                await CustomTaskScheduler.Schedule(() => this._bookingSheetProductGroup.SaveRebates());
            }
            else
            {
                throw new InvalidOperationException(
                    "Rebates cannot be modified due to AdjustBookingSheetRebates setting");
            }
        }

        public async Task RevertRebatesAsync()
        {
            // Same gate as SaveRebatesAsync, so reverting is refused under the same setting.
            if (await this.GetCanAdjustRebatesAsync())
            {
                await CustomTaskScheduler.Schedule(() => this._bookingSheetProductGroup.RevertRebates());
            }
            else
            {
                throw new InvalidOperationException(
                    "Rebates cannot be modified due to AdjustBookingSheetRebates setting");
            }
        }

        /// <summary>
        /// Marked for the custom scheduler because it loads business items directly.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static
            ConfirmedSuggestedBookingSheetOrderProductGroup Create(
            Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProductGroup
                bookingSheetProductGroup,
            Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition,
            string commonGroupIdentificator,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType, Func<bool> canAddToBasket)
        {
            Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProductCollection
                confirmedSuggestedBookingSheetOrderProducts =
                    bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts;

            // Unfiltered load, so the count below covers every product in the group whatever the
            // filter type.
            confirmedSuggestedBookingSheetOrderProducts.LoadItems();

            // Exactly one product makes the group virtual; zero, two or more products do not.
            bool isVirtual = confirmedSuggestedBookingSheetOrderProducts.Count() == 1;

            var confirmedSuggestedBookingSheetOrderProductGroup =
                new ConfirmedSuggestedBookingSheetOrderProductGroup(
                    bookingSheetProductGroup,
                    bookingSheetDefinition,
                    commonGroupIdentificator,
                    suggestedBookingSheetOrderProductGroupFilterType,
                    isVirtual, 
                    canAddToBasket);

            // Reloads the same collection through the filter, so the sums computed next cover only
            // the products the filter keeps.
            IEnumerable<Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProduct>
                loadedCollection = LoadItems(
                    bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts,
                    suggestedBookingSheetOrderProductGroupFilterType);

            confirmedSuggestedBookingSheetOrderProductGroup.RecalculateQuantities(loadedCollection);

            return confirmedSuggestedBookingSheetOrderProductGroup;
        }

        /// <summary>
        /// Reads the list built by GetProductsAsync; All is true on an empty list, so a group with
        /// no products counts as empty, as does one whose products all have a confirmed quantity of
        /// zero or less.
        /// </summary>
        internal override bool IsEmpty()
        {
            return this._products.All(product => product.ConfirmedQty <= decimal.Zero);
        }

        internal void UnHookEvents()
        {
            if (this._bookingSheetProductGroup != null)
            {
                this._bookingSheetProductGroup.ConfirmedRebateChanged -=
                    this.HandleConfirmedRebateChanged;
            }

            this.UnHookEventsOnItems();
        }

        /// <summary>
        /// Each product receives whether the group's own confirmed rebate is non-zero and the
        /// failures whose budget matches a product with a positive confirmed rebate.
        /// </summary>
        internal async Task RefreshValidationResultAsync(IList<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            if (this._products != null)
            {
                List<BookingSheetOrderValidationBudgetResult> failedValidationWithNotZeroRebate =
                    await this.GetFailedValidationWithNotZeroRebate(failedValidations);

                foreach (ConfirmedSuggestedBookingSheetOrderProduct product in this._products)
                {
                    await product.RefreshValidationResultAsync(
                        this.ConfirmedRebate != decimal.Zero,
                        failedValidationWithNotZeroRebate);
                }
            }
        }

        protected virtual void OnConfirmedRebateChanged()
        {
            if (this.ConfirmedRebateChanged != null)
            {
                this.ConfirmedRebateChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void OnConfirmedQtyChanged()
        {
            if (this.ConfirmedQtyChanged != null)
            {
                this.ConfirmedQtyChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void OnRefreshValidationNeeded()
        {
            if (this.RefreshValidationNeeded != null)
            {
                this.RefreshValidationNeeded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Pairs every product with every failed validation, fetching both budgets each time, and
        /// keeps a validation once if any product with its budget has a confirmed rebate above
        /// zero. Example: products A and C both on budget B1, with rebates 5 and 0, and one failure
        /// on B1 give a list holding that failure once; with both rebates 0 the list is empty.
        /// </summary>
        private async Task<List<BookingSheetOrderValidationBudgetResult>> GetFailedValidationWithNotZeroRebate(IList<BookingSheetOrderValidationBudgetResult> failedValidations)
        {
            var failedValidationsWithRebate = new List<BookingSheetOrderValidationBudgetResult>();

            foreach (ConfirmedSuggestedBookingSheetOrderProduct product in this._products)
            {
                foreach (BookingSheetOrderValidationBudgetResult failedValidation in failedValidations)
                {
                    Budget failedValidationBudget = await failedValidation.GetBudgetAsync();
                    Budget productBudget = await product.GetBudgetAsync();
                    if (failedValidationBudget.Equals(productBudget))
                    {
                        if (product.ConfirmedRebate > 0m && !failedValidationsWithRebate.Contains(failedValidation))
                        {
                            failedValidationsWithRebate.Add(failedValidation);
                        }
                    }
                }
            }

            return failedValidationsWithRebate;
        }

        /// <summary>
        /// Counterpart of UnHookEventsOnItems, which removes each subscription made here.
        /// </summary>
        private void HookEvents(ConfirmedSuggestedBookingSheetOrderProduct product)
        {
            product.ConfirmedQtyChanged += this.HandlProductConfirmedQuantityChanged;
            product.UnitChanged += this.HandleProductUnitChanged;
            product.RefreshValidationResultTask = this.RefreshValidationResultTask;
        }

        /// <summary>
        /// The wrappers built here serve only to convert quantities to the group unit; they are not
        /// stored in _products and their event subscriptions are dropped right after the sums.
        /// </summary>
        private void RecalculateQuantities(
            IEnumerable<Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProduct>
                loadedCollection)
        {
            List<ConfirmedSuggestedBookingSheetOrderProduct> products =
                loadedCollection.Select(
                    x =>
                    ConfirmedSuggestedBookingSheetOrderProduct.Create(
                        x,
                        this,
                        this._bookingSheetDefinition,
                        this._canAddToBasket)).ToList();

            // Example: products of 2 and 3 in the group unit give SuggestedQty 5; an empty
            // collection gives 0.
            this.SuggestedQty = products.Sum(x => x.GetSuggestedQuantyToGroupUnit());

            this.ConfirmedQty = products.Sum(x => x.GetConfirmedQuantyToGroupUnit());

            foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in
                products)
            {
                confirmedSuggestedBookingSheetOrderProduct.UnhookEvents();
            }
        }

        /// <summary>
        /// The public event is posted to the UI context instead of being raised on the thread that
        /// fired the business event.
        /// </summary>
        private void HandleConfirmedRebateChanged(object sender, EventArgs eventArgs)
        {
            ApplicationSessionContext.Instance.PostInUiContext(this.OnConfirmedRebateChanged);
        }

        /// <summary>
        /// Loads the collection in place and returns that same collection object, loaded with the
        /// chosen filter.
        /// </summary>
        private static
            IEnumerable<Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProduct>
            LoadItems(
            Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProductCollection collection,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType)
        {
            switch (suggestedBookingSheetOrderProductGroupFilterType)
            {
                case SuggestedBookingSheetOrderProductGroupFilterType.Confirmed:
                        var bookingSheetOrderProductFilterBuilderConfirmed =
                            new BookingSheetOrderProductCollectionFilterBuilder();

                        bookingSheetOrderProductFilterBuilderConfirmed.FilterFilledBookingSheetOrderProductsOnly(
                            FilteredBookingSheetOrderProductsOnly.Confirmed);

                        collection.LoadItems(bookingSheetOrderProductFilterBuilderConfirmed);
                    break;
                case SuggestedBookingSheetOrderProductGroupFilterType.Suggested:
                        var bookingSheetOrderProductFilterBuilderSuggested =
                            new BookingSheetOrderProductCollectionFilterBuilder();

                        bookingSheetOrderProductFilterBuilderSuggested.FilterFilledBookingSheetOrderProductsOnly(
                            FilteredBookingSheetOrderProductsOnly.Suggested);

                        collection.LoadItems(bookingSheetOrderProductFilterBuilderSuggested);
                    break;
                // Any other filter type loads every product without a filter builder.
                default:
                    collection.LoadItems();
                    break;
            }

            return collection;
        }

        /// <summary>
        /// The total is recomputed before listeners are notified, so ConfirmedQtyChanged handlers
        /// already read the new ConfirmedQty.
        /// </summary>
        private void HandlProductConfirmedQuantityChanged(object sender, EventArgs eventArgs)
        {
            this.UpdateConfirmedQty();
            this.OnConfirmedQtyChanged();
            this.OnRefreshValidationNeeded();
        }

        private void UpdateConfirmedQty()
        {
            if (this._products != null)
            {
                this.ConfirmedQty = this._products.Sum(x => x.GetConfirmedQuantyToGroupUnit());
            }
        }

        private void UnHookEventsOnItems()
        {
            if (this._products != null)
            {
                foreach (
                    ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in
                        this._products)
                {
                    confirmedSuggestedBookingSheetOrderProduct.ConfirmedQtyChanged -=
                        this.HandlProductConfirmedQuantityChanged;
                    confirmedSuggestedBookingSheetOrderProduct.UnitChanged -= this.HandleProductUnitChanged;

                    // Besides removing this group's handlers, the product's validation delegate is
                    // cleared and its own UnhookEvents is called.
                    confirmedSuggestedBookingSheetOrderProduct.RefreshValidationResultTask = null;
                    confirmedSuggestedBookingSheetOrderProduct.UnhookEvents();
                }
            }
        }

        /// <summary>
        /// A unit change alters the converted quantity, so it takes the same path as a quantity
        /// change.
        /// </summary>
        private void HandleProductUnitChanged(object sender, EventArgs e)
        {
            this.UpdateConfirmedQty();
            this.OnConfirmedQtyChanged();
            this.OnRefreshValidationNeeded();
        }
    }
}
