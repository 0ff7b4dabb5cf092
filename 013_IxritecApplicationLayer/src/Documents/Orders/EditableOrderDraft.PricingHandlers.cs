/*
 * Turns order-draft pricing events into updates on the editable draft. An event-driven
 * manual-discount request is wrapped as an awaitable task. The price-change and
 * pricing-initialization handlers share one order of steps: refresh header validation, post a UI
 * notification, then update the two pricing-progress states.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;


namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    ///  Objednavka zatim ve stavu rozpracovani
    /// </summary>
    public partial class EditableOrderDraft : Order, IDisposable
    {
        /// <summary>
        /// Subscribes to DiscountsLoaded before posting the request, so a load that completes
        /// during Post still resolves the task. It then awaits that task and unsubscribes.
        /// </summary>
        private async Task<CollectionPresenter<DiscountDefinition>> GetApplicableManualDiscounts(Product product, CodelistItem rowType)
        {
            TaskCompletionSource<CollectionPresenter<DiscountDefinition>> getApplicableManualDiscountsProductRequestTask = new TaskCompletionSource<CollectionPresenter<DiscountDefinition>>();

            ManualDiscountProductRequest request = _orderDraft.GetManualDiscountProductRequest(product, rowType);
            EventHandler discountsLoadedHandler = (s, e) =>
            {
                // An empty discount list gives null rather than an empty presenter, so callers
                // must handle null.
                getApplicableManualDiscountsProductRequestTask.SetResult(request.GetManualDiscounts().Count == 0 ? null : new CollectionPresenter<DiscountDefinition>(request.GetManualDiscounts()));
            };


            request.DiscountsLoaded += discountsLoadedHandler;


            await CustomTaskScheduler.Schedule(() => request.Post());

            var collection = await getApplicableManualDiscountsProductRequestTask.Task;

            request.DiscountsLoaded -= discountsLoadedHandler;

            return collection;
        }

       
        private async void HandleOrderDraftOnPricesChanged(object sender, EventArgs e)
        {
            await RefreshHeaderValidationIfNeededAsync();
            // Total values are announced on the UI context only after header validation has been
            // refreshed.
            ApplicationSessionContext.Instance.PostInUiContext(OnTotalValuesChanged);

            this.RefreshExternalPricingSuccessfullyFinished();
            UpdateWaitForInternalPricingFinishedTask();
        }

        private async void HandleOrderDraftOnPricingInitilizationFinished(object sender, EventArgs e)
        {
            await RefreshHeaderValidationIfNeededAsync();
            ApplicationSessionContext.Instance.PostInUiContext(OnApplicableManualDiscountsChanged);

            // Each item's discounts-changed event is raised on the custom scheduler, after the
            // header-level notification has been posted.
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var item in _actualOrderItems.Values)
                {
                    item.RaiseApplicableManualDiscountsChangedEvent();
                }
            });

            this.RefreshExternalPricingSuccessfullyFinished();
            UpdateWaitForInternalPricingFinishedTask();
        }
    }
}
