/*
 * Builds the list of planograms for the customer of a customer activity. It awaits the customer
 * first, then loads that customer's planograms for the activity's business object through the
 * scheduler, keeping only valid ones, and wraps each in an application-layer Planogram.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Groups;
using Ixritec.BusinessLayer.Planograms;
using PlanogramCollection = Ixritec.BusinessLayer.Planograms.PlanogramCollection;

namespace Ixritec.ApplicationLayer.Planograms
{
    public class PlanogramsListPresenter
    {
        private readonly CustomerActivity _activity;

        internal PlanogramsListPresenter(CustomerActivity activity)
        {
            _activity = activity;

        }

        public async Task<CollectionPresenter<Planogram>> GetPlanogramsAsync()
        {
            var planogramDetailsPresenters = new List<Planogram>();
            // Fetched before the scheduled block because the lambda needs customer.BlCustomer and
            // cannot await.
            var customer = await this._activity.GetCustomerAsync().ConfigureAwait(false);

            await CustomTaskScheduler.Schedule(() =>
            {

                var filter = new PlanogramCollectionFilterBuilder();
                // Restricts loading to valid planograms; the filter is applied when LoadItems
                // runs.
                filter.FilterOnlyValid();
                var blPlanograms = customer.BlCustomer.GetPlanograms(_activity.CustomerActivityBl);
                blPlanograms.LoadItems(filter);

                foreach (var planogram in blPlanograms)
                {
                    planogramDetailsPresenters.Add(new Planogram(planogram));
                }


            }).ConfigureAwait(false);

            // The list is filled inside the scheduled lambda, so it is complete once the await
            // returns.
            return new CollectionPresenter<Planogram>(planogramDetailsPresenters);
        }
    }

    
}
