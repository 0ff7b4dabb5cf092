/*
 * Represents an activity step tied to a business-layer order template, described by the template
 * name or, when that is empty, the template's OrderInternalId. It never reports a validity date.
 * LoadOrderTemplate builds the OrderTemplate wrapper once for the session's current customer and
 * caches it. The step is marked completed only when a draft or final order on this step's activity
 * references the template through TemplateInternalId.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityStepRelatedToOrderTemplate : ActivityStepRelatedToObject
    {
        private readonly Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeOrderTemplate _activityStepAssignmentOfTypeOrderTemplate;
        private OrderTemplate _orderTemplate;

        internal ActivityStepRelatedToOrderTemplate(Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeOrderTemplate activityStepAssignmentOfTypeOrderTemplate, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand, CustomerActivity activity) : base(activityStepAssignmentOfTypeOrderTemplate, parentActivityStepWithCommand, activity)
        {
            _activityStepAssignmentOfTypeOrderTemplate = activityStepAssignmentOfTypeOrderTemplate;
        }

        #region Public properties

        public override ActivityStepType Type { get { return ActivityStepType.RelatedToOrderTemplate; } }

        #endregion

        #region Public methods

        public override Task<System.DateTime?> GetValidityDateAsync()
        {
            // Always null, so GetIsValidityDateDisplayedAsync in the base class returns false for
            // this step.
            return Task.FromResult<System.DateTime?>(null);
        }

        public override async Task<string> GetDescriptionAsync()
        {
            await LoadOrderTemplate();
            string result = _orderTemplate.TemplateName;

            if (string.IsNullOrEmpty(result))
            {
                result = _orderTemplate.OrderInternalId.ToString();
            }

            return result;
        }

        public override async Task<bool> MarkAsCompletedAsync()
        {
            // No enabled check is made here; a created order alone decides completion.
            var result = await CheckIfOrderWasCreatedOnActivity();
            if (result == true)
            {
                await MarkAsCompletedOnBlAsync();
            }

            return result;
        }

        public async Task<OrderTemplate> GetOrderTemplateAsync()
        {
            await LoadOrderTemplate();
            return _orderTemplate;
        }
        #endregion

        #region Private methods

        private async Task LoadOrderTemplate()
        {
            // The customer activity comes from the session context, not the CustomerActivity
            // passed to the constructor; it is read on every call but used only on the first load.
            var customerActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            if (_orderTemplate == null)
            {
                var customer = await customerActivity.GetCustomerAsync();

                await CustomTaskScheduler.Schedule(() =>
                {
                    _orderTemplate = new OrderTemplate(this._activityStepAssignmentOfTypeOrderTemplate.OrderTemplate, customer, false, null);
                });
            }
        }
   

        private async Task<bool> CheckIfOrderWasCreatedOnActivity()
        {
            await LoadOrderTemplate();
            var ordersPresenter = await CustomerActivity.GetOrdersPresenterAsync();
            var draftCollection = await ordersPresenter.GetOrderDraftsAsync(false, this.CustomerActivity);
            // Drafts are fetched for this step's CustomerActivity, while final orders come from
            // its final-orders presenter created with a null argument.
            var fnlOrderCollection = await(await CustomerActivity.GetFinalOrdersListPresenterAsync(null)).GetAllFinalOrdersAsync();

            // HasValue skips orders not created from any template; a match in either collection is
            // enough.
            return draftCollection.Any(x=>x.TemplateInternalId.HasValue && x.TemplateInternalId == _orderTemplate.OrderInternalId) ||
                fnlOrderCollection.Any(x=>x.TemplateInternalId.HasValue && x.TemplateInternalId == _orderTemplate.OrderInternalId);
        }

        #endregion
    }
}
