using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Activities
{
	/// <summary>
	/// Business object that represents activity step group.
	/// </summary>
	public class ActivityStepGroup
	{
		/// <summary>
		/// Loads one group by internal id. The Locked, VirtualGroup, Label and SourceGroup columns
		/// may be null, and those nulls are filled in from the source group later.
		/// </summary>
		private const string SelectStatement = @"
         SELECT ASG_ID as ActivityStepGroupInternalId,
                ASG_RealID as Id,
                ASG_Label as Label,
                ASG_SeqNo as SequenceNumber,
                ASG_VirtualGroup as VirtualGroup,
                ASG_Locked as Locked,
                ASG_SourceGroup as SourceGroupId
         FROM AppointmentStepGroup
         WHERE AppointmentStepGroup.ASG_ID = @activityStepGroupInternalId";

		/// <summary>
		/// The steps are read only on first access to ActivitySteps.
		/// </summary>
		private readonly Lazy<ActivityStepCollection> _activityStepCollection;
		private int? _sourceGroupId;
		private string _label;
		private bool? _hasLockedSequence;
		private bool? _isVirtual;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityStepGroup"/> class.
		/// </summary>
		/// <param name="activityStepGroupInternalId">The activity step group internal id.</param>
		/// <param name="activity">The activity.</param>
		internal ActivityStepGroup(int activityStepGroupInternalId, CustomerActivity activity)
		{
			// The flag columns are kept nullable here so that a missing value can be taken from
			// the source group instead.
			using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
				SelectStatement,
				true, 
				new DbIntParameter("activityStepGroupInternalId", activityStepGroupInternalId)))
			{
				if (readerRow == null)
				{
					// An id with no matching row throws rather than producing an empty group.
					throw new RecordNotFoundException();
				}

				this.FillFieldsFromDataReader(readerRow, activity);
			}

			// The source group is built with this same constructor, so its own source link is
			// resolved first. A chain of links is followed until a group without a source is
			// reached.
			var sourceGroup = _sourceGroupId.HasValue
				? new ActivityStepGroup(_sourceGroupId.Value, activity)
				: null;

			// These must run after FillFieldsFromDataReader, because they read the raw nullable
			// fields it sets.
			this.SetHasLockedSequence(_hasLockedSequence, sourceGroup);
			this.SetIsVirtual(_isVirtual, sourceGroup);
			this.SetLabel(_label, sourceGroup);

			// A group that has a source group lists that group's steps, not its own. For example,
			// group 7 with source 3 shows the steps of group 3.
			_activityStepCollection = new Lazy<ActivityStepCollection>(() =>
				new ActivityStepCollection(
					_sourceGroupId ?? this.ActivityStepGroupInternalId,
					activity));
		}

		/// <summary>
		/// Gets the activity steps that this step group contains.
		/// </summary>
		/// <value>
		/// The activity steps.
		/// </value>
		public ActivityStepCollection ActivitySteps
		{
			get { return _activityStepCollection.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether this step group has locked sequence.
		/// </summary>
		/// <value>
		///   <c>true</c> if this step group has locked sequence; otherwise, <c>false</c>.
		/// </value>
		public bool HasLockedSequence { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this step group is virtual.
		/// </summary>
		/// <value>
		///   <c>true</c> if this step group is virtual; otherwise, <c>false</c>.
		/// </value>
		public bool IsVirtual { get; private set; }

		/// <summary>
		/// Gets the label.
		/// </summary>
		/// <value>
		/// The label.
		/// </value>
		public string Label { get; private set; }

		/// <summary>
		/// Gets the activity step group internal id. Internal identifier is location
		/// dependent identifier, it changes based on the device on which data is
		/// stored.
		/// </summary>
		/// <value>
		/// The internal id.
		/// </value>
		public int ActivityStepGroupInternalId { get; private set; }

		/// <summary>
		/// Gets the id. Id is immutable location independent identifier of
		/// object.
		/// </summary>
		/// <value>
		/// The id.
		/// </value>
		internal string Id { get; private set; }

		/// <summary>
		/// Gets the sequence number.
		/// </summary>
		/// <value>
		/// The sequence number.
		/// </value>
		internal int SequenceNumber { get; private set; }

		/// <summary>
		/// Fills the fields from data reader row.
		/// </summary>
		private void FillFieldsFromDataReader(
			DbDataReaderRow readerRow,
			CustomerActivity activity)
		{
			this.ActivityStepGroupInternalId = readerRow.GetIntValue("ActivityStepGroupInternalId").GetValueOrDefault();
			this.Id = readerRow.GetStringValue("Id", true);
			this.SequenceNumber = readerRow.GetIntValue("SequenceNumber").GetValueOrDefault();
			_label = readerRow.GetStringValue("Label", true);
			_isVirtual = readerRow.GetBoolValue("VirtualGroup");
			_hasLockedSequence = readerRow.GetBoolValue("Locked");
			_sourceGroupId = readerRow.GetIntValue("SourceGroupId");
		}

		/// <summary>
		/// Sets whether this has locked sequence.
		/// </summary>
		private void SetHasLockedSequence(
			bool? directValue,
			ActivityStepGroup sourceGroup)
		{
			// With a source group, a null own value is inherited from it. Without one, a null
			// value means false.
			if (sourceGroup != null)
			{
				this.HasLockedSequence = directValue ?? sourceGroup.HasLockedSequence;
			}
			else
			{
				this.HasLockedSequence = directValue.HasValue && directValue.Value;
			}
		}

		/// <summary>
		/// Sets whether this is virtual.
		/// </summary>
		private void SetIsVirtual(
			bool? directValue,
			ActivityStepGroup sourceGroup)
		{
			if (sourceGroup != null)
			{
				this.IsVirtual = directValue ?? sourceGroup.IsVirtual;
			}
			else
			{
				this.IsVirtual = directValue.HasValue && directValue.Value;
			}
		}

		/// <summary>
		/// Sets the label.
		/// </summary>
		private void SetLabel(
			string directValue,
			ActivityStepGroup sourceGroup)
		{
			// Without a source group the label can stay null.
			if (sourceGroup != null)
			{
				this.Label = directValue ?? sourceGroup.Label;
			}
			else
			{
				this.Label = directValue;
			}
		}
	}
}
