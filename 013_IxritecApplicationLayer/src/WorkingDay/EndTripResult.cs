using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Journeys;
using AppTasks = Ixritec.ApplicationLayer.Tasks;

namespace Ixritec.ApplicationLayer.WorkingDay
{
	/// <summary>
	/// What stops or warns before the current trip is ended. TripValidator fills the lists and then
	/// calls UpdateIsEverythingOk.
	/// </summary>
	public class EndTripResult
	{
		private readonly JourneyValidation _journeyValidation;

		internal EndTripResult(Trip trip, JourneyValidation journeyValidation)
		{
			_journeyValidation = journeyValidation;
			IsTripRunning = trip != null && trip.Status == TripStatus.Running;
		}

		/// <summary>
		/// The trip can be ended only while it runs, its end journey is valid or absent, and no
		/// visit, form or task below is left to deal with. Not realized activities do not block;
		/// they are cancelled when the trip ends.
		/// </summary>
		public bool IsEverythingOk { get; private set; }

		public bool IsTripRunning { get; }

		/// <summary>
		/// A null journey validation means no end journey was required, so it counts as passed.
		/// </summary>
		public bool IsEverythingJourneyRelatedOk => _journeyValidation == null || _journeyValidation.Result;

		public CollectionPresenter<Activity> NotRealizedActivities { get; internal set; }

		public CollectionPresenter<CustomerActivity> ActivitiesWithEmptyNoVisitReason { get; internal set; }

		public CollectionPresenter<FormDefinition> NotFilledMandatoryForms { get; internal set; }

		public CollectionPresenter<AppTasks.Task> NotFilledMandatoryTasks { get; internal set; }

		public CollectionPresenter<CustomerActivity> PausedActivities { get; internal set; }

		public CollectionPresenter<CustomerActivity> InProgressActivities { get; internal set; }

		internal void UpdateIsEverythingOk()
		{
			IsEverythingOk = IsTripRunning
				&& IsEverythingJourneyRelatedOk
				&& IsEmpty(ActivitiesWithEmptyNoVisitReason)
				&& IsEmpty(NotFilledMandatoryForms)
				&& IsEmpty(NotFilledMandatoryTasks)
				&& IsEmpty(PausedActivities)
				&& IsEmpty(InProgressActivities);
		}

		private static bool IsEmpty<T>(CollectionPresenter<T> collection) where T : class
		{
			return collection == null || collection.Count == 0;
		}
	}
}
