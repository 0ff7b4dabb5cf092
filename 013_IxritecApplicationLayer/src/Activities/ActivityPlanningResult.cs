/*
 * Bundles the outcome of planning customer activities: the planned activities, any exceptions, the
 * service result code and a one-day overlap flag, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityPlanningResult
	{
		internal ActivityPlanningResult(
			CollectionPresenter<CustomerActivity> plannedActivities,
			IEnumerable<Exception> exceptions,
			RequestActivityServiceResultType requestActivityServiceResult,
			bool plannedActivitiesOverlapOneDay)
		{
			PlannedActivities = plannedActivities;
			Exceptions = exceptions;
			RequestActivityServiceResult = requestActivityServiceResult;
			PlannedActivitiesOverlapOneDay = plannedActivitiesOverlapOneDay;
		}

		/// <summary>
		/// True only when no overlap was found, the service call returned Successful and the
		/// exception sequence is empty; Any() enumerates Exceptions, so a null sequence throws
		/// here.
		/// </summary>
		public bool Result => !PlannedActivitiesOverlapOneDay &&
			RequestActivityServiceResult.Equals(RequestActivityServiceResultType.Successful) &&
			!Exceptions.Any();

		public bool PlannedActivitiesOverlapOneDay { get; }

		public RequestActivityServiceResultType RequestActivityServiceResult { get; }

		public IEnumerable<Exception> Exceptions { get; }

		public CollectionPresenter<CustomerActivity> PlannedActivities { get; }
	}
}
