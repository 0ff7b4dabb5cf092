namespace Ixritec.ApplicationLayer.Absences
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Users;

    /// <summary>
    /// The absence entity.
    /// </summary>
    public class Absence
    {
        private readonly Ixritec.BusinessLayer.Absences.Absence _absenceBl;

        private readonly AbsencesPresenter _absencesPresenter;

        /// <summary>
        /// Initializes a new instance of the <see cref="Absence"/> class. 
        /// Initializes the new instance of the <see cref="Absence"/> class.
        /// </summary>
        /// <param name="absenceBl">
        /// BL absence entity
        /// </param>
        /// <param name="absencesPresenter">
        /// The presenter to perform operation
        /// </param>
        internal Absence(Ixritec.BusinessLayer.Absences.Absence absenceBl, AbsencesPresenter absencesPresenter)
        {
            this._absenceBl = absenceBl;
            this._absencesPresenter = absencesPresenter;
        }

        /// <summary>
        /// Occurs when absence has been cancelled.
        /// </summary>
        public event EventHandler<Absence> AbsenceCancelled;

        internal Ixritec.BusinessLayer.Absences.Absence AbsenceBl
        {
            get
            {
                return this._absenceBl;
            }
        }

        /// <summary>
        /// Gets absence type.
        /// </summary>
        /// <returns>
        /// Absence type asynchronously.
        /// </returns>
        public async Task<CodelistItem> GetTypeAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        if (this._absenceBl.Type != null)
                        {
                            codelistItem = new CodelistItem(this._absenceBl.Type);
                        }
                    });

            return codelistItem;
        }

        /// <summary>
        /// Gets absence start date.
        /// </summary>
        public DateTime StartDay { get { return this._absenceBl.Start; } }

        /// <summary>
        /// Gets absence end date.
        /// </summary>
        public DateTime EndDay { get { return this._absenceBl.End; } }

        /// <summary>
        /// Gets a value indicating whether absence is set for all day.
        /// </summary>
        public bool AllDay { get { return this._absenceBl.AllDay; } }

        /// <summary>
        /// Gets absence duration.
        /// </summary>
        /// <returns>
        /// Duration asynchronously.
        /// </returns>
        public async Task<TimeSpan> GetDurationAsync()
        {
            // These are written inside the scheduled delegate and read only after it has been
            // awaited.
            TimeSpan clStart = new();
            TimeSpan clEnd = new();
            var dur = new TimeSpan();

            // For wholeday absence count dates.
            if (this.AllDay)
            {
                // Counts whole calendar days inclusively, e.g. 1.1 to 3.1 gives 2 + 1 = 3 days.
                var totalDays = this.EndDay.Subtract(this.StartDay).Days;

                // Duration of absence is tatal dates + 1 day.
                dur = new TimeSpan(totalDays + 1, 0, 0, 0);
            }
            else
            {
                // How to count days:
                // Absences have ranges like 1.1.2020 16:00 - 2.1.2020 12:00.
                // It means absence from 16:00 1.1 to 12:00 2.1
                // Time is counted only within the user's working hours eg. 6:00 to 22:00.
                // When working hours pass midnight they are split into two parts.

                await CustomTaskScheduler.Schedule(() =>
                {
                    clStart = this._absenceBl.User.Configuration.WorkStart;
                    clEnd = this._absenceBl.User.Configuration.WorkEnd;
                });

                // Get the day of absence start
                var rangeStart = this.StartDay.Subtract(this.StartDay.TimeOfDay);

                // Get the day of absence end
                var rangeEnd = this.EndDay.Subtract(this.EndDay.TimeOfDay);

                List<Tuple<TimeSpan, TimeSpan>> slots = new();

                // clStart should be earlier then clEnd
                if (clStart <= clEnd)
                {
                    // Full range is from clStart to clEnd
                    slots.Add(new Tuple<TimeSpan, TimeSpan>(clStart, clEnd));
                }
                else
                {
                    // Working hours pass midnight. One part is from 0:00:
                    slots.Add(new Tuple<TimeSpan, TimeSpan>(new TimeSpan(0, 0, 0, 0), clEnd));
                    // And another one is to 24:00:
                    slots.Add(new Tuple<TimeSpan, TimeSpan>(clStart, new TimeSpan(0, 24, 0, 0)));
                }

                var travelMinutes = 0;
                // Each day from the start day to the end day inclusive is clipped to the working
                // slots.
                for (var date = rangeStart; date.CompareTo(rangeEnd) <= 0; date = date.AddDays(1))
                {
                    foreach (var slot in slots)
                    {
                        var from = date.Add(slot.Item1);
                        var to = date.Add(slot.Item2);

                        // The slot is intersected with the absence, e.g. working hours 6:00-22:00
                        // and an absence from 16:00 1.1 to 12:00 2.1 give 6 h + 6 h = 720 minutes.
                        var selectedFrom = from.CompareTo(this.StartDay) > 0 ? from : this.StartDay;
                        var selectedTo = to.CompareTo(this.EndDay) < 0 ? to : this.EndDay;

                        // Need this comparison... if absence is eg. from 16 to 24 2.1. on selectedFrom will be 6:00 on next day and then selectedTo it will be 24:00
                        // of previous day 2.1. and we don't need to calculate that.
                        if (selectedFrom.Ticks < selectedTo.Ticks)
                        {
                            var sumRow = selectedTo.Subtract(selectedFrom);
                            // Seconds within a slot are truncated to whole minutes.
                            travelMinutes += (int)sumRow.TotalMinutes;
                        }
                    }
                }

                dur = new TimeSpan(0, travelMinutes, 0);
            }

            return dur;
        }

        /// <summary>
        /// Gets status of the absence.
        /// </summary>
        public AbsenceStatus Status { get { return (AbsenceStatus)this._absenceBl.Status; } }

        /// <summary>
        /// Gets the log date.
        /// </summary>
        /// <returns>
        /// The log date or NULL
        /// </returns>
        public async Task<DateTime?> GetLogDateAsync()
        {
            DateTime? logDate = null;
            await CustomTaskScheduler.Schedule(() => { logDate = this._absenceBl.AbsenceLog?.Date; });
            return logDate;
        }

        /// <summary>
        /// Gets the user from absence log.
        /// </summary>
        /// <returns>
        /// The user from absence log or NULL if it doesn't exist.
        /// </returns>
        public async Task<User> GetLogUserAsync()
        {
            User user = null;
            await CustomTaskScheduler.Schedule(() => { user = this._absenceBl.AbsenceLog?.User == null ? null : new User(this._absenceBl.AbsenceLog.User); });
            return user;
        }

        /// <summary>
        /// Gets the note from absence log.
        /// </summary>
        /// <returns>
        /// The note from absence log or NULL if it doesn't exist.
        /// </returns>
        public async Task<string> GetLogNoteAsync()
        {
            string note = null;
            await CustomTaskScheduler.Schedule(() => { note = this._absenceBl.AbsenceLog?.Note; });

            return note;
        }

        /// <summary>
        /// Gets absence note.
        /// </summary>
        public string Note { get { return this._absenceBl.Note; } }

        /// <summary>
        /// Checks whether the absence can be cancelled.
        /// </summary>
        /// <returns>
        /// True if it can be cancelled.
        /// </returns>
        public bool CanBeCanceled()
        {
            return this._absenceBl.CanBeCanceled();
        }

        /// <summary>
        /// Cancels the absence
        /// </summary>
        /// <returns>
        /// Task
        /// </returns>
        public async Task CancelAsync()
        {
            if (this.CanBeCanceled())
            {
                var status = this.Status;
                // The status is captured before cancelling, because Cancel changes it.
                await CustomTaskScheduler.Schedule(() => { this._absenceBl.Cancel(); });
                this.OnAbsenceCancelled();

                // When pending state updates no event will be sent, so we have to mimic it this way
                if (status == AbsenceStatus.Pending)
                {
                    // Removing and then re-adding makes listeners refresh the item, since no event
                    // arrives for a pending absence.
                    await this._absencesPresenter.RaiseAbsenceRemovedAsync(this);
                    await this._absencesPresenter.RaiseAbsenceAddedAsync(this);
                }
            }
        }

        protected virtual void OnAbsenceCancelled()
        {
            this.AbsenceCancelled?.Invoke(this, this);
        }
    }
}
