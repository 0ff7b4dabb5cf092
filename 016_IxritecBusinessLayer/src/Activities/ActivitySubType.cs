using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Activities
{
	/// <summary>
	/// Represent subtype of activity.
	/// </summary>
	internal class ActivitySubType
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ActivitySubType"/> class.
		/// </summary>
		public ActivitySubType(int activitySubTypeInternalId, bool hasLockedSequenceOfActivitySteps)
		{
			// Both values are fixed at construction, since the properties have no setters.
			this.ActivitySubTypeInternalId = activitySubTypeInternalId;
			this.HasLockedSequenceOfActivitySteps = hasLockedSequenceOfActivitySteps;
		}

		/// <summary>
		/// Gets the activity sub type internal id.
		/// </summary>
		public int ActivitySubTypeInternalId { get; }

		/// <summary>
		/// Gets a value indicating whether has steps in a specific order.
		/// </summary>
		/// <value>
		///   <c>true</c> if has steps in a specific order; otherwise, <c>false</c>.
		/// </value>
		public bool HasLockedSequenceOfActivitySteps { get; }
	}
}
