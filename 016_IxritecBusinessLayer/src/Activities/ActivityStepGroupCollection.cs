using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
	/// <summary>
	/// Collection of <see cref="ActivityStepGroup"/>s. Represents list of 
	/// activity step groups predefined for sub type of activity. 
	/// </summary>
	public class ActivityStepGroupCollection : BusinessObjectCollection<int, ActivityStepGroup>
	{
		/// <summary>
		/// Limits the collection to groups defined for the activity's sub type.
		/// </summary>
		private const string OnlyActivitySubTypeDefaultCondition = @" 
         AND MainAppointmentStepGroup.AST_ID = @activitySubTypeInternalId";

		/// <summary>
		/// Keeps groups that have no source group, or whose source group row exists. A group that
		/// points at a missing source is left out, because loading it would throw
		/// RecordNotFoundException.
		/// </summary>
		private const string OnlyWithEmptyOrNotBlindLinkToSourceGroupCondition = @" AND
         (    MainAppointmentStepGroup.ASG_SourceGroup is NULL 
           OR (select 1
                 from AppointmentStepGroup
                where AppointmentStepGroup.ASG_ID = MainAppointmentStepGroup.ASG_SourceGroup))";

		private readonly CustomerActivity _activity;

		internal ActivityStepGroupCollection(CustomerActivity activity)
			: base(
				"MainAppointmentStepGroup.ASG_ID",
				"AppointmentStepGroup as MainAppointmentStepGroup")
		{
			_activity = activity;

			SetActivitySubTypeDefaultCondition();

			// Groups are listed by ascending sequence number.
			SetItemsOrder(
				new SortingDescription(
					"MainAppointmentStepGroup.ASG_SeqNo",
					SortingDirection.Ascending));
		}

		/// <summary>
		/// Gets the activity step group identified by activity step group internal id.
		/// </summary>
		/// <param name="activityStepGroupInternalId">The activity step group internal id.</param>
		public ActivityStepGroup GetActivityStepGroup(int activityStepGroupInternalId)
		{
			return this.GetObjectByInternalId(activityStepGroupInternalId);
		}

		/// <summary>
		/// Gets the activity step group at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		public ActivityStepGroup GetActivityStepGroupAtIndex(int index)
		{
			return this.GetObjectAtIndex(index);
		}

		/// <summary>
		/// Refreshes the collection.
		/// </summary>
		public void RefreshCollection()
		{
			// The old condition is cleared first so that conditions do not pile up. Re-adding it
			// reads SubType again, so a changed sub type takes effect.
			this.ClearDefaultCondition();
			this.SetActivitySubTypeDefaultCondition();
		}

		/// <summary>
		/// Loads the <see cref="ActivityStepGroup"/> with the specified activity step group internal id.
		/// This is derived from <see cref="BusinessObjectCollection{TInternalId, TBusinessObject}.Load"/>.
		/// </summary>
		/// <param name="activityStepGroupInternalId">The activity step group internal id.</param>
		protected override ActivityStepGroup Load(int activityStepGroupInternalId)
		{
			return new ActivityStepGroup(activityStepGroupInternalId, _activity);
		}

		private void SetActivitySubTypeDefaultCondition()
		{
			string condition = OnlyActivitySubTypeDefaultCondition + OnlyWithEmptyOrNotBlindLinkToSourceGroupCondition;

			var defaultConditionParameters = new DbParameter[]
			{
				new DbIntParameter(
					"activitySubTypeInternalId", 
					_activity.SubType?.ActivitySubTypeInternalId)
			};

			this.AddDefaultCondition(
				condition,
				defaultConditionParameters);
		}
	}
}
