using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing
{
    /// <summary>
    /// Pricing class controls the whole recalculation process
    /// </summary>
    class Pricing : IPricing
    {
        private readonly PricingCalculator _pricingCalculator;

        /// <summary>
        /// The calculator's events are subscribed once here and re-raised with this instance as the
        /// sender.
        /// </summary>
        internal Pricing(PricingSettings pricingSettings)
        {
            _pricingCalculator = new PricingCalculator(pricingSettings);
            _pricingCalculator.DocumentItemRecalculated += OnDocumentItemRecalculated;
            _pricingCalculator.DocumentRecalculated += OnDocumentRecalculated;
            _pricingCalculator.ManualDiscountsLoaded += OnManualDiscountsLoaded;
            _pricingCalculator.InitilizationFinished += OnInitilizationFinished;
            _pricingCalculator.RecalculateFinished += OnRecalculateFinished;
        }

        public event System.EventHandler<NotifyDocumentItemRecalculatedEventArgs> DocumentItemRecalculated;

        public event System.EventHandler<NotifyDocumentRecalculatedEventArgs> DocumentRecalculated;

        public event System.EventHandler<NotifyLoadManualDiscountsFinishedEventArgs> ManualDiscountsLoaded;

        public event System.EventHandler<NotifyDocumentInitilizationFinishedEventArgs> InitilizationFinished;

        /// <summary>
        /// This event is invoked when recalculation of the selected items is finished.
        /// It is used only when "WaitUntilAllOperationsFinish" method is called
        /// </summary>
        public event System.EventHandler<System.Threading.Tasks.TaskCompletionSource<object>> RecalculateFinished;

        /// <summary>
        /// Initialize pricing settings
        /// </summary>
        /// <param name="documentSettings">The object with document setttings is given as parameter</param>
        public void Initialize(DocumentSettings documentSettings)
        {
            _pricingCalculator.Initialize(documentSettings);
        }

        /// <summary>
        /// Invokes recalculation of the document items except document item with row type "Sales" including their assigment to price relevant item groups
        /// </summary>
        /// <param name="documentItemInternalIds">The list of the document item internalids that needs to be recalculated</param>
        public void ScheduleeDocumentItemRecalculation(IEnumerable<int> documentItemInternalIds)
        {
            if (_pricingCalculator != null)
            {
                _pricingCalculator.RequestDocumentItem(documentItemInternalIds, false);
            }
        }

        /// <summary>
        /// Invokes recalculation of the document items and their initialization in document.
        /// The internalids for each document item are set by the calling check which are then stored in the collection document item level calculator
        /// </summary>
        /// <param name="documentItemInternalIds">The list of the document item internalids that needs to be recalculated</param>
        public void ScheduleeDocumentItemInitAndRecalculation(IEnumerable<int> documentItemInternalIds)
        {
            if (_pricingCalculator != null)
            {
                _pricingCalculator.RequestDocumentItem(documentItemInternalIds, true);
            }
        }

        /// <summary>
        /// Invokes recalculation of the whole document
        /// </summary>
        public void ScheduleeDocumentRecalculation()
        {
            if (_pricingCalculator != null)
            {
                _pricingCalculator.RequestDocument();
            }
        }

        /// <summary>
        /// Waits until all operations are finish
        /// </summary>
        public void WaitUntilAllOperationsFinish()
        {
            // This blocks the calling thread until the calculator's pending work completes.
            _pricingCalculator.WaitAllOperations();
        }

        /// <summary>
        /// The check returns whether pricing is running
        /// </summary>
        /// <returns>Returns true if pricing calculation is running</returns>
        public bool CheckIfIsPricingRunning()
        {
            var isRunning = false;
            if (_pricingCalculator != null)
            {
                isRunning = _pricingCalculator.PricingRunning;
            }
            return isRunning;
        }

        /// <summary>
        /// The check returns whether manual discount calculation is still running
        /// </summary>
        /// <returns>Returns true if manual discount calculation is running</returns>
        public bool CheckIfIsManualDiscountsRunning()
        {
            var isRunning = false;
            if (_pricingCalculator != null)
            {
                isRunning = _pricingCalculator.ManualDiscountsRunning;
            }
            return isRunning;
        }

        /// <summary>
        /// Invokes calculation of the availability of manual discount
        /// </summary>
        /// <remarks>
        /// The loading of non bonus discount is asynchronous
        /// </remarks>
        public void ScheduleManualDiscountsLoading()
        {
            if (_pricingCalculator != null)
            {
                // Null asks for manual discounts of the whole document rather than of one item or
                // product.
                _pricingCalculator.RequestManualDiscounts(null);
            }
        }

        /// <summary>
        /// Invokes calculation of the availability of manual discount for the specific document item
        /// </summary>
        /// <param name="documentItemInternalId">The document item internalid for which the calculation needs to be invoked</param>
        /// <remarks>
        /// The loading of non bonus discount is asynchronous
        /// </remarks>
        public void ScheduleManualDiscountsLoading(int documentItemInternalId)
        {
            if (_pricingCalculator != null)
            {
                // The item id is passed as its decimal string form, for example 42 becomes "42".
                _pricingCalculator.RequestManualDiscounts(new ManualDiscountPricingRowItem(documentItemInternalId.ToString()));
            }
        }

        /// <summary>
        /// Invokes calculation of the availability of manual discount for the specific product and row type
        /// </summary>
        /// <param name="product">The product for which the calculation needs to be invoked</param>
        /// <param name="rowType">The product row type for which the calculation needs to be invoked</param>
        /// <remarks>
        /// The loading of non bonus discount is asynchronous
        /// </remarks>
        public void ScheduleManualDiscountsLoading(Product product, CodelistItem rowType)
        {
            if (_pricingCalculator != null)
            {
                _pricingCalculator.RequestManualDiscounts(new ManualDiscountPricingProductItem(product, rowType));
            }
        }

        /// <summary>
        /// Cancel the running pricing operations
        /// </summary>
        public void CancelRunningOperations(bool onlyDocumentItemOperations)
        {
            if (_pricingCalculator != null)
            {
                _pricingCalculator.CancelRunningOperations(onlyDocumentItemOperations);
            }
        }

        #region Events

        private void OnDocumentItemRecalculated(object sender, NotifyDocumentItemRecalculatedEventArgs e)
        {
            DocumentItemRecalculated?.Invoke(this, e);
        }

        private void OnDocumentRecalculated(object sender, NotifyDocumentRecalculatedEventArgs e)
        {
            DocumentRecalculated?.Invoke(this, e);
        }

        private void OnManualDiscountsLoaded(object sender, NotifyLoadManualDiscountsFinishedEventArgs e)
        {
            ManualDiscountsLoaded?.Invoke(this, e);
        }

        /// <summary>
        /// When nobody is subscribed, the completion is set here so that code awaiting it does not
        /// wait forever. A subscriber takes over the duty of completing it.
        /// </summary>
        private void OnInitilizationFinished(object sender, NotifyDocumentInitilizationFinishedEventArgs e)
        {
            if (InitilizationFinished != null)
            {
                InitilizationFinished(this, e);
            }
            else
            {
                // if is not existing handling pricing finished event in upper level, then call finished
                e.TaskCompletion.SetResult(true);
            }
        }

        /// <summary>
        /// This follows the same rule as initialization: without a subscriber, the task is finished
        /// here, and otherwise the subscriber must finish it.
        /// </summary>
        private void OnRecalculateFinished(object sender, System.Threading.Tasks.TaskCompletionSource<object> e)
        {
            if (RecalculateFinished != null)
            {
                RecalculateFinished(this, e);
            }
            else
            {
                // if is not existing handling pricing finished event in upper level, then call finished
                e.SetResult(true);
            }
        }
        #endregion

    }
}
