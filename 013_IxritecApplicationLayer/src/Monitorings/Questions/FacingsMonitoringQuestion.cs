/*
 * Facings question that is sortable and lists the user actions available for facings target
 * exceptions. Those actions come from a static codelist on the business-layer exception type. They
 * are loaded and converted to application codelist items on the custom task scheduler, then
 * returned in a fresh presenter on each call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using AL = Ixritec.ApplicationLayer;
using BL = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    public class FacingsMonitoringQuestion : MonitoringQuestion
    {
        private readonly BL.FacingsMonitoringQuestion _facingsMonitoringQuestion;

        internal FacingsMonitoringQuestion(BL.FacingsMonitoringQuestion facingsMonitoringQuestion)
            : base(facingsMonitoringQuestion)
        {
            _facingsMonitoringQuestion = facingsMonitoringQuestion;
        }

        internal BL.FacingsMonitoringQuestion BlFacingsMonitoringQuestion
        {
            get { return _facingsMonitoringQuestion; }
        }

        public override bool IsSortable
        {
            get { return true; }
        }
        
        public async Task<CollectionPresenter<AL.Codelists.CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            var userActions = new List<AL.Codelists.CodelistItem>();
            // userActions is written only inside the delegate, and awaiting Schedule ensures it is
            // complete before it is wrapped.
            await CustomTaskScheduler.Schedule(() =>
            {
                var values = BL.FacingsMonitoringTargetException.AvailableUserActions;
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
