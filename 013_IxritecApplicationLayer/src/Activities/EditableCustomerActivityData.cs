/*
 * Holds the editable fields of a customer activity and decides, in the setters of Start, End,
 * Priority, Purpose and Type, whether each change is allowed for the activity's status and
 * confirmation. The internal constructor fixes the status and confirmation flag, so most Can...
 * permissions stay the same for an instance. CanChangeStartAndEndTime also depends on a flag set
 * through SetCanChangeConfirmedActivityTime. The internal Set... methods write the backing fields
 * without any check, so loading code can store values the public setters would reject. Two static
 * helpers judge whether a start moment is late enough by comparing it with the first value of the
 * pair that CalendarDateStorage.GetDayTime returns.
 */
using System;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Activities
{
    public class EditableCustomerActivityData
    {
        /// <summary>
        /// Fixed at construction, together with _wasConfirmed; every Can... permission below reads
        /// it.
        /// </summary>
        private readonly ActivityStatus _activityStatus;

        private DateTime _end;
        private ActivityPriority _priority;
        private CodelistItem _purpose;
        private DateTime _start;
        private CodelistItem _type;
        public CodelistItem Codelist1Value { get; set; }
        public CodelistItem Codelist2Value { get; set; }
        public CodelistItem Codelist3Value { get; set; }
        public CodelistItem Codelist4Value { get; set; }
        public CodelistItem Codelist5Value { get; set; }
        public CodelistItem Codelist6Value { get; set; }

        [Core.Attributes.MaxCountOfDigits(14)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string Description { get; set; }

        public DateTime End
        {
            get => _end;
            set
            {
                // End has no same-day check: when only the time may change, End still accepts a
                // value on any date.
                if (!CanChangeStartAndEndDate && !CanChangeStartAndEndTime) throw new InvalidOperationException();

                _end = value;
            }
        }

        public int? IntegerField { get; set; }

        public CodelistItem NoOrderReason { get; set; }

        public string Note { get; set; }

        public CodelistItem NoVisitReason { get; set; }

        public CodelistItem OutOfPositionStartReason { get; set; }

        public CodelistItem OutOfPositionEndReason { get; set; }

        public ActivityPriority Priority
        {
            get => _priority;
            set
            {
                if (!CanChangePriority) throw new InvalidOperationException();

                _priority = value;
            }
        }

        public CodelistItem Purpose
        {
            get => _purpose;
            set
            {
                if (!CanChangePurpose) throw new InvalidOperationException();

                _purpose = value;
            }
        }

        public DateTime Start
        {
            get => _start;
            set
            {
                // When only time changes are allowed, the new value must keep the current start
                // date. If _start is 09:00 on some day, 10:30 that day is accepted, but any time
                // on the next day throws.
                if (CanChangeStartAndEndDate)
                    _start = value;
                else if (CanChangeStartAndEndTime && _start.Date == value.Date)
                    _start = value;
                else throw new InvalidOperationException();
            }
        }

        [System.ComponentModel.DataAnnotations.StringLength(1288)]
        public string TextField { get; set; }

        public CodelistItem Type
        {
            get => _type;
            set
            {
                if (!CanChangeActivityType) throw new InvalidOperationException();

                _type = value;
            }
        }

        public User User { get; set; }

        public StandardizedPhoto CancelPhoto
        {
            // Readable only inside the assembly, so outside code can set the photo but not read it
            // back.
            internal get => _cancelPhotoStandardized;
            set => _cancelPhotoStandardized = value;
        }

        internal BlobFile CancelPhotoBlobFile { get; set; }
        internal bool AllowedRefreshCalendar { get; set; }
        private StandardizedPhoto _cancelPhotoStandardized;
        private bool _wasConfirmed;
        /// <summary>
        /// Off by default, so a Confirmed activity keeps its times until
        /// SetCanChangeConfirmedActivityTime(true) is called.
        /// </summary>
        private bool _canChangeConfirmedActivityTime = false;
        
        internal EditableCustomerActivityData(ActivityStatus activityStatus, bool wasConfirmed)
        {
            _activityStatus = activityStatus;
            _wasConfirmed = wasConfirmed;

            // Starts enabled; only code in the assembly can read or change it.
            AllowedRefreshCalendar = true;
        }

        /// <summary>
        /// Unlike priority and purpose, the type is also locked once the activity was confirmed.
        /// </summary>
        public bool CanChangeActivityType =>
            _activityStatus != ActivityStatus.Cancelled && _activityStatus != ActivityStatus.Closed && !_wasConfirmed;

        public bool CanChangePriority =>
            _activityStatus != ActivityStatus.Cancelled && _activityStatus != ActivityStatus.Closed;

        /// <summary>
        /// Gets the current user's calendar date for the present moment and asks GetDayTime for
        /// that single day. Returns true when dateTime is at or after the first value of the
        /// returned pair. All work is synchronous, so the task is already completed when it is
        /// returned.
        /// </summary>
        public static System.Threading.Tasks.Task<bool> CanChangeStartDateForSave(DateTime dateTime)
        {
            var nowDate = CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser,
                CurrentDateTime.Instance.Get());
            var result = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser,
                nowDate.Date, nowDate.Date);
          
            return System.Threading.Tasks.Task.FromResult(dateTime >= result.Item1);
        }

        /// <summary>
        /// With a current trip in one of the two multiday trip modes, the comparison uses the
        /// trip's calendar date instead of today's. With no trip, or with any other mode, it falls
        /// back to CanChangeStartDateForSave.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> CanChangeStartDateForStartAsync(DateTime dateTime)
        {
            bool resultForTripModes = false;
            if (ApplicationSessionContext.Instance.CurrentTrip != null)
            {
                var tripMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripModeAsync();
                if (tripMode == Ixritec.ApplicationLayer.WorkingDay.TripMode.MultidayStartDayTimeNotConsidered || tripMode == Ixritec.ApplicationLayer.WorkingDay.TripMode.MultidayStartDayTimeConsidered)
                   {
                       var result = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser,
                           ApplicationSessionContext.Instance.CurrentTrip.CalendarDate, ApplicationSessionContext.Instance.CurrentTrip.CalendarDate);
                       // Returns early, so the fallback below runs only for trips in a
                       // non-multiday mode.
                       return dateTime >= result.Item1;
                   }
                resultForTripModes = await CanChangeStartDateForSave(dateTime);
            }
            else
            {
                resultForTripModes = await CanChangeStartDateForSave(dateTime);
            }   
            return resultForTripModes;
        }
        public bool CanChangePurpose =>
            _activityStatus != ActivityStatus.Cancelled && _activityStatus != ActivityStatus.Closed;

        public bool CanChangeStartAndEndDate => _activityStatus == ActivityStatus.Scheduled;

        /// <summary>
        /// &amp;&amp; binds tighter than ||: Scheduled always allows time changes, and Confirmed
        /// allows them only when the flag is set.
        /// </summary>
        public bool CanChangeStartAndEndTime =>
            _activityStatus == ActivityStatus.Scheduled ||
            _activityStatus == ActivityStatus.Confirmed && _canChangeConfirmedActivityTime;

        /// <summary>
        /// These Set... methods skip every permission check and let code in the assembly load
        /// existing values.
        /// </summary>
        internal void SetEnd(DateTime end)
        {
            _end = end;
        }
        internal void SetPriority(ActivityPriority priority)
        {
            _priority = priority;
        }
        internal void SetPurpose(CodelistItem purpose)
        {
            _purpose = purpose;
        }
        internal void SetStart(DateTime start)
        {
            _start = start;
        }
        internal void SetType(CodelistItem type)
        {
            _type = type;
        }
        internal void SetCanChangeConfirmedActivityTime(bool canChange)
        {
            _canChangeConfirmedActivityTime = canChange;
        }
    }
}
