/*
 * Loads one cost-center row for an activity from AppointmentCostCenter, keyed by the activity's
 * internal id and the cost-center id. The constructor runs the query, throws
 * RecordNotFoundException when no row matches, and otherwise copies the row into properties. The
 * codelist item is looked up lazily on the first read of CostCenter, while Duration is converted
 * from stored seconds at load time.
 */
using System;

using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
	public class ActivityCostCenter
	{
		#region Statements
		private const string SelectStatement = @"
         select AppointmentCostCenter.ACC_CostCenter as CostCenter,
                AppointmentCostCenter.ACC_Duration as Duration
         from AppointmentCostCenter
         where AppointmentCostCenter.APP_ID = @activityId
           and AppointmentCostCenter.ACC_CostCenter = @costCeneterId";
		#endregion
		#region Fields

		#region Internals

		private Lazy<CodelistItem> _costCenter;
		#endregion

		#endregion

		#region Construction

		internal ActivityCostCenter(Activity activity, int costCenterInternalId)
		{
			using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectStatement, true,
				new DbIntParameter("activityId", activity.GetActivityInternalId()),
				new DbIntParameter("costCeneterId", costCenterInternalId)))
			{
				// With no row for this activity and cost-center pair, construction stops here.
				if (readerRow == null)
					throw new RecordNotFoundException();

				FillFieldsFromDataReader(readerRow);
			}
		}
		#endregion

		#region Interface

		public CodelistItem CostCenter
		{
			get { return _costCenter.Value; }
		}

		public TimeSpan Duration { get; private set; }
		#endregion

		#region Privates

		private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
		{
			var costCenterId = readerRow.GetIntValue("CostCenter");
			// The lookup waits until CostCenter is first read; a null column makes CostCenter
			// null.
			_costCenter = new Lazy<CodelistItem>(() =>
			{
				if (costCenterId == null)
					return null;

				return CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterId.Value);
			});

			// Stored as whole seconds, so 5400 becomes 1:30:00; a null column gives zero.
			Duration = new TimeSpan(0, 0, 0, readerRow.GetIntValue("Duration").GetValueOrDefault());
		}
		#endregion
	}
}
