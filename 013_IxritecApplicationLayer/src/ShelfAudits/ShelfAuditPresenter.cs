/*
 * Supplies a customer's shelf audit data: the list of past audits, the data needed to open the
 * realogram screen for successfully processed digital merchandising answers, and the user's
 * default monitoring result screen. Audits are built from activities loaded inside scheduled work.
 * The default screen setting is fetched once and then kept in a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

using Ixritec.BusinessLayer.Codelists;

using Ixritec.BusinessLayer.Activities;

using Ixritec.BusinessLayer.Users;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Monitorings;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class ShelfAuditPresenter
    {
        private readonly Customer _customer;
        /// <summary>
        /// Null until the first fetch; afterwards later calls return this value without fetching
        /// again.
        /// </summary>
        private MonitoringResultDefaultScreen? _defaultScreen;

        internal ShelfAuditPresenter(Customer customer)
        {
            _customer = customer;
        }


        /// <summary>
        /// Returns one ShelfAudit per closed or cancelled activity of this customer that crosses
        /// the sync window and has a filled monitoring with at least one KPI question, newest start
        /// first, ties broken by the higher ActivityInternalId.
        /// </summary>
        public async Task<CollectionPresenter<ShelfAudit>> GetShelfAuditsAsync()
        {
            var shelfAudits = new List<ShelfAudit>();

            var syncMonitoringDay = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetSyncMonitoringDaysAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Negated so AddDays moves back in time: a setting of 30 gives a window from 30
                // days ago to now.
                syncMonitoringDay *= -1;
                var activities = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var activityFilterBuilder = new ActivityCollectionFilterBuilder();
                activityFilterBuilder.FilterActivitesForCustomer(_customer.BlCustomer);
                activityFilterBuilder.FilterActivitiesWithStatuses(new List<ActivityStatus>() { ActivityStatus.Closed, ActivityStatus.Cancelled });
                
                activityFilterBuilder.FilterActivitiesCrossingTimeSpan(CurrentDateTime.Instance.Get().AddDays(syncMonitoringDay), CurrentDateTime.Instance.Get());
                activityFilterBuilder.FilterActivitiesWithFilledMonitoringContainingAtLeastOneKPIQuestion();


                activities.LoadItems(activityFilterBuilder);
                foreach (CustomerActivity activity in activities.OrderByDescending(x => x.Start).ThenByDescending(x => x.ActivityInternalId))
                {
                    shelfAudits.Add(new ShelfAudit(activity, _customer));
                }

            });
            return new CollectionPresenter<ShelfAudit>(shelfAudits);
        }

        /// <summary>
        /// Returns null when no answer qualifies, and then no session token is requested.
        /// </summary>
        public async Task<RealogramScreenUrlData> GetRealogramScreenUrlDataAsync(IEnumerable<MonitoringAnswer> monitoringAnswers)
        {
            RealogramScreenUrlData result = null;
            var monitoringAnswersIds = new List<string>();

            foreach (var monitoringAnswer in monitoringAnswers)
            {
                // Because && stops at the first false, the status is only awaited for digital
                // merchandising answers.
                if (monitoringAnswer.MonitoringDefinition.IsDigitalMerchandising && 
                    await monitoringAnswer.GetDigitalProcessStatusAsync() == DigitalProcessStatus.CompletedSuccesful)
                {
                    if (monitoringAnswer.MonitoringAnswerInternalId != null)
                        monitoringAnswersIds.Add(string.Format("{0}",monitoringAnswer.MonitoringAnswerInternalId.Value));
                }
            }

            if (monitoringAnswersIds.Any())
            {
                var sessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync()).SessionId;

                result = new RealogramScreenUrlData(monitoringAnswersIds, sessionId.ToString(), ApplicationSessionContext.Instance.DefaultLanguage);
            }

            return result;
        }

        public async Task<MonitoringResultDefaultScreen> GetMonitoringResultDefaultScreenAsync()
        {
            if (!_defaultScreen.HasValue)
            {
                var result = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetMonitoringResultDefaultScreenAsync();
                _defaultScreen = result;
            }

            return _defaultScreen.Value;
        }
    }
}
