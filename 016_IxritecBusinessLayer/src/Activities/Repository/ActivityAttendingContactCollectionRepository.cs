/*
 * Loads the contacts attending a customer activity from the database and returns them keyed by
 * contact id.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities.Repository {
	internal class ActivityAttendingContactCollectionRepository {
		/// <summary>
		/// Picks the activity's AppointmentContact rows whose customer is linked through CustomerST
		/// to the given sales team.
		/// </summary>
		private const string SelectActivityAttendingContacts =
			@"
         select AppointmentContact.ACO_ID
           from AppointmentContact         
          where AppointmentContact.APP_ID = @activityId 
            and exists ( select 1
                           from CustomerST
                          where CustomerST.CUS_ID = AppointmentContact.CUS_ID
                            and CustomerST.ST_ID = @defaultSalesTeamId)";

		internal Dictionary<int, ActivityAttendingContact> FillActivityAttendingContactCollection( CustomerActivity activity, User user ) {
			Dictionary<int, ActivityAttendingContact> repository = new Dictionary<int, ActivityAttendingContact>();

			using ( var reader = DatabaseContext.Current.Database.ExecuteQuery( SelectActivityAttendingContacts,
				true,
				new Infrastructure.Database.DbWrappers.DbIntParameter( "activityId", activity.ActivityInternalId ),
				new Infrastructure.Database.DbWrappers.DbIntParameter( "defaultSalesTeamId", user.DefaultSalesTeam.SalesTeamInternalId ) ) ) {
				foreach ( var row in reader ) {
					// A null ACO_ID becomes 0 before the ActivityAttendingContact is built from
					// it.
					var activityAttendingContact = new ActivityAttendingContact( row.GetIntValue( "ACO_ID" ).GetValueOrDefault() );
					// A null contact id becomes key 0. Dictionary.Add throws ArgumentException if
					// two rows resolve to the same key.
					repository.Add( activityAttendingContact.CustomerContact.ContactInternalId.GetValueOrDefault(), activityAttendingContact );
				}
			}

			return repository;
		}
	}
}
