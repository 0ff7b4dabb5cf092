using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
	/// <summary>
	/// Represents activity step that contains command.
	/// </summary>
	public class ActivityStepWithCommand : ActivityStep
	{
		/// <summary>
		/// The left join finds the fulfillment row that marks this step as done for this activity
		/// alone. Rows that carry any of the other link columns are ignored. A null
		/// ActivityStepFulfillmentInternalId means the step is not done.
		/// </summary>
		private const string SelectStatement = @"
         SELECT AppointmentStep.AS_ID as ActivityStepInternalId,
                AS_RealID as Id,
                AS_Desc as Description,
                AS_Cmd as Type,
                AS_CmdParam as Parameter,
                AS_SeqNo as SequenceNumber,
                AS_Flags as Flags,
                AS_Highlighted as Highlighted,
                AS_CostCenter as CostCenter,
                ASF_ID as ActivityStepFulfillmentInternalId
         FROM AppointmentStep
         LEFT OUTER JOIN AppointmentStepFulfillment
              ON     AppointmentStep.AS_ID = AppointmentStepFulfillment.AS_ID
                 AND AppointmentStepFulfillment.FRM_ID is NULL
                 AND AppointmentStepFulfillment.ORD_TID is NULL
                 AND AppointmentStepFulfillment.TD_ID is NULL
                 AND AppointmentStepFulfillment.MTD_ID is NULL
                 AND AppointmentStepFulfillment.PLG_ID is NULL
                 AND AppointmentStepFulfillment.BSOH_ID is NULL
                 AND AppointmentStepFulfillment.BS_ID is NULL
                 AND AppointmentStepFulfillment.SFD_ID is NULL
                 AND AppointmentStepFulfillment.APP_ID = @activityInternalId
         WHERE AppointmentStep.AS_ID = @activityStepInternalId";

		/// <summary>
		/// Only the step, activity and creation time are set. The other link columns stay null, so
		/// the new row matches the join in SelectStatement.
		/// </summary>
		private const string MarkAsCompletedStatement = @"
         INSERT INTO AppointmentStepFulfillment
                (ASF_ID,
                 AS_ID,
                 APP_ID,
                 ASF_Created)
                values
                (@activityStepFulfillmentInternalId,
                 @activityStepInternalId,
                 @activityInternalId,
                 @dateCreated)";

		/// <summary>
		/// Removes the single fulfillment row by its own id.
		/// </summary>
		private const string MarkAsNotCompletedStatement = @"
          DELETE FROM AppointmentStepFulfillment
                 WHERE ASF_ID = @activityStepFulfillmentInternalId";

		private readonly CustomerActivity _activity;
		private readonly Lazy<ActivityStepAssignmentCollection> _activityStepAssignments;
		private Lazy<CodelistItem> _costCenter;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityStepWithCommand"/> class.
		/// </summary>
		/// <param name="activityStepInternalId">The activity step internal id.</param>
		/// <param name="activity">The activity.</param>
		/// <exception cref="Ixritec.BusinessLayer.Infrastructure.RecordNotFoundException"></exception>
		internal ActivityStepWithCommand(
			int activityStepInternalId,
			CustomerActivity activity)
		{
			_activity = activity;

			using (var readerRow =
				DatabaseContext.Current.Database.ExecuteQueryTopOne(
					SelectStatement,
					true, 
					new DbIntParameter("activityStepInternalId", activityStepInternalId),
					new DbIntParameter("activityInternalId", _activity.GetActivityInternalId())))
			{
				if (readerRow == null)
				{
					throw new RecordNotFoundException();
				}

				this.FillFieldsFromDataReader(readerRow);
			}

			// The assignments are read only on first access.
			_activityStepAssignments = new Lazy<ActivityStepAssignmentCollection>(() =>
				new ActivityStepAssignmentCollection(this.ActivityStepInternalId, _activity));
		}

		/// <summary>
		/// Gets the activity step internal id.
		/// </summary>
		/// <value>
		/// The activity step internal id.
		/// </value>
		public int ActivityStepInternalId { get; internal set; }

		/// <summary>
		/// Gets the id. Id is immutable location independent identifier of
		/// object.
		/// </summary>
		/// <value>
		/// The id.
		/// </value>
		public string Id { get; internal set; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public ActivityStepType Type { get; private set; }

		/// <summary>
		/// Gets the parameter.
		/// </summary>
		/// <value>
		/// The parameter.
		/// </value>
		public string Parameter { get; private set; }

		/// <summary>
		/// Gets the activity step assignments.
		/// </summary>
		/// <value>
		/// The activity step assignments.
		/// </value>
		public ActivityStepAssignmentCollection ActivityStepAssignments
		{
			get { return _activityStepAssignments.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether this is collapsed.
		/// </summary>
		/// <value>
		///   <c>true</c> if this is collapsed; otherwise, <c>false</c>.
		/// </value>
		public bool IsCollapsed { get; private set; }

		/// <summary>
		/// Gets the cost center.
		/// </summary>
		/// <value>
		/// The cost center.
		/// </value>
		public override CodelistItem CostCenter
		{
			get { return _costCenter.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether this is for windows.
		/// </summary>
		/// <value>
		///   <c>true</c> if this is for windows; otherwise, <c>false</c>.
		/// </value>
		public bool IsForWindows { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this is for ios.
		/// </summary>
		/// <value>
		///   <c>true</c> if this is for ios; otherwise, <c>false</c>.
		/// </value>
		public bool IsForIos { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this is for android.
		/// </summary>
		/// <value>
		///   <c>true</c> if this is for android; otherwise, <c>false</c>.
		/// </value>
		public bool IsForAndroid { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this is hidden if no linked objects.
		/// </summary>
		/// <value>
		///   <c>true</c> if this is hidden if no linked objects; otherwise, <c>false</c>.
		/// </value>
		public bool IsHiddenIfNoLinkedObjects { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether this is mandatory.
		/// </summary>
		/// <value>
		///   <c>true</c> if this is mandatory; otherwise, <c>false</c>.
		/// </value>
		internal bool IsMandatory { get; private set; }

		/// <summary>
		/// Marks this instance as completed.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <exception cref="System.InvalidOperationException">
		/// Cannot mark completed activity step as completed.
		/// or
		/// Cannot complete read only activity step.
		/// </exception>
		public override void MarkAsCompleted(User user)
		{
			// A step cannot be completed twice. The completion check runs before the read-only
			// check.
			if (this.ActivityStepFulfillmentInternalId.HasValue)
			{
				throw new InvalidOperationException(
					"Cannot mark completed activity step as completed.");
			}

			if (this.IsReadOnly)
			{
				throw new InvalidOperationException(
					"Cannot complete read only activity step.");
			}

			// The fulfillment id is generated for the user's device, because internal ids depend
			// on the device.
			var idGenerator = new DatabaseIdGenerator(user.Device);
			this.ActivityStepFulfillmentInternalId = idGenerator.GenerateTabId(
				DatabaseTable.ActivityStepFulfillment);

			DatabaseContext.Current.Database
				.ExecuteNonQuery(
					MarkAsCompletedStatement,
					true,
					new DbIntParameter(
						"activityStepFulfillmentInternalId",
						this.ActivityStepFulfillmentInternalId),
					new DbIntParameter(
						"activityStepInternalId",
						this.ActivityStepInternalId),
					new DbIntParameter(
						"activityInternalId",
						_activity.GetActivityInternalId()),
					new DbDateTimeParameter(
						"dateCreated",
						CurrentDateTime.Instance.Get()));
		}

		/// <summary>
		/// Marks this instance as not completed.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// Cannot mark not completed activity step as not completed.
		/// or
		/// Cannot complete read only activity step.
		/// </exception>
		public override void MarkAsNotCompleted()
		{
			if (this.ActivityStepFulfillmentInternalId == null)
			{
				throw new InvalidOperationException(
					"Cannot mark not completed activity step as not completed.");
			}

			if (this.IsReadOnly)
			{
				throw new InvalidOperationException(
					"Cannot complete read only activity step.");
			}

			DatabaseContext.Current.Database
				.ExecuteNonQuery(
					MarkAsNotCompletedStatement,
					true,
					new DbIntParameter(
						"activityStepFulfillmentInternalId",
						this.ActivityStepFulfillmentInternalId));

			// The id is cleared only after the delete has run, so a delete that throws leaves the
			// step shown as completed.
			this.ActivityStepFulfillmentInternalId = null;
		}

		/// <summary>
		/// Marks this instance as in use.
		/// </summary>
		public override void MarkAsInUse()
		{
			// CostCenter is null when the step has no cost center column value.
			CostCentersContext.Current.CostCenterTracking.ChangeTracking(
				this.CostCenter,
				_activity);
		}

		/// <summary>
		/// Fills the fields from data reader row.
		/// </summary>
		private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
		{
			this.ActivityStepInternalId = readerRow.GetIntValue("ActivityStepInternalId").GetValueOrDefault();
			this.SequenceNumber = readerRow.GetIntValue("SequenceNumber").GetValueOrDefault();
			this.Id = readerRow.GetStringValue("Id", true);
			this.Description = readerRow.GetStringValue("Description", true);
			this.Highlighted = readerRow.GetBoolValue("Highlighted").Value;

			// Each property below reads one bit from the AS_Flags column. A null column means no
			// flag is set.
			var flags = new Flags(
				readerRow.GetIntValue("Flags").GetValueOrDefault());

			this.IsMandatory = flags.IsSet(1);
			// Inverted: the step is collapsed when bit 2 is clear, so a flags value of 0 gives a
			// collapsed step.
			this.IsCollapsed = !flags.IsSet(2);
			this.IsForWindows = flags.IsSet(4);
			this.IsForIos = flags.IsSet(8);
			this.IsForAndroid = flags.IsSet(16);
			this.IsHiddenIfNoLinkedObjects = flags.IsSet(32);

			int? costCenterId = readerRow.GetIntValue("CostCenter");

			// The cost center is looked up in the codelist only when first read. A null column
			// gives a null cost center.
			this._costCenter = new Lazy<CodelistItem>(() =>
				costCenterId.HasValue
					? CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterId.Value)
					: null);

			this.ActivityStepFulfillmentInternalId = readerRow.GetIntValue("ActivityStepFulfillmentInternalId");

			var rawType = readerRow.GetIntValue("Type");
			// A null Type column gives the default ActivityStepType.
			this.Type = rawType != null ? this.ConvertRawTypeToType(rawType.Value) : default(ActivityStepType);
			this.Parameter = readerRow.GetStringValue("Parameter", true);

			// Steps of the default type or NothingToDo are read-only, so MarkAsCompleted and
			// MarkAsNotCompleted throw for them.
			this.IsReadOnly = this.Type == default(ActivityStepType) || this.Type == ActivityStepType.NothingToDo;
		}

		/// <summary>
		/// Converts the raw type to type.
		/// </summary>
		/// <param name="type">The type.</param>
		private ActivityStepType ConvertRawTypeToType(int type)
		{
			return (ActivityStepType)type;
		}
	}
}
