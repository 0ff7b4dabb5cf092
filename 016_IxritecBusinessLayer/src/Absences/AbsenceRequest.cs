using System;
using Ixritec.BusinessLayer.Absences.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Absences
{
    /// <summary>
    /// Instance of this class is used for creating a new <see cref="Absence"/> using <see cref="AbsenceCollection"/>'s method SaveNewRequest
    /// </summary>
    public class AbsenceRequest
    {
        private CodelistItemCollection _availableTypes;
        private AbsenceRepository _repository;

        /// <summary>
        /// Prepares a new request with defaults. It is all day from today to today, with times
        /// preset to the user's working hours.
        /// </summary>
        internal AbsenceRequest(User user)
        {
            User = user;
            _availableTypes = new CodelistItemCollection(CodelistItemId.AbsenceType);
            _availableTypes.LoadItems();

            // With exactly one type available it is preselected. With several, the user has to
            // choose one.
            if (this.AvailableTypes.Count == 1)
            {
                this.Type = this.AvailableTypes.GetCodelistItemAtIndex(0);
            }

            this.AllDay = true;

            DefaultStartTime = user.Configuration.WorkStart;
            DefaultEndTime = user.Configuration.WorkEnd;
            this.StartTime = DefaultStartTime;
            this.EndTime = DefaultEndTime;
            
            this.Start = DateTime.Today;
            this.End = DateTime.Today;


            _repository = new AbsenceRepository();
        }

        internal User User { get; set; }


        /// <summary>
        /// Type of the absence. Optional
        /// </summary>
        public CodelistItem Type { get; set; }

        /// <summary>
        /// Is absence for whole day
        /// </summary>
        public bool AllDay { get; set; }
        
        /// <summary>
        /// Starting date of absence
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// End date of absence
        /// </summary>
        public DateTime End { get; set; }

        /// <summary>
        /// Time of absence start if not <see cref="AllDay"/>
        /// </summary>
        public TimeSpan? StartTime { get; set; }
        
        /// <summary>
        /// Time of absence end if not <see cref="AllDay"/>
        /// </summary>
        public TimeSpan? EndTime { get; set; }

        /// <summary>
        /// Default value of start time - user's working time start
        /// </summary>
        public TimeSpan DefaultStartTime { get; }

        /// <summary>
        /// Default value of end time - user's working time end
        /// </summary>
        public TimeSpan DefaultEndTime { get; }

        /// <summary>
        /// Collection of available types for <see cref="Type"/>
        /// </summary>
        public CodelistItemCollection AvailableTypes => _availableTypes;

        /// <summary>
        /// Note of requester
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Indicates, if everything is filled correctly
        /// </summary>
        /// <exception cref="InvalidOperationException">One or more validations failed</exception>
        /// <returns></returns>
        public bool CanBeSaved()
        {
            // A type is required only when types exist. With no types configured, saving with a
            // null type is allowed.
            if (this.Type == null && this.AvailableTypes.Count > 0)
            {
                throw new InvalidOperationException("Mandatory field not filled");
            }

            var start = this.Start;
            var end = this.End;

            // Compares dates only. End equal to Start is allowed, for a single day.
            if ((end - start).TotalMilliseconds < 0)
            {
                throw new InvalidOperationException("Wrong field value");
            }

            if (!this.AllDay)
            {
                if (!this.StartTime.HasValue || !this.EndTime.HasValue)
                {
                    throw new InvalidOperationException("Mandatory field not filled");
                }
            }

            // For part-day absences the combined date and time are compared. For example, the same
            // day from 14:00 to 10:00 fails, while 10:00 the next day passes.
            if (!this.AllDay)
            {
                if ((end + this.EndTime.Value - (start + this.StartTime.Value)).TotalMilliseconds < 0)
                {
                    throw new InvalidOperationException("Wrong field value");
                }
            }

            return true;
        }
    }
}
