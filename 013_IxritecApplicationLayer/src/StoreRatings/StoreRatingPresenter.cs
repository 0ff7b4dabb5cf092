/*
 * Loads store ratings for one customer and one sales team and wraps each business-layer rating in
 * an application-layer object together with a repository. Every loading method reads the current
 * user from the session context and runs its business-layer calls through the custom task
 * scheduler. It fills a local result inside the scheduled delegate and returns that result once
 * the await finishes. Whether the customer belongs to the session's current activity decides if
 * the in-progress rating is used. The caller's formatter is wrapped so the business layer can
 * format values with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Core = Ixritec.ApplicationLayer.Core;
using AyncSupport = Ixritec.ApplicationLayer.Core.AyncSupport;
using StoreRatingBl = Ixritec.BusinessLayer.StoreRatings.StoreRating;
using StoreRatingCollectionBl = Ixritec.BusinessLayer.StoreRatings.StoreRatingCollection;
using SalesTeamBl = Ixritec.BusinessLayer.SalesTeams.SalesTeam;
using SalesTeamCollectionBl = Ixritec.BusinessLayer.SalesTeams.SalesTeamCollection;
using SalesTeamCollectionFilterBuilderBl = Ixritec.BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder;
using CustomerSTDataBl = Ixritec.BusinessLayer.Customers.CustomerSTData;
using IStoreRatingFormaterBl = Ixritec.BusinessLayer.StoreRatings.IStoreRatingFormater;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// Bound at construction to one customer, that customer's data for one sales team, and that
    /// team's internal ID. The constructor is internal, so only this assembly creates instances.
    /// </summary>
    public class StoreRatingPresenter
    {
        private readonly Customers.Customer _customer;
        private readonly CustomerSTDataBl _customerSTData;
        /// <summary>
        /// Used only to leave the presenter's own team out of the other-teams list.
        /// </summary>
        private readonly int _salesTeamInternalId;

        internal StoreRatingPresenter(Customers.Customer customer, CustomerSTDataBl customerSTData, int salesTeamInternalId)
        {
            this._customer = customer;
            this._customerSTData = customerSTData;
            this._salesTeamInternalId = salesTeamInternalId;
        }

        /// <summary>
        /// The result lists the saved ratings in the collection's load order. When the customer
        /// belongs to the current activity, the in-progress rating is added last.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<StoreRating>> GetStoreRatingsAsync(IStoreRatingFormater storeRatingFormater)
        {
            List<StoreRating> storeRatings = new List<StoreRating>();
            Users.User currentUser = ApplicationSessionContext.Instance.CurrentUser;
            // A single wrapper is shared by the collection, each repository and the in-progress
            // rating, so all of them format through the same caller-supplied formatter.
            StoreRatingFormater formater = new StoreRatingFormater(storeRatingFormater);

            // The list is filled inside the scheduled delegate and read only after the await, so
            // it must not be returned or used before the schedule completes.
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                StoreRatingCollectionBl storeRatingBls = _customerSTData.GetStoreRatings(currentUser.BlUser, formater);

                storeRatingBls.LoadItems();

                foreach (StoreRatingBl storeRatingBl in storeRatingBls)
                {
                    StoreRatingRepository repository = new StoreRatingRepository(storeRatingBl, _customerSTData, _customer, formater);
                    storeRatings.Add(StoreRating.Create(storeRatingBl, repository));
                }

                if (IsCustomerFromCurrentActivity())
                {
                    StoreRatingBl storeRatingInProgressBl = _customerSTData.GetInProgressStoreRating(currentUser.BlUser, formater);
                    StoreRatingRepository repository = new StoreRatingRepository(storeRatingInProgressBl, _customerSTData, _customer, formater);
                    storeRatings.Add(StoreRating.Create(storeRatingInProgressBl, repository));
                }
            });

            return new Core.Presenters.CollectionPresenter<StoreRating>(storeRatings);
        }

        public async Task<StoreRating> GetLastStoreRatingBeforeActivityAsync(Activities.CustomerActivity activity, IStoreRatingFormater storeRatingFormater)
        {
            StoreRating storeRating = null;
            Users.User currentUser = ApplicationSessionContext.Instance.CurrentUser;
            StoreRatingFormater formater = new StoreRatingFormater(storeRatingFormater);

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                StoreRatingCollectionBl storeRatingBls = _customerSTData.GetStoreRatings(currentUser.BlUser, formater);

                storeRatingBls.LoadItems();

                // Takes the last loaded rating of a visit that started before the given activity,
                // the collection's load order putting the latest last; null when there is none.
                StoreRatingBl storeRatingBl = storeRatingBls.LastOrDefault(x => x.Date < activity.Start);

                if (storeRatingBl != null)
                {
                    StoreRatingRepository repository = new StoreRatingRepository(storeRatingBl, _customerSTData, _customer, formater);
                    storeRating = StoreRating.Create(storeRatingBl, repository);
                }
            });

            return storeRating;
        }

        /// <summary>
        /// Picks one rating in order of preference. The in-progress rating comes first when the
        /// customer belongs to the current activity. Otherwise the last loaded saved rating is
        /// used. When none are saved, the in-progress rating is used after all.
        /// </summary>
        public async Task<StoreRating> GetActualStoreRatingAsync(IStoreRatingFormater storeRatingFormater)
        {
            StoreRating storeRating = null;
            Users.User currentUser = ApplicationSessionContext.Instance.CurrentUser;
            StoreRatingFormater formater = new StoreRatingFormater(storeRatingFormater);

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (IsCustomerFromCurrentActivity())
                {
                    StoreRatingBl storeRatingBl = _customerSTData.GetInProgressStoreRating(currentUser.BlUser, formater);
                    StoreRatingRepository repository = new StoreRatingRepository(storeRatingBl, _customerSTData, _customer, formater);
                    storeRating = StoreRating.Create(storeRatingBl, repository);
                }
                else
                {
                    StoreRatingCollectionBl storeRatingBls = _customerSTData.GetStoreRatings(currentUser.BlUser, formater);

                    storeRatingBls.LoadItems();

                    // The count check is needed because Last() throws on an empty collection.
                    if (storeRatingBls.Count > 0)
                    {
                        StoreRatingBl storeRatingBl = storeRatingBls.Last();
                        StoreRatingRepository repository = new StoreRatingRepository(storeRatingBl, _customerSTData, _customer, formater);
                        storeRating = StoreRating.Create(storeRatingBl, repository);
                    }
                    else
                    {
                        StoreRatingBl storeRatingBl = _customerSTData.GetInProgressStoreRating(currentUser.BlUser, formater);
                        StoreRatingRepository repository = new StoreRatingRepository(storeRatingBl, _customerSTData, _customer, formater);
                        storeRating = StoreRating.Create(storeRatingBl, repository);
                    }
                }
            });

            return storeRating;
        }

        /// <summary>
        /// Builds one entry for every sales team the user and customer share, except the
        /// presenter's own team. Each entry follows the same activity rule as the current rating,
        /// but it never falls back to an in-progress rating.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<SalesTeamRating>> GetOtherSalesTeamsRatingAsync()
        {
            List<SalesTeamRating> storeRatings = new List<SalesTeamRating>();
            Users.User currentUser = ApplicationSessionContext.Instance.CurrentUser;

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                SalesTeamCollectionBl salesTeamBls = new SalesTeamCollectionBl();
                SalesTeamCollectionFilterBuilderBl filterBuilder = new SalesTeamCollectionFilterBuilderBl();
                filterBuilder.FilterSalesTeamForUserAndCustomer(currentUser.BlUser, _customer.BlCustomer);
                salesTeamBls.LoadItems(filterBuilder);

                foreach (SalesTeamBl salesTeamBl in salesTeamBls)
                {
                    // Compares internal IDs to skip the team this presenter already covers.
                    if (_salesTeamInternalId != salesTeamBl.SalesTeamInternalId)
                    {
                        if (IsCustomerFromCurrentActivity())
                        {
                            CustomerSTDataBl customerSTDataBl = _customer.BlCustomer.GetSTData(salesTeamBl);
                            // No formatter is supplied for other teams. Their repositories get a
                            // wrapper around null, which supports only the wrapper's internal
                            // helpers.
                            StoreRatingBl storeRatingBl = customerSTDataBl.GetInProgressStoreRating(currentUser.BlUser, (IStoreRatingFormaterBl)null);
                            StoreRatingRepository repository = new StoreRatingRepository(storeRatingBl, customerSTDataBl, _customer, new StoreRatingFormater(null));
                            storeRatings.Add(new SalesTeamRating(new SalesTeams.SalesTeam(salesTeamBl), storeRatingBl.Rating, repository));
                        }
                        else
                        {
                            CustomerSTDataBl customerSTDataBl = _customer.BlCustomer.GetSTData(salesTeamBl);
                            StoreRatingCollectionBl storeRatingBls = customerSTDataBl.GetStoreRatings(currentUser.BlUser, (IStoreRatingFormaterBl)null);

                            storeRatingBls.LoadItems();

                            if (storeRatingBls.Count > 0)
                            {
                                StoreRatingBl storeRatingBl = storeRatingBls.Last();
                                StoreRatingRepository repository = new StoreRatingRepository(storeRatingBl, customerSTDataBl, _customer, new StoreRatingFormater(null));
                                storeRatings.Add(new SalesTeamRating(new SalesTeams.SalesTeam(salesTeamBl), storeRatingBl.Rating, repository));
                            }
                            else
                            {
                                // A team with no saved ratings still gets an entry, but with a
                                // null rating and no repository.
                                storeRatings.Add(new SalesTeamRating(new SalesTeams.SalesTeam(salesTeamBl), (decimal?)null, null));
                            }
                        }
                    }
                }
            });

            return new Core.Presenters.CollectionPresenter<SalesTeamRating>(storeRatings);
        }

        /// <summary>
        /// The average is fetched on the scheduler and scaled up afterwards by the store-rating
        /// scale coefficient, so a null average is returned as null.
        /// </summary>
        public async Task<decimal?> GetGroupAverageStoreRating()
        {
            decimal? storeRating = null;

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    storeRating = _customerSTData.GetGroupAverageStoreRating(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                });

            // A wrapper around null is enough here, because scaling reads only the session context
            // and never the inner formatter.
            StoreRatingFormater formatter = new StoreRatingFormater(null);

            return formatter.GetScaledStoreRatingValue(storeRating);
        }

        /// <summary>
        /// Returns false when the session has no current activity. Otherwise it compares the
        /// activity's customer with this presenter's customer using Equals.
        /// </summary>
        private bool IsCustomerFromCurrentActivity()
        {
            bool result = false;
            Activities.CustomerActivity activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            if (activity != null)
                result = activity.GetCustomer().Equals(_customer);

            return result;
        }
    }
}
