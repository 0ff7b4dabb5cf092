/*
 * Loads business-layer sales teams, either all of them, those filtered for a user and customer, or
 * those filtered for a user alone, and wraps each one in the application-layer SalesTeam. The
 * async methods run the loading inside a delegate awaited through CustomTaskScheduler. They fill a
 * local list and wrap it in a CollectionPresenter only after that await completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.SalesTeams
{
    public class SalesTeamPresenter
    {
        public async Task<CollectionPresenter<SalesTeam>> GetAllSalesTeamsAsync()
        {
            var salesTeams = new List<SalesTeam>();

            // The list is filled inside the delegate, so it must not be read until this await
            // returns.
            await CustomTaskScheduler.Schedule(() =>
            {
                var allSalesTeams = new SalesTeamCollection();
                allSalesTeams.LoadItems();
                salesTeams.AddRange(allSalesTeams.Select(salesTeam => new SalesTeam(salesTeam)));
            });

            return new CollectionPresenter<SalesTeam>(salesTeams);
        }

        public async Task<CollectionPresenter<SalesTeam>> GetSalesTeamsForUserAndCustomerAsync(User user,
            Customer customer)
        {
            var salesTeams = new List<SalesTeam>();
            await CustomTaskScheduler.Schedule(() =>
            {
                 salesTeams.AddRange(GetSalesTeamsForUserAndCustomer(user, customer));
            });
            return new CollectionPresenter<SalesTeam>(salesTeams);
        }

        /// <summary>
        /// Builds one filter from the business user and customer and loads through it. The wrapped
        /// results are materialised with ToList, so the loading is not deferred until the caller
        /// enumerates them.
        /// </summary>
        internal IEnumerable<SalesTeam> GetSalesTeamsForUserAndCustomer(User user, Customer customer)
        {
            var blSalesTagesTeams = new SalesTeamCollection();
            var builder = new SalesTeamCollectionFilterBuilder();
            builder.FilterSalesTeamForUserAndCustomer(user.BlUser, customer.BlCustomer);
            blSalesTagesTeams.LoadItems(builder);
            return blSalesTagesTeams.Select(salesTeam => new SalesTeam(salesTeam)).ToList();
        }

        /// <summary>
        /// Follows the same steps as the user-and-customer query, but the filter is on the user
        /// only.
        /// </summary>
        internal IEnumerable<SalesTeam> GetSalesTeamsForUser(User user)
        {
            var blSalesTagesTeams = new SalesTeamCollection();
            var builder = new SalesTeamCollectionFilterBuilder();
            builder.FilterSalesTeamForUserOnly(user.BlUser);
            blSalesTagesTeams.LoadItems(builder);
            return blSalesTagesTeams.Select(salesTeam => new SalesTeam(salesTeam)).ToList();
        }
    }
}
