/*
 * Wraps an activity record behind the IActivity interface and exposes its fields as calendar-item
 * properties, while subclasses supply type-specific queries and deletion through the abstract
 * members. One constructor accepts any IActivity and copies its local-database flag. The other
 * takes a business-layer activity, wraps it in BlWrapperActivity, keeps it as ActivityBl and
 * always marks the item as local. Start, End and the cached CalendarDate all read through
 * SourceActivity, and GetSourceAsync reads the source on the custom task scheduler.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityActionsValidations;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
	public abstract class Activity : ICalendarItem
	{
		/// <summary>
		/// Cache for CalendarDate; _calendarDateForStart records the Start value the cached date
		/// was computed from, so a moved Start causes a fresh lookup.
		/// </summary>
		private DateTime? _calendarDate;
		private DateTime? _calendarDateForStart;

		public abstract Task<bool> CanReorderActivityAsync();

		internal abstract Task<bool> CanReorderActivityInternalAsync();

		public abstract Task<bool> GetIsReschedulableAsync();

		public abstract Task<CodelistItem> GetPurposeAsync();

		public abstract Task<CodelistItem> GetNoVisitReasonAsync();

		public abstract Task<ActivityTypeCodelistItem> GetTypeAsync();

		public abstract Task<DeleteActivityValidation> CanDeleteActivityAsync();

		public abstract Task<RequestActivityServiceResult<DeleteActivityValidation>> DeleteActivityAsync();

		internal Activity(IActivity activity)
		{
			SourceActivity = activity;
			IsFromLocalDatabase = activity.IsFromLocalDatabase;
		}

		internal Activity(BusinessLayer.Activities.Activity activity)
		{
			SourceActivity = new BlWrapperActivity(activity);
			IsFromLocalDatabase = true;
			ActivityBl = activity;
		}

		public CalendarItemType CalendarItemType => CalendarItemType.Activity;

		[StringLength(128)]
		public string Description => SourceActivity.Description;

		/// <summary>
		/// End and Start unwrap nullable values with .Value, so reading them throws
		/// InvalidOperationException when the source has no value.
		/// </summary>
		public DateTime End => SourceActivity.End!.Value;

		public DateTime CalendarDate
		{
			get
			{
				// The date is looked up again when none is cached (including after
				// ResetCalendarDate) or when Start differs from the one last used.
				if (_calendarDate == null || _calendarDateForStart != Start)
				{
					_calendarDateForStart = Start;
					// Local-database activities are resolved for the current session user; all
					// others pass null as the user.
					_calendarDate = CalendarDateStorage.Instance.GetCalendarDate(IsFromLocalDatabase ? ApplicationSessionContext.Instance.CurrentUser : null, _calendarDateForStart.Value);
				}
				
				return _calendarDate.Value;
			}
		}

		public string Note => SourceActivity.Note;

		/// <summary>
		/// For example, Start 9:00 and End 10:30 give a duration of 1:30.
		/// </summary>
		public TimeSpan PlannedDuration => End.Subtract(Start);

		public ActivityPriority Priority => (ActivityPriority)SourceActivity.Priority;

		public ActivitySourceType SourceType => SourceActivity.SourceType;

		public DateTime Start => SourceActivity.Start!.Value;

		public ActivityStatus Status => (ActivityStatus)SourceActivity.Status;

		public virtual string UniqueIdentifier => SourceActivity.UniqueIdentifier;

		public bool IsFromLocalDatabase { get; protected set; }

		public int? ActivityInternalId => SourceActivity.ActivityInternalId;

		public RelatedEntity RelatedEntity => (RelatedEntity)SourceActivity.RelatedEntity;

		internal BusinessLayer.Activities.Activity? ActivityBl { get; }

		internal IActivity SourceActivity { get; }

		public override bool Equals(object obj)
		{

			// Two activities are equal when both source identifiers are non-null and match; if
			// either is null, this falls back to object reference equality.
			var result = obj is Activity activity && activity.SourceActivity.UniqueIdentifier != null && SourceActivity.UniqueIdentifier != null
				? SourceActivity.UniqueIdentifier == activity.SourceActivity.UniqueIdentifier
				: base.Equals(obj);

			return result;
		}

		public async Task<IActivitySource?> GetSourceAsync()
		{
			IActivitySource? result = null;

			// The Source property is read inside the scheduled action and handed out through the
			// captured local variable.
			await CustomTaskScheduler.Schedule(() =>
			{
				result = SourceActivity.Source;
			});

			return result;
		}

		internal void ResetCalendarDate()
		{
			_calendarDate = null;
		}
	}
}
