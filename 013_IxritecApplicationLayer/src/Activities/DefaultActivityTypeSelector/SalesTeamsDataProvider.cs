/*
 * Supplies the default activity type selector with sales teams and activity types for one user and
 * customer pair. It gets the teams from a SalesTeamPresenter and the activity types from the
 * ActivitiesPresenter. The team list is loaded on first use and reused by every later call on the
 * same instance.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Activities.DefaultActivityTypeSelector
{
    internal class SalesTeamsDataProvider : ISalesTeamsDataProvider
    {
        public SalesTeamsDataProvider(ActivitiesPresenter activitiesPresenter, User user, Customer customer)
        {
            _user = user;
            _customer = customer;
            _activitiesPresenter = activitiesPresenter;
        }

        private readonly ActivitiesPresenter _activitiesPresenter;
        private readonly Customer _customer;
        private readonly User _user;
        /// <summary>
        /// Null until first requested; once filled it is never refreshed, so an instance reflects
        /// the teams as they were at first use.
        /// </summary>
        private IEnumerable<ApplicationLayer.SalesTeams.SalesTeam> _userCustomerSalesTeams;

        public IEnumerable<ICodelistItem> GetAllAvailableActivityTypes()
        {
            IEnumerable<ApplicationLayer.SalesTeams.SalesTeam> salesTeams = GetSalesTeamsForUserAndCustomer();
            return _activitiesPresenter.GetAllAvailableActivityTypes(salesTeams);
        }

        public IEnumerable<ISalesTeam> GetAvailableSalesTeams()
        {
            return GetSalesTeamsForUserAndCustomer();
        }

        private IEnumerable<ApplicationLayer.SalesTeams.SalesTeam> GetSalesTeamsForUserAndCustomer()
        {
            if (_userCustomerSalesTeams == null)
            {
                SalesTeamPresenter salesTeamPresenter = new SalesTeamPresenter();
                _userCustomerSalesTeams = salesTeamPresenter.GetSalesTeamsForUserAndCustomer(_user, _customer).ToList();
            }
            return _userCustomerSalesTeams;
        }

        public ISalesTeam GetDefaultSalesTeam()
        {
            // Wraps the business-layer user's default team in a new SalesTeam on each call, so
            // comparisons with it must use Equals, not reference identity.
            return new ApplicationLayer.SalesTeams.SalesTeam(_user.BlUser.DefaultSalesTeam);
        }

        public ICodelistItem GetSalesTeamDefaultActivityType(ISalesTeam salesTeam)
        {
            // The cast throws InvalidCastException for any ISalesTeam that is not an
            // ApplicationLayer SalesTeam, so only teams of that type can be passed in.
            return _activitiesPresenter.GetDefaultActivityType((ApplicationLayer.SalesTeams.SalesTeam)salesTeam);
        }
    }
}
