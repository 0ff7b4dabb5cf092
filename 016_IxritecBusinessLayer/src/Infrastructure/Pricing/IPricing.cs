/*
 * Internal pricing engine contract. It takes document settings through Initialize and work through
 * the Schedulee… and ScheduleManualDiscountsLoading methods, then reports results through five
 * events. Callers can poll whether pricing or manual-discount loading is running, block in
 * WaitUntilAllOperationsFinish, or cancel through CancelRunningOperations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing
{
    internal interface IPricing
    {
        event EventHandler<NotifyDocumentItemRecalculatedEventArgs> DocumentItemRecalculated;
        event EventHandler<NotifyDocumentRecalculatedEventArgs> DocumentRecalculated;
        event EventHandler<NotifyLoadManualDiscountsFinishedEventArgs> ManualDiscountsLoaded;
        event EventHandler<NotifyDocumentInitilizationFinishedEventArgs> InitilizationFinished;
        /// <summary>
        /// Unlike the other events, this one's argument is a TaskCompletionSource&lt;object&gt;,
        /// which a handler can complete to release anyone awaiting its Task.
        /// </summary>
        event EventHandler<TaskCompletionSource<object>> RecalculateFinished;

        void Initialize(DocumentSettings documentSettings);
        void ScheduleeDocumentItemRecalculation(IEnumerable<int> documentItemInternalId);
        void ScheduleeDocumentItemInitAndRecalculation(IEnumerable<int> documentItemInternalIds);
        void ScheduleeDocumentRecalculation();
        void WaitUntilAllOperationsFinish();
        bool CheckIfIsPricingRunning();
        bool CheckIfIsManualDiscountsRunning();
        /// <summary>
        /// The three overloads target the whole document, one item id, or a product paired with a
        /// row type.
        /// </summary>
        void ScheduleManualDiscountsLoading();
        void ScheduleManualDiscountsLoading(int documentItemInternalId);
        void ScheduleManualDiscountsLoading(Product product, CodelistItem rowType);
        /// <summary>
        /// Passing true limits cancellation to document item operations.
        /// </summary>
        void CancelRunningOperations(bool onlyDocumentItemOperations);
    }
}
