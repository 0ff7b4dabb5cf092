/*
 * Presents one external calendar appointment through the non-customer activity interface as a
 * read-only view. Reads either pass through to the wrapped ExternalCalendarActivity or return
 * fixed values: not from the local database, source type ExternalCalendar, status Scheduled. Every
 * setter, along with saving, copying, validation and date changes, throws NotSupportedException.
 * The attendee wrapper is built on first use and cached, while the organizer wrapper is built anew
 * on each read.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;
namespace Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar
{
    using NonCustomerActivity = Ixritec.BusinessLayer.Activities.NonCustomerActivity;
    using ActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
    using ActivityPriority = Ixritec.BusinessLayer.Activities.ActivityPriority;
    using RelatedEntity = Ixritec.BusinessLayer.Activities.RelatedEntity;
    internal class NonCustomerActivityFromExternalCalendar : INonCustomerActivity
    {
        /// <summary>
        /// The wrapped appointment that every pass-through member reads. The constructor stores it
        /// without a null check, so a null argument only fails when one of those members is read.
        /// </summary>
        private readonly ExternalCalendarActivity _externalCalendarActivity;
        /// <summary>
        /// Stays null until Attendees is first read, and then holds the one wrapper that is
        /// returned on every later read.
        /// </summary>
        private AttendeesFromExternalActivity _attendees;
        internal NonCustomerActivityFromExternalCalendar(ExternalCalendarActivity externalCalendarActivity)
        {
            _externalCalendarActivity = externalCalendarActivity;
        }
        /// <summary>
        /// Members with no counterpart in an external appointment throw on any access, so code that
        /// reads them on a wrapped appointment gets NotSupportedException.
        /// </summary>
        public int? ActivityInternalId => throw new NotSupportedException();
        public TimeSpan ActualDuration => throw new NotSupportedException();
        public IUserCollection Attendees
        {
            get
            {
                // The wrapper is built from the collection the appointment exposes at first read.
                // If the appointment later hands out a different collection object, this view does
                // not see it.
                if (_attendees == null)
                {
                    _attendees = new AttendeesFromExternalActivity(_externalCalendarActivity.Attendees);
                }
                return _attendees;
            }
        }
        public string Id => throw new NotSupportedException();
        public bool IsFromLocalDatabase => false;
        public string Location => _externalCalendarActivity.Location;
        public IUser OrganizedBy
        {
            get
            {
                // Stays null when the appointment has no host. Otherwise each read wraps the host
                // in a new object, so two reads never return the same instance.
                IUser result = null;
                if (_externalCalendarActivity.Host != null)
                {
                    result = new ExternalActivityUserWrapper(_externalCalendarActivity.Host);
                }
                return result;
            }
        }
        /// <summary>
        /// The related entity is fixed at None for every wrapped appointment, whatever
        /// the source.
        /// </summary>
        public RelatedEntity RelatedEntity => RelatedEntity.None;
        /// <summary>
        /// The calendar the appointment came from serves as the activity source.
        /// </summary>
        public IActivitySource Source => _externalCalendarActivity.Calendar;
        public ActivitySourceType SourceType => ActivitySourceType.ExternalCalendar;
        public DateTime StartOfInProgressActivity => throw new NotSupportedException();
        public string UniqueIdentifier => _externalCalendarActivity.UniqueIdentifier;
        public CodelistItem Codelist1Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public CodelistItem Codelist2Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public CodelistItem Codelist3Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public CodelistItem Codelist4Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public CodelistItem Codelist5Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public CodelistItem Codelist6Value { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public decimal? DecimalField { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// The appointment title stands in for the description. It can be read, but setting it
        /// throws.
        /// </summary>
        public string Description { get => _externalCalendarActivity.Title; set => throw new NotSupportedException(); }
        public DateTime? End => _externalCalendarActivity.End;
        public int? IntegerField { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public string Note { get => _externalCalendarActivity.Note; set => throw new NotSupportedException(); }
        public CodelistItem NoVisitReason { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ActivityPriority Priority
        {
            get
            {
                // Starts at Normal and changes only for High or Low. High maps to High, Low maps
                // to Low, and any other external priority value stays Normal.
                ActivityPriority priority = ActivityPriority.Normal;
                if (_externalCalendarActivity.Priority == ExternalCalendarActivityPriority.High)
                {
                    priority = ActivityPriority.High;
                }
                else if (_externalCalendarActivity.Priority == ExternalCalendarActivityPriority.Low)
                {
                    priority = ActivityPriority.Low;
                }
                return priority;
            }
            set => throw new NotSupportedException();
        }
        public CodelistItem Purpose { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public DateTime? Start => _externalCalendarActivity.Start;
        /// <summary>
        /// Fixed at Scheduled whatever Start and End hold, so an appointment that ended yesterday
        /// still reports Scheduled.
        /// </summary>
        public ActivityStatus Status { get => BusinessLayer.Activities.ActivityStatus.Scheduled; set => throw new NotSupportedException(); }
        public string TextField { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public CodelistItem Type { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// The method is not async, so the exception is thrown at the call itself rather than being
        /// stored in a returned Task for an await to observe.
        /// </summary>
        public Task SetStartDateAsync(DateTime? startDate)
        {
            throw new NotSupportedException();
        }
        public Task SetEndDateAsync(DateTime? endDate)
        {
            throw new NotSupportedException();
        }
        public NonCustomerActivity Copy()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Nothing is ever written back to the external calendar through this view, because saving
        /// always throws.
        /// </summary>
        public void Save(User user)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Validation is not available for appointments wrapped this way, whatever status is passed
        /// in.
        /// </summary>
        public NonCustomerActivityValidation Validate(ActivityStatus validateStatus)
        {
            throw new NotSupportedException();
        }
    }
}
