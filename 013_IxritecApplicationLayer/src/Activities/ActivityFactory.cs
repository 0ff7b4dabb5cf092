/*
 * Picks the application-layer activity type from the business-layer activity's related entity.
 * Customer activities become CustomerActivity with the delete and change callbacks; all others are
 * cast to NonCustomerActivity with RelatedTo set.
 */
using Ixritec.ApplicationLayer.Users;
using BlActivities = Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityFactory
	{
		public Activity CreateActivity(BlActivities.Activity activity, User? relatedTo, System.Action<BlActivities.CustomerActivity>? deleteAction = null, System.Func<Activity, bool, System.DateTime?, System.Threading.Tasks.Task>? activityChanged = null)
		{
			Activity result;
			if (activity.RelatedEntity == BusinessLayer.Activities.RelatedEntity.Customer)
			{
				result = new CustomerActivity((BlActivities.CustomerActivity)activity, deleteAction, activityChanged);
			}
			else
			{
				result = new NonCustomerActivity((BlActivities.NonCustomerActivity)activity) { RelatedTo = relatedTo };
			}

			return result;
		}
	}
}
