/*
 * Share-of-shelf category question that adds access to the codelist of user actions available for
 * share-of-shelf target exceptions, loaded through the business layer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.CategoryQuestions
{
    public class ShareOfShelfMonitoringCategoryQuestion : MonitoringCategoryQuestion
    {
        private readonly BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;

        internal ShareOfShelfMonitoringCategoryQuestion(BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion)
            : base(shareOfShelfMonitoringCategoryQuestion)
        {
            _shareOfShelfMonitoringCategoryQuestion = shareOfShelfMonitoringCategoryQuestion;
        }

        internal BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion BlShareOfShelfMonitoringCategoryQuestion { get { return _shareOfShelfMonitoringCategoryQuestion; } }

        /// <summary>
        /// The actions come from a static business-layer list shared by all questions, not from
        /// this question's own data.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            List<CodelistItem> userActions = new List<CodelistItem>();

            // Loading and wrapping run on the custom scheduler; userActions is read only after the
            // await, once the callback has filled it. Each call reloads the list.
            await CustomTaskScheduler.Schedule(() => {
                var blUserActions = BusinessLayer.Monitorings.ShareOfShelfMonitoringTargetException.AvailableUserActions;
                blUserActions.LoadItems();

                foreach (var userAction in blUserActions)
                {
                    userActions.Add(new CodelistItem(userAction));
                }
            });

            return new CollectionPresenter<CodelistItem>(userActions);
        }
    }
}
