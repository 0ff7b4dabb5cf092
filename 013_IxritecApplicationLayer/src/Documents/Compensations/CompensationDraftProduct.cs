/*
 * Represents a product line within an editable compensation draft and adds lookups that depend on
 * that draft. These are the budgets the current user may spend on this product for the draft's
 * sales team and the activity's customer, the wholesaler's and customer's product ids, and the
 * base price. Business-layer calls run through CustomTaskScheduler.Schedule. The three events are
 * raised by posting to the UI context through ApplicationSessionContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Compensations.Data;
using Ixritec.ApplicationLayer.Products;

using BlProduct = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationDraftProduct : Product
    {
        #region Fields

        private readonly Activities.CustomerActivity _activity;
        private readonly BlProduct _product;
        private readonly EditableCompensationDraft _editableCompensationDraft;

        #endregion


        #region Constructors

        internal CompensationDraftProduct(BlProduct product, EditableCompensationDraft editableCompensationDraft, Activities.CustomerActivity activity) : base(product)
        {
            _product = product;
            _activity = activity;
            _editableCompensationDraft = editableCompensationDraft;
        }

        #endregion


        #region Delegates and Events

        public event EventHandler BarcodeScannerQuantityChanged;
        public event EventHandler WholesalerChanged;
        public event EventHandler ValidationStatusChanged;

        #endregion


        #region Properties

        #region Public properties

        public CompensationDraftProductType Type { get; protected set; }

        #endregion


        #region Internal properties

        internal BlProduct Product => _product;

        internal EditableCompensationDraft EditableCompensationDraft => _editableCompensationDraft;

        #endregion

        #endregion


        #region Public instance methods

        /// <summary>
        /// The user is read before scheduling. Inside the scheduled work the filter narrows the
        /// user's Budgets to the draft's sales team, the activity's customer and this product, and
        /// keeps only valid and spendable budgets. Each loaded item is then mapped by
        /// Budget.Create.
        /// </summary>
        public async Task<CollectionPresenter<Budget>> GetAvailableBudgetsAsync()
        {
            var budgets = new List<Budget>();
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            var filter = new BusinessLayer.Budgets.BudgetCollectionFilterBuilder();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    filter.FilterBudgetsWithSalesteam(_editableCompensationDraft.CompensationBlDraft.SalesTeam);
                    filter.FilterBudgetsForCustomer(_activity.CustomerActivityBl.Customer);
                    filter.FitlerBudgetsForProduct(_product);
                    filter.FitlerValidBudgets();
                    filter.FitlerSpendableBudgets();

                    var blBudgets = user.Budgets;

                    blBudgets.LoadItems(filter);

                    budgets.AddRange(blBudgets.Select(Budget.Create));
                });

            return new CollectionPresenter<Budget>(budgets);
        }

        /// <summary>
        /// Returns null when there is no editable draft or when its draft has no wholesaler.
        /// </summary>
        public async Task<string> GetWholesalerProductIdAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
           {
               if (_editableCompensationDraft != null)
               {
                   var wholesaler = _editableCompensationDraft.CompensationBlDraft.Wholesaler;

                   if (wholesaler != null)
                       result = _product.GetWholesalerProductId(wholesaler);
               }
           });

            return result;
        }

        /// <summary>
        /// The customer is awaited before scheduling because GetCustomerAsync is itself async. Only
        /// its BlCustomer is used in the scheduled lookup, together with the draft's sales team.
        /// </summary>
        public async Task<string> GetCustomerProductIdAsync()
        {
            string result = null;
            var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();

            await CustomTaskScheduler.Schedule(() =>
                result = _product.GetCustomerProductId(customer.BlCustomer, _editableCompensationDraft.CompensationBlDraft.SalesTeam));

            return result;
        }

        /// <summary>
        /// Pricing is left to the editable draft and awaited here.
        /// </summary>
        public async Task<decimal> GetBasePriceAsync()
        {
            return await _editableCompensationDraft.GetBasePrice(_product);
        }

        #endregion


        #region Internal instance methods

        /// <summary>
        /// Posts instead of invoking, so WholesalerChanged handlers run in the UI context.
        /// </summary>
        internal void RaiseWholesalerChangedEvent()
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnWholesalerChanged);
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// Copying the event into a local means the posted action calls the handlers subscribed at
        /// the moment of raising, even if one unsubscribes before it runs. The sender is replaced
        /// by this product while the original arguments are passed on.
        /// </summary>
        protected void HandleOnBarcodeScannerQuantityChanged(object sender, EventArgs eventArgs)
        {
            var handler = BarcodeScannerQuantityChanged;

            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, eventArgs));
        }

        /// <summary>
        /// Runs inside the action posted by RaiseWholesalerChangedEvent, so it reads the
        /// subscribers when it runs rather than when raised, unlike the other two events.
        /// </summary>
        protected virtual void OnWholesalerChanged()
        {
            WholesalerChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;

            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
        }

        #endregion
    }
}
