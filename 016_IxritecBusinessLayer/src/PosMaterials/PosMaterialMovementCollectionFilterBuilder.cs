/*
 * Narrows ProdMove queries by movement type, by the activity a movement was created on, or by its
 * user. Each method passes an SQL fragment, and for the activity and user filters a named
 * parameter, to the base builder through AddFilter. Every fragment starts with "and", so it
 * extends a where clause that already exists.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using System.Linq;

namespace Ixritec.BusinessLayer.PosMaterials
{
	public class PosMaterialMovementCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
	{
		/// <summary>
		/// Placeholder inside OnlyTypeStatement that FilterPosMaterialMovementsWithType replaces
		/// with the list of type identifiers.
		/// </summary>
		private const string PosMaterialMovementTypeMacro = "%PosMaterialMovementType%";

		private const string OnlyActivityStatement = @"
         and ProdMove.APP_ID = @activityId";

		private const string OnlyUserStatement = @"
         and ProdMove.USR_ID = @userId";

		private const string OnlyTypeStatement = @"
         and ProdMove.PM_IntType in (%PosMaterialMovementType%)";

		/// <summary>
		/// Each type is turned into its database identifier and wrapped in single quotes, and the
		/// results are joined with commas to fill the in (...) list.
		/// </summary>
		public void FilterPosMaterialMovementsWithType(params PosMaterialMovementType[] types)
		{
			var intTypeConverter = new PosMaterialMovementTypeToDbValueConverter();
			AddFilter(new Filter(OnlyTypeStatement.Replace(PosMaterialMovementTypeMacro,
				string.Join(",", types.Select(x => "'" + intTypeConverter.GetDbIdentifier(x) + "'")))));
		}

		public void FilterPosMaterialMovementsCreatedOnActivity(CustomerActivity activity)
		{
			// Matches on the activity's internal id, passed as the activityId parameter.
			AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
		}

		public void FilterPosMaterialMovementsCreatedByUser(User user)
		{
			// Matches on the user's internal id, passed as the userId parameter.
			AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId)));
		}
	}
}
