/*
 * Wraps a business-layer current objective and exposes its description and status to the
 * application layer, mapping the status between two enums by cast. Each async status or
 * description change first writes the wrapped object's property on the calling code's path. It
 * then awaits a Save run through CustomTaskScheduler and returns the same wrapper, so calls can be
 * chained. Delete and MarkAsFuture are internal and synchronous; the list presenter calls them
 * inside its own scheduled work.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.Objectives
{
    public class CurrentObjective
    {
        private readonly BusinessLayer.Objectives.CurrentObjective _currentObjective;

        internal CurrentObjective(BusinessLayer.Objectives.CurrentObjective currentObjective)
        {
            _currentObjective = currentObjective;
        }

        [StringLength(128)]
        public string Description
        {
            get => _currentObjective.Description;
            set => _currentObjective.Description = value;
        }

        public ObjectiveStatus Status
        {
            // An enum cast maps by underlying numeric value, so both ObjectiveStatus enums must
            // give each member the same number.
            get => (ObjectiveStatus)_currentObjective.Status;
            set => _currentObjective.Status = (BusinessLayer.Objectives.ObjectiveStatus)value;
        }

        public async Task<CurrentObjective> SetStatusToInProgressAsync()
        {
            // The property changes before Save is scheduled, so readers of Status see the new
            // value even while the save is still pending.
            Status = ObjectiveStatus.InProgress;
            await CustomTaskScheduler.Schedule(() => _currentObjective.Save());
            return this;
        }

        public async Task<CurrentObjective> SetStatusToNotStartedAsync()
        {
            Status = ObjectiveStatus.NotStarted;
            await CustomTaskScheduler.Schedule(() => _currentObjective.Save());
            return this;
        }

        public async Task<CurrentObjective> SetStatusToCompletedAsync()
        {
            Status = ObjectiveStatus.Completed;
            await CustomTaskScheduler.Schedule(() => _currentObjective.Save());
            return this;
        }

        /// <summary>
        /// Completed becomes NotStarted; InProgress becomes Completed; NotStarted is
        /// returned unchanged without saving.
        /// </summary>
        public async Task<CurrentObjective> SwitchStatusAsync()
        {
            if (Status == ObjectiveStatus.Completed)
            {
                await SetStatusToNotStartedAsync();
            }
            else if (Status == ObjectiveStatus.InProgress)
            {
                await SetStatusToCompletedAsync();
            }

            // Every branch returns this, including NotStarted, where nothing is written or saved.
            return this;
        }

        public async Task<CurrentObjective> ChangeDescriptionAsync(string description)
        {
            // Unlike the Description setter, this path also persists the change; the StringLength
            // attribute is metadata for validators and is not checked by this assignment.
            _currentObjective.Description = description;
            await CustomTaskScheduler.Schedule(_currentObjective.Save);
            return this;
        }

        public async Task<Trip> GetTripAsync()
        {
            // Stays null when the business objective has no trip, so callers must handle a null
            // result.
            Trip result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Trip is read inside the scheduled delegate, like the Save calls, rather than
                // directly on the caller's path.
                if (_currentObjective.Trip != null)
                {
                    result = new Trip(_currentObjective.Trip);
                }
            });
            return result;
        }

        internal void Delete()
        {
            _currentObjective.Delete();
        }

        /// <summary>
        /// Returns a new wrapper around the object the business layer hands back; this wrapper
        /// still holds the original business object.
        /// </summary>
        internal FutureObjective MarkAsFuture()
        {
            return new FutureObjective(_currentObjective.MarkAsFuture());
        }
    }
}
