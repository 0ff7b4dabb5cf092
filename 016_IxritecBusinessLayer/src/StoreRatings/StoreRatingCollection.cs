/*
 * Lists the store ratings of one customer for one sales team, keyed by activity id. The base
 * collection receives a key column, a joined table expression, extra conditions and their
 * parameters. Load turns each key into a StoreRating, which runs its own query. Only appointments
 * with a history row for the team and a closed status are selected.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.StoreRatings
{
   public class StoreRatingCollection : BusinessObjectCollection<int, StoreRating>
   {
      #region Statements Query's

      /// <summary>
      /// The inner join leaves out appointments that have no history row for this team, unlike the
      /// outer join StoreRating uses.
      /// </summary>
      private const string StoreRatingsStatement =
         @"
         Appointment
            join StoreRatingHistory
              on StoreRatingHistory.APP_ID = Appointment.APP_ID
             and StoreRatingHistory.ST_ID = @salesTeamId";

      private const string OnlyCustomerStatement =
         @"
         and Appointment.CUS_ID = @customerId";

      private const string OnlyStatusActStatement =
         @"
         and Appointment.APP_Status = @statusClosed ";

      #endregion

      private readonly User _user;
      private readonly Customer _customer;
      private readonly SalesTeam _salesTeam;
      private readonly IStoreRatingFormater _storeRatingFormater;

      internal StoreRatingCollection(User user, Customer customer, SalesTeam salesTeam,
         IStoreRatingFormater storeRatingFormater)
         : base(
            "Appointment.APP_ID as ActivityId", StoreRatingsStatement, OnlyCustomerStatement + OnlyStatusActStatement,
            new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
            new DbIntParameter("customerId", customer.CustomerInternalId),
            new DbIntParameter("statusClosed", (int) ActivityStatus.Closed))
      {
         _user = user;
         _customer = customer;
         _salesTeam = salesTeam;
         _storeRatingFormater = storeRatingFormater;

         // Sorts by the appointment start converted with SQLite's datetime and 'localtime', then
         // by APP_ID. This gives appointments with the same start a stable order.
         SetItemsOrder(new SortingDescription("datetime(Appointment.APP_START,'localtime')", SortingDirection.Ascending),
            new SortingDescription("Appointment.APP_ID", SortingDirection.Ascending));
      }

      public StoreRating GetStoreRatingAtIndex(int index)
      {
         // The index is passed unchanged to the base GetObjectAtIndex.
         return GetObjectAtIndex(index);
      }

      protected override StoreRating Load(int primaryKey)
      {
         // Every key here comes from a closed appointment, so the new StoreRating keeps its stored
         // rating and XML.
         return new StoreRating(primaryKey, _user, _customer, _salesTeam, _storeRatingFormater);
      }
   }
}
