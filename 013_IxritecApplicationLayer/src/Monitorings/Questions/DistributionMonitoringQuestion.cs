/*
 * Distribution question that reports its positive value, is sortable and lists the user actions
 * available for distribution target exceptions. The action list comes from a static codelist on
 * the business-layer exception type, not from this question's own data. It is loaded and copied on
 * the custom task scheduler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using AL = Ixritec.ApplicationLayer;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class DistributionMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.DistributionMonitoringQuestion _distributionMonitoringQuestion;

        internal DistributionMonitoringQuestion(BL.DistributionMonitoringQuestion distributionMonitoringQuestion)
            : base(distributionMonitoringQuestion)
        {
            _distributionMonitoringQuestion = distributionMonitoringQuestion;
        }

        public bool PositiveValue
        {
            get { return _distributionMonitoringQuestion.PositiveValue; }
        }
        
        public override bool IsSortable
        {
            get { return true; }
        }

        internal BL.DistributionMonitoringQuestion BlDistributionMonitoringQuestion
        {
            get { return _distributionMonitoringQuestion; }
        }

        public async Task<CollectionPresenter<AL.Codelists.CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            var userActions = new List<AL.Codelists.CodelistItem>();
            // The list is filled inside the scheduled delegate and wrapped in a presenter only
            // after the await, so callers always see it complete.
            await CustomTaskScheduler.Schedule(() =>
                {
                    var values = BL.DistributionMonitoringTargetException.AvailableUserActions;
                    // The items are loaded before enumeration so that the loop sees the full set.
                    values.LoadItems();
                    foreach (var bUserAction in values)
                    {
                        userActions.Add(new AL.Codelists.CodelistItem(bUserAction));
                    }
                });
            return new CollectionPresenter<AL.Codelists.CodelistItem>(userActions);
        }
        internal override async Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            // The product is answered when its answer for this question has a value.
            var answer = await product.GetAnswerAsync(this);
            return answer.HasValue;
        }
    }
}
