/*
 * Performs activity operations between the presenters and business-layer objects: it copies or
 * moves an activity to a new start while keeping its duration, runs service calls so that known
 * failures become a result code, and finds the step that locks a step in a locked sequence. Copy
 * and reschedule both go through SetNewActivityTimes and then save with the given user. The
 * repository holds no state, so callers create instances where they need them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.NetworkCommunication;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Users;
using DalleZo.Core.Implementations.NetworkCommunication;

namespace Ixritec.ApplicationLayer.Activities
{
	internal class ActivityRepository
	{
		const int UnauthorizedStatusCode = 401;
		
		/// <summary>
		/// The activity is handled by RelatedEntity, and anything not Customer is cast to
		/// NonCustomerActivity. The copy is saved before it is wrapped, and only the customer
		/// wrapper receives the remove callback.
		/// </summary>
		public Activity CopyActivity(Activity activity, DateTime destinationDay, User user, Action<BusinessLayer.Activities.CustomerActivity> addToFutureActivitiesList, Action<BusinessLayer.Activities.CustomerActivity> removeFromFutureActivitiesList)
		{
			Activity copiedActivity;

			if (activity.RelatedEntity == RelatedEntity.Customer)
			{
				var blCustomerActivity = ((CustomerActivity)activity).CustomerActivityBl.Copy();
				SetNewActivityTimes(blCustomerActivity, activity.ActivityBl, destinationDay);
				blCustomerActivity.Save(user);
				copiedActivity = new CustomerActivity(blCustomerActivity, removeFromFutureActivitiesList, null, null);
				// The add callback is optional; when it is null, the copy is not registered in the
				// future activities list.
				if (addToFutureActivitiesList != null)
				{
					addToFutureActivitiesList(blCustomerActivity);
				}
			}
			else
			{
				var blNonCustomerActivity = ((NonCustomerActivity)activity).NonCustomerActivityBl.Copy();
				SetNewActivityTimes(blNonCustomerActivity, activity.ActivityBl, destinationDay);
				blNonCustomerActivity.Save(user);
				copiedActivity = new NonCustomerActivity(blNonCustomerActivity);
			}

			return copiedActivity;
		}
		
		/// <summary>
		/// Runs the service call and turns known failures into a result code instead of throwing;
		/// any other exception type still propagates to the caller.
		/// </summary>
		public async Task<RequestActivityServiceResultType> Execute(Func<Task> action)
		{
			var resultType = RequestActivityServiceResultType.Successful;
			try
			{
				await action();
			}
			catch (NetworkCommunicationException ex)
			{
				// Only HTTP 401 counts as Unauthorized, and any other status code becomes
				// ActivityServiceError; this is the only failure branch that logs a warning.
				resultType = ex.HttpStatusCode == UnauthorizedStatusCode
					? RequestActivityServiceResultType.Unauthorized
					: RequestActivityServiceResultType.ActivityServiceError;
				await ApplicationSessionContext.Instance.Logger.LogWarningAsync($"ActivityService NetworkCommunicationException({ex.HttpStatusCode}) : {ex.Message}");
			}
			catch (InternetNotAvailableException)
			{
				resultType = RequestActivityServiceResultType.InternetNotAvailable;
			}
			catch (TaskCanceledException)
			{
				resultType = RequestActivityServiceResultType.TaskCanceled;
			}

			return resultType;
		}

		/// <summary>
		/// Moves the activity in place: the same object supplies the old times and receives the new
		/// ones. This works because SetNewActivityTimes reads both old values before it writes
		/// Start.
		/// </summary>
		public void RescheduleActivity(BusinessLayer.Activities.Activity activity, DateTime destinationStartTime, User user)
		{
			SetNewActivityTimes(activity, activity, destinationStartTime);
			if (activity.RelatedEntity == BusinessLayer.Activities.RelatedEntity.Customer)
			{
				((BusinessLayer.Activities.CustomerActivity)activity).Save(user);
				return;
			}

			((BusinessLayer.Activities.NonCustomerActivity)activity).Save(user);
		}
		
		/// <summary>
		/// Walks backward from index until it finds an enabled step, and returns null if every step
		/// down to position 0 is disabled. For example, with index 3, steps 3 and 2 disabled and
		/// step 1 enabled, the loop advances twice and returns step 1. index must be a valid
		/// position in the list.
		/// </summary>
		public async Task<ActivityStep> GetFirstEnabledLockingStepAsync(List<ActivityStep> activitySteps, int index)
		{
			var currentStep = activitySteps[index];
			for (var lockingStepCount = 0;
				currentStep != null && !await GetIsEnabledAsync(currentStep);
				currentStep = index - lockingStepCount >= 0 ? activitySteps[index - lockingStepCount] : null)
			{
				lockingStepCount++;
			}

			return currentStep;
		}

		/// <summary>
		/// Only steps related to an object can be disabled; every other step counts as enabled.
		/// </summary>
		async Task<bool> GetIsEnabledAsync(ActivityStep activityStep)
		{
			var isEnabled = true;
			if (activityStep is ActivityStepRelatedToObject activityStepRelatedToObject)
			{
				isEnabled = await activityStepRelatedToObject.GetIsEnabledAsync();
			}

			return isEnabled;
		}

		void SetNewActivityTimes(
			BusinessLayer.Activities.Activity newActivity,
			BusinessLayer.Activities.Activity oldActivity,
			DateTime destinationStartTime)
		{
			// Start and End must both have values. Both are read before Start is assigned, which
			// keeps the duration correct when old and new are the same object. Example: 09:00 to
			// 10:30 moved to 14:00 gives 14:00 to 15:30.
			var originalStart = oldActivity.Start.Value;
			var originalEnd = oldActivity.End.Value;
			newActivity.Start = destinationStartTime;
			// Calculate end according to same total duration of copied (or rescheduled) activity
			newActivity.End = newActivity.Start.Value.AddSeconds(originalEnd.Subtract(originalStart).TotalSeconds);
		}
	}
}
