/*
 * Wraps a business-layer future objective for the application layer, mirroring the
 * current-objective wrapper but without an in-progress setter or a status switch. The setters
 * change the wrapped object directly. The async methods change it, await Save through
 * CustomTaskScheduler and return the same wrapper. MarkAsCurrent builds a new CurrentObjective
 * around what the business layer returns and leaves this wrapper on the old object.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.Objectives
{
    public class FutureObjective
    {
        private readonly BusinessLayer.Objectives.FutureObjective _futureObjective;

        internal FutureObjective(BusinessLayer.Objectives.FutureObjective futureObjective)
        {
            _futureObjective = futureObjective;
        }

        public string Description
        {
            get => _futureObjective.Description;
            set => _futureObjective.Description = value;
        }

        public ObjectiveStatus Status
        {
            // The cast maps by numeric value, so both ObjectiveStatus enums must keep matching
            // numbers for each member.
            get => (ObjectiveStatus)_futureObjective.Status;
            set => _futureObjective.Status = (BusinessLayer.Objectives.ObjectiveStatus)value;
        }

        public async Task<FutureObjective> SetStatusToNotStartedAsync()
        {
            Status = ObjectiveStatus.NotStarted;
            await CustomTaskScheduler.Schedule(() => _futureObjective.Save());
            return this;
        }

        public async Task<FutureObjective> SetStatusToCompletedAsync()
        {
            Status = ObjectiveStatus.Completed;
            await CustomTaskScheduler.Schedule(() => _futureObjective.Save());
            return this;
        }

        public async Task<FutureObjective> ChangeDescriptionAsync(string description)
        {
            // Unlike the Description setter, this path also saves.
            _futureObjective.Description = description;
            await CustomTaskScheduler.Schedule(_futureObjective.Save);
            return this;
        }

        public async Task<Trip> GetTripAsync()
        {
            // Stays null when no trip is attached to the objective.
            Trip result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_futureObjective.Trip != null)
                {
                    result = new Trip(_futureObjective.Trip);
                }
            });
            return result;
        }

        internal void Delete()
        {
            _futureObjective.Delete();
        }

        /// <summary>
        /// Internal and synchronous; callers wrap it in their own scheduled work, as the presenter
        /// does for the reverse move.
        /// </summary>
        internal CurrentObjective MarkAsCurrent()
        {
            return new CurrentObjective(_futureObjective.MarkAsCurrent());
        }
    }
}
