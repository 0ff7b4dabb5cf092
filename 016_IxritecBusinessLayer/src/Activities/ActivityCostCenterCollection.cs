/*
 * Exposes the cost centers of one customer activity as a collection keyed by ACC_CostCenter over
 * AppointmentCostCenter. The default condition limits rows to the activity's APP_ID. Each item is
 * built by Load, which creates an ActivityCostCenter for the stored activity and key; that
 * constructor throws RecordNotFoundException when no row matches.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
	public class ActivityCostCenterCollection : BusinessObjectCollection<int, ActivityCostCenter>
	{
		#region Constants

		private const string OnlyActivityStatement = @"
         and AppointmentCostCenter.APP_ID = @activityId";

		private const string OnlyUserStatement = @"";
		#endregion

		#region Fields

		#region Internals

		private readonly CustomerActivity _activity;
		#endregion

		#endregion
		#region Construction and destruction

		internal ActivityCostCenterCollection(CustomerActivity activity)
			: base(primaryKeyFieldName: "ACC_CostCenter",
				   dataSource: "AppointmentCostCenter",
				   defaultConditionStatement: OnlyActivityStatement,
				   defaultConditionParameters: new DbIntParameter("activityId", activity.GetActivityInternalId()))
		{
			// Kept so Load can pass the owning activity to each item it builds.
			_activity = activity;
		}
		#endregion
		#region Interface

		internal ActivityCostCenter GetActivityCostCenter(int costCenterInternalId)
		{
			return GetObjectByInternalId(costCenterInternalId);
		}

		internal ActivityCostCenter GetActivityCostCenterAtIndex(int index)
		{
			return GetObjectAtIndex(index);
		}
		#endregion

		#region Inherited

		protected override ActivityCostCenter Load(int primaryKey)
		{
			return new ActivityCostCenter(_activity, primaryKey);
		}
		#endregion
	}
}
