/*
 * Wraps a business-layer trip for the application layer, passing its fields through and deriving
 * calendar date, status and elapsed duration. Day-end summaries of activities, forms and tasks are
 * delegated to a DayEndSummaryPresenter that is built lazily on first use, so constructing a Trip
 * does no summary work. The end-of-trip journey is found through the user's in-progress driver's
 * log while the trip is running and is cached in a field, which GetActualEndTripJourneyAsync
 * reuses. Business-layer reads run inside CustomTaskScheduler.Schedule.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Journeys;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.ApplicationLayer.WorkingDay
{
	public class Trip
	{
		private Lazy<DayEndSummaryPresenter> _dayEndSummaryPresenter;
		private BusinessLayer.WorkingDay.Trip _trip;
		private EndTripJourney _actualEndTripJourney;

		internal Trip(BusinessLayer.WorkingDay.Trip trip)
		{
			_trip = trip;
			_actualEndTripJourney = null;

			CreateDayEndSummaryPresenter();
		}

		public string Id => _trip.Id;

		public string Number => _trip.Number;
				
		/// <summary>
		/// Assumes the business trip has a start. Nullable.Value throws InvalidOperationException
		/// when it has none, and Duration, CalendarDate and the summary presenter all depend on
		/// this.
		/// </summary>
		public DateTime Start => _trip.Start.Value;
		
		public DateTime? End => _trip.End;
		
		public DateTime CalendarDate => CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser, Start);
		
		public string TextField => _trip.TextField;
		
		public int? IntegerField => _trip.IntegerField;
		
		public decimal? DecimalField => _trip.DecimalField;

		public TripStatus Status => (TripStatus)_trip.Status;
		
		/// <summary>
		/// Measured from the start to the clock supplied by CurrentDateTime; End is not consulted.
		/// For example, a start at 08:00 with now at 10:30 gives 2 h 30 min.
		/// </summary>
		public TimeSpan Duration => CurrentDateTime.Instance.Get() - _trip.Start.Value;
		
		internal BusinessLayer.WorkingDay.Trip BlTrip => _trip;

		public async Task<EndTripJourney> GetEndTripJourneyAsync()
		{
			// Only a running trip looks up the journey. For any other status, the cached value is
			// returned, which is null unless an earlier lookup found a log.
			if (Status.Equals(TripStatus.Running))
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var driversLogCollectionFilterBuilder = new DriversLogCollectionFilterBuilder();
					driversLogCollectionFilterBuilder.FitlerInProgressDriversLog();
					var driversLogCollection = ApplicationSessionContext.Instance.CurrentUser.BlUser.DriversLogs;
					driversLogCollection.LoadItems(driversLogCollectionFilterBuilder);
					// The filter limits the load to in-progress logs and only the first item is
					// used. If that item is not an InProgressDriversLog, the cast yields null and
					// the cached journey is left unchanged.
					var inProgressDriversLog = driversLogCollection.FirstOrDefault() as InProgressDriversLog;
					if (inProgressDriversLog != null)
					{
						_actualEndTripJourney = new EndTripJourney(inProgressDriversLog);
					}
				});
			}

			return _actualEndTripJourney;
		}

		public async Task<CollectionPresenter<Activity>> GetPendingActivitiesAsync()
		{
			return await _dayEndSummaryPresenter.Value.GetPendingActivitiesAsync();
		}

		public async Task<CollectionPresenter<Activity>> GetActivitiesAsync(params ActivityStatus[] statuses)
		{
			return await _dayEndSummaryPresenter.Value.GetActivitiesAsync(statuses);
		}

		public async Task<CollectionPresenter<FormAnswer>> GetCompletedFormsAsync()
		{
			return await _dayEndSummaryPresenter.Value.GetCompletedFormsAsync();
		}

		public async Task<CollectionPresenter<FormDefinition>> GetUnCompletedFormsAsync()
		{
			return await _dayEndSummaryPresenter.Value.GetUnCompletedFormsAsync();
		}

		public async Task<CollectionPresenter<ExecutionTask>> GetCompletedTasksAsync()
		{
			return await _dayEndSummaryPresenter.Value.GetCompletedTasksAsync();
		}

		public async Task<CollectionPresenter<ExecutionTask>> GetUncompletedTasksAsync()
		{
			return await _dayEndSummaryPresenter.Value.GetUncompletedTasksAsync();
		}

		/// <summary>
		/// The codelist is read on the scheduler, then narrowed to items that do not require a
		/// photo before being turned into presenter values.
		/// </summary>
		public static async Task<CollectionPresenter<ActivityNoVisitReasonCodelistItem>> GetNoVisitReasonPossibleValuesAsync()
		{
			NoVisitReasonCodelistItemCollection noVisitReasonCodelist = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				noVisitReasonCodelist = Ixritec.BusinessLayer.Activities.Activity.NoVisitReasonPossibleValues;
			});
			
			var filterBuilder = new NoVisitReasonCodelistItemCollectionFilterBuilder();
			filterBuilder.FilterCodelistsWithoutMandatoryPhotoOnly();
			return await noVisitReasonCodelist.GetActivityNoVisitReasonCodelistValuesAsync(filterBuilder);
		}

		public async Task<decimal> GetTotalNotDepositedValueAsync()
		{
			var result = default(decimal);
			// The business-layer call runs on the scheduler and its value is written to the
			// captured local, which is returned only after the awaited block finishes.
			await CustomTaskScheduler.Schedule(() => { result = _trip.GetTotalNotDepositedValue(); });

			return result;
		}

		/// <summary>
		/// Returns the cached journey when one exists so repeated end checks skip the reload.
		/// Otherwise it falls back to a fresh lookup, which returns null for a trip that is not
		/// running.
		/// </summary>
		internal async Task<EndTripJourney> GetActualEndTripJourneyAsync()
		{
			return _actualEndTripJourney ?? await GetEndTripJourneyAsync();
		}
		
		/// <summary>
		/// The factory runs on first access to Value, so it reads the current user at that moment
		/// rather than at construction. It passes this trip and its Start.
		/// </summary>
		private void CreateDayEndSummaryPresenter()
		{
			_dayEndSummaryPresenter = new Lazy<DayEndSummaryPresenter>(() =>
				new DayEndSummaryPresenter(this, ApplicationSessionContext.Instance.CurrentUser, Start)
			);
		}
	}
}
