/*
 * Holds the activities removed by a delete operation, as a collection presenter fixed at
 * construction.
 */
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityDeletingResult
	{
		internal ActivityDeletingResult(CollectionPresenter<Activity> deletedActivities)
		{
			DeletedActivities = deletedActivities;
		}

		public CollectionPresenter<Activity> DeletedActivities { get; }
	}
}
