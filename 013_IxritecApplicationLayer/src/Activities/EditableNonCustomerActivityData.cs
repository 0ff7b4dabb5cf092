/*
 * Holds the editable fields of a non-customer activity, with every field change gated by the
 * canEdit flag given to the internal constructor. Type, Purpose, Start and End also require that
 * the activity start given at construction passes CanChangeStartDateForSave. That check reads the
 * current date on each access, so its answer can change while an instance lives. The internal
 * Set... methods write the fields without checks so that existing values can be loaded.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Activities
{
    public class EditableNonCustomerActivityData
    {
        /// <summary>
        /// Used only by the date check; assigning Start later does not update it.
        /// </summary>
        private DateTime _activityStart;  
     

        private readonly bool _canEdit;

        

        private DateTime _end;
        private CodelistItem _purpose;
        private DateTime _start;
        private CodelistItem _type;

        public bool CanChangeActivityType => _canEdit && IsActivityDateValid();

        public bool CanChangeDescription => _canEdit;

        public bool CanChangeNote => _canEdit;

        public bool CanChangePurpose => _canEdit && IsActivityDateValid();
        public static System.Threading.Tasks.Task<bool> CanChangeStartDateForSave(DateTime dateTime)
        {
            var nowDate = CalendarDateStorage.Instance.GetCalendarDate(ApplicationSessionContext.Instance.CurrentUser,
                CurrentDateTime.Instance.Get());
            var result = CalendarDateStorage.Instance.GetDayTime(ApplicationSessionContext.Instance.CurrentUser,
                nowDate.Date, nowDate.Date);
           // Returns true for any date when ActivitiesPresenter.CanEditNonCustomerActivityFromPast
           // is set. Otherwise it returns true only if dateTime is at or after the first value
           // GetDayTime returns for today's calendar date.
           return System.Threading.Tasks.Task.FromResult((ActivitiesPresenter.CanEditNonCustomerActivityFromPast || dateTime >= result.Item1));
        }

        public bool CanChangeStartAndEndDate => _canEdit && IsActivityDateValid();
        public bool CanChangeAttendees => _canEdit;

        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string Description { get; set; }

        public DateTime End
        {
            get => _end;
            set
            {
                if (!CanChangeStartAndEndDate) throw new InvalidOperationException();

                _end = value;
            }
        }

        public string Note { get; set; }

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
                if (!CanChangeStartAndEndDate) throw new InvalidOperationException();

                _start = value;
            }
        }

        public CodelistItem Type
        {
            get => _type;
            set
            {
                if (!CanChangeActivityType) throw new InvalidOperationException();

                _type = value;
            }
        }

        /// <summary>
        /// Keeps the list instance passed to the constructor; only this class can replace it.
        /// </summary>
        public List<User> Attendees { get; private set; }

        internal EditableNonCustomerActivityData(DateTime activityStart, List<User> attendees, bool canEdit)
        {
            _activityStart = activityStart;
            _canEdit = canEdit;

            Attendees = attendees;
        }

        internal void SetEnd(DateTime end)
        {
            _end = end;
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

        /// <summary>
        /// Blocks on the task, but CanChangeStartDateForSave creates it already completed, so no
        /// waiting occurs.
        /// </summary>
        private bool IsActivityDateValid()
        {
            return CanChangeStartDateForSave(_activityStart).GetAwaiter().GetResult();
        }
    }
}
