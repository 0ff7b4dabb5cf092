/*
 * Wraps a business-layer customer together with a supplied set of campaigns, and answers two
 * questions inside work scheduled through CustomTaskScheduler. The first is which of the
 * customer's own campaigns also appear in that set. The second is when the current user's next
 * scheduled or in-progress activity with this customer starts. Both read the current user from
 * ApplicationSessionContext inside the scheduled work, so a session user must be present when they
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class CampaignCustomer : Customer
    {
        private readonly Ixritec.BusinessLayer.Customers.Customer _customer;
        /// <summary>
        /// Filter set for GetMatchingCampaignsAsync; when it is null that method returns null
        /// rather than an empty presenter.
        /// </summary>
        private readonly IEnumerable<Campaign> _campaignCollection;

        internal CampaignCustomer(Ixritec.BusinessLayer.Customers.Customer customer, IEnumerable<Campaign> campaigns) : base(customer)
        {
            _customer = customer;
            _campaignCollection = campaigns;
        }

        public async Task<CollectionPresenter<Campaign>> GetMatchingCampaignsAsync()
        {
            CollectionPresenter<Campaign> campaignMatches = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_campaignCollection != null)
                {
                    var campaignCollection = _customer.GetCampaigns(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    campaignCollection.LoadItems();

                    // Each customer campaign is wrapped and colored first, then inner-joined on
                    // CampaignInternalId with the filter set; a match is rebuilt from the
                    // customer-side campaign and keeps its color. Customer campaigns with no
                    // matching id drop out, and an id listed twice in the filter set yields two
                    // entries.
                    IEnumerable<Campaign> matches =
                        campaignCollection
                            .Select(x =>
                            {
                                var campaign = new Campaign(x);
                                campaign.ColorType = CampaignColorManager.Instance.GetCampaignColorType(campaign);
                                return campaign;
                            }).Join(_campaignCollection,
                                allKey => allKey.BlCampaign.CampaignInternalId,
                                filterKey => filterKey.BlCampaign.CampaignInternalId,
                                (allKey, filterKey) => new Campaign(allKey.BlCampaign)
                                {
                                    ColorType = allKey.ColorType,
                                });

                    // ToList runs the deferred join inside the scheduled work, so the presenter
                    // holds finished items.
                    campaignMatches = new CollectionPresenter<Campaign>(matches.ToList());
                }
            });

            return campaignMatches;
        }

        public async Task<DateTime?> GetNextPlannedVisitAsync(DateTime from, DateTime to)
        {
            DateTime? nextPlannedVisit = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var currentUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;
                // The start is clamped to today's midnight: a from two days in the past becomes
                // today, so earlier activities are not considered.
                var from2 = from > DateTime.Now.Date ? from : DateTime.Now.Date;

                var filterBuilder = new Ixritec.BusinessLayer.Activities.ActivityCollectionFilterBuilder();
                // The end is widened to the last millisecond of the to day, so activities anywhere
                // on that day are included.
                filterBuilder.FilterActivitiesWitihinTimeSpan(from2,	to.AddDays(1).AddMilliseconds(-1));
                filterBuilder.FilterActivitiesWithStatuses(new[] { Ixritec.BusinessLayer.Activities.ActivityStatus.Scheduled, Ixritec.BusinessLayer.Activities.ActivityStatus.InProgress });
                filterBuilder.FilterActivitiesForUser(currentUser);
                filterBuilder.FilterActivitesForCustomer(BlCustomer);

                var activityCollection = new Ixritec.BusinessLayer.Activities.ActivityCollection(currentUser);
                activityCollection.LoadItems(filterBuilder);

                // Nothing here sorts; the result is the first item in the order the loaded
                // collection holds.
                var firstActivity = activityCollection.FirstOrDefault();

                if (firstActivity != null)
                {
                    nextPlannedVisit = firstActivity.Start;
                }
            });
            // Stays null when no activity matches the filters.
            return nextPlannedVisit;
        }
    }

}
