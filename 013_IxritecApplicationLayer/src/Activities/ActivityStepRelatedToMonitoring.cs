/*
 * Represents an activity step tied to a business-layer monitoring, exposing its name, validity
 * date, enabled state and a formatted product-count status. LoadMonitoring creates the
 * MonitoringDefinition once for the session's current customer and caches it in _monitoring.
 * Completion depends on the current answer: a filled question, or for digital merchandising a
 * marked digital status or a captured scene while uploads run in the foreground. Only after that
 * check passes is the enabled state tested and the business-layer completion performed.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityStepRelatedToMonitoring : ActivityStepRelatedToObject
    {
        #region Private fields

        private readonly Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeMonitoring _activityStepAssignmentOfTypeMonitoring;
        private MonitoringDefinition _monitoring;

        #endregion

        #region Constructors

        internal ActivityStepRelatedToMonitoring(Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeMonitoring activityStepAssignmentOfTypeMonitoring, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand, CustomerActivity activity) : base(activityStepAssignmentOfTypeMonitoring, parentActivityStepWithCommand, activity)
        {
            _activityStepAssignmentOfTypeMonitoring = activityStepAssignmentOfTypeMonitoring;
        }

        #endregion

        #region Public properties

        public override ActivityStepType Type { get { return ActivityStepType.RelatedToMonitoring; } }

        #endregion

        #region Public methods

        public override async Task<System.DateTime?> GetValidityDateAsync()
        {
            await LoadMonitoring();
            return _monitoring.ValidTill;
        }

        public override async Task<string> GetDescriptionAsync()
        {
            await LoadMonitoring();
            return _monitoring.Name;
        }

        public override async Task<bool> MarkAsCompletedAsync()
        {
            // A disabled monitoring throws only after it is found filled; an unfilled one simply
            // returns false.
            var result = await CheckIfMonitoringWasFilledOnActivity();
            if (result == true)
            {
                if (await GetIsEnabledAsync() == false)
                {
                    throw new System.InvalidOperationException("Monitoring is disabled");
                }

                await MarkAsCompletedOnBlAsync();
            }

            return result;
        }

        public async Task<MonitoringDefinition> GetMonitoringAsync()
        {
            await LoadMonitoring();
            return _monitoring;
        }

        /// <summary>
        /// With a current answer the formatter receives both the monitored and the total monitoring
        /// product counts, for example 3 and 10; without one it receives only the definition's
        /// total, so the two formatter methods cover the answered and unanswered cases.
        /// </summary>
        public async Task<string> GetMonitoredProductsCountStatusAsync(IMonitoringProductsCountStatusFormatter monitoringProductsCountFormatter)
        {
            await LoadMonitoring();

            var currentAnswer = await _monitoring.GetCurrentAnswerAsync();
            if (currentAnswer != null)
            {
                var monitoredProductsCount = await currentAnswer.GetMonitoredProductsCountAsync();
                var monitoringProductsCount = await currentAnswer.GetMonitoringProductsCountAsync();

                return monitoringProductsCountFormatter.GetMonitoredProductsCountStatus(monitoredProductsCount, monitoringProductsCount);
            }
            else
            {
                var monitoringProducstCount = await _monitoring.GetMonitoringProductsCountAsync();
                return monitoringProductsCountFormatter.GetMonitoringProductsCountStatus(monitoringProducstCount);
            }
        }

        public override async Task<bool> GetIsEnabledAsync()
        {
            // Treats a missing definition as enabled.
            return (await GetMonitoringAsync())?.Enabled ?? true;
        }

        public override async Task<string> GetDisabledMessageAsync()
        {
            return (await GetMonitoringAsync())?.DisabledMessage ?? null;
        }

        #endregion

        #region Private methods

        private async Task LoadMonitoring()
        {
            if (_monitoring == null)
            {
                // The customer is fetched before scheduling so the synchronous delegate can pass
                // its business-layer customer to the definition.
                var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();

                await CustomTaskScheduler.Schedule(() =>
                {
                    _monitoring = new MonitoringDefinition(_activityStepAssignmentOfTypeMonitoring.Monitoring, customer.BlCustomer);
                });
            }
        }

        private async Task<bool> CheckIfMonitoringWasFilledOnActivity()
        {
            bool result = false;
            await LoadMonitoring();

            var currentAnswer = await _monitoring.GetCurrentAnswerAsync();
            // No current answer leaves the result false. With an answer, a filled question settles
            // it; otherwise, for digital merchandising only, a digital status other than NotMarked
            // counts, and failing that a captured scene counts only while the upload presenter is
            // Foreground, the scene lookup running only then because of short-circuit evaluation.
            if (currentAnswer != null)
            {
                // If any answer other than "IsMonitoring" was checked then we consider this answer as submitted
                if (await currentAnswer.GetIsLeastOneQuestionFilled() == true)
                {
                    result = true;
                }
                else if(_monitoring.IsDigitalMerchandising)
                {
                    // If this is a digital merchandising then we should check whether photo was taken / status is not pending / edited was not processed by user
                    result = await currentAnswer.GetDigitalProcessStatusAsync() != DigitalProcessStatus.NotMarked || 
                        (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type == Ixritec.ApplicationLayer.Dir.UploadDirDataPresenterType.Foreground && await currentAnswer.GetLeastOneCapturedSceneExists());
                }
            }

            return result;
        }
        #endregion
    }
}
