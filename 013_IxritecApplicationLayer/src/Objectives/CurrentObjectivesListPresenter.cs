/*
 * Presents a business-layer collection of current objectives to the application layer. It loads
 * them into a CollectionPresenter, adds and deletes objectives, and moves them to the future list.
 * Business-layer work runs inside CustomTaskScheduler.Schedule, and the add and remove events are
 * posted through the session's UI context after that work completes. Moving to the future resets
 * an in-progress objective to NotStarted, converts it, and passes the new FutureObjective to the
 * callback given at construction instead of raising an event here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Objectives.Data;

namespace Ixritec.ApplicationLayer.Objectives
{
    public class CurrentObjectivesListPresenter
    {
        private readonly BusinessLayer.Objectives.CurrentObjectiveCollection _currrentObjectives;
        /// <summary>
        /// Supplied by the creator and invoked by MoveToFutureAsync with the converted objective;
        /// this class declares no event for that case.
        /// </summary>
        private readonly Action<FutureObjective> _raiseFutureObjectiveAddedEvent;

        internal CurrentObjectivesListPresenter(
            BusinessLayer.Objectives.CurrentObjectiveCollection currrentObjectives,
            Action<FutureObjective> raiseFutureObjectiveAddedEvent)
        {
            _currrentObjectives = currrentObjectives;
            _raiseFutureObjectiveAddedEvent = raiseFutureObjectiveAddedEvent;
        }

        public event EventHandler<CurrentObjectivesListChangedEventArgs> CurrentObjectiveAdded;
        public event EventHandler<CurrentObjectivesListChangedEventArgs> CurrentObjectiveRemoved;

        /// <summary>
        /// A count of -1 is the default; ObjectivesListPresenterLoader receives it unchanged
        /// together with the loading and wrapping delegates and decides what it means.
        /// </summary>
        public async Task<CollectionPresenter<CurrentObjective>> GetCurrentObjectiveCollectionAsync(int count = -1)
        {
            var loader = new ObjectivesListPresenterLoader<BusinessLayer.Objectives.CurrentObjective, CurrentObjective>();
            return await loader.GetApplicationObjectCollectionAsync(LoadItems, CreteApplicationObject, count);
        }

        public async Task MoveToFutureAsync(CurrentObjective currentObjective)
        {
            // Only an InProgress objective is reset and saved before conversion; Completed or
            // NotStarted objectives keep their status.
            await SetStatusToNotStartedAsync(currentObjective);
            FutureObjective futureObjective = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The wrapper passed in keeps pointing at the old business object; the caller gets
                // the converted objective only through the callback.
                futureObjective = currentObjective.MarkAsFuture();
            });
            // Called directly on this continuation, not posted through the UI context as the Added
            // and Removed events are.
            _raiseFutureObjectiveAddedEvent(futureObjective);
        }

        public async Task AddAsync(string description)
        {
            // Null, empty or whitespace-only descriptions are ignored: nothing is added and no
            // event is raised.
            if (!string.IsNullOrWhiteSpace(description))
            {
                CurrentObjective insertedObjective = null;
                await CustomTaskScheduler.Schedule(() =>
                {
                    insertedObjective = new CurrentObjective(_currrentObjectives.AddObjective(description));
                });
                // Raised only after the scheduled add has finished, so handlers receive a wrapper
                // around the object the collection returned.
                RaiseCurrentObjectiveAddedEvent(insertedObjective);
            }
        }

        public async Task DeleteAsync(CurrentObjective currentObjective)
        {
            await CustomTaskScheduler.Schedule(currentObjective.Delete);
            // The removed event carries the same wrapper the caller passed in.
            RaiseCurrentObjectiveRemovedEvent(currentObjective);
        }

        internal void RaiseCurrentObjectiveAddedEvent(CurrentObjective currentObjective)
        {
            // Copying the delegate first means that a handler unsubscribing between the null check
            // and the call cannot leave a null invocation; the posted lambda captures this copy.
            var handler = CurrentObjectiveAdded;
            if (handler != null)
            {
                // Handlers are invoked through PostInUiContext rather than directly on the current
                // code path.
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new CurrentObjectivesListChangedEventArgs(currentObjective)));
            }
        }

        private CurrentObjective CreteApplicationObject(BusinessLayer.Objectives.CurrentObjective businessObject)
        {
            return new CurrentObjective(businessObject);
        }

        /// <summary>
        /// Used by the loader as its item source: it reloads the business collection and returns
        /// the collection itself as the sequence.
        /// </summary>
        private IEnumerable<BusinessLayer.Objectives.CurrentObjective> LoadItems()
        {
            _currrentObjectives.LoadItems();
            return _currrentObjectives;
        }

        private void RaiseCurrentObjectiveRemovedEvent(CurrentObjective currentObjective)
        {
            var handler = CurrentObjectiveRemoved;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new CurrentObjectivesListChangedEventArgs(currentObjective)));
            }
        }

        /// <summary>
        /// Unlike CurrentObjective.SetStatusToNotStartedAsync, this acts only on InProgress, so an
        /// objective that is moved to the future while Completed stays Completed.
        /// </summary>
        private static async Task SetStatusToNotStartedAsync(CurrentObjective currentObjective)
        {
            if (currentObjective.Status == ObjectiveStatus.InProgress)
            {
                await currentObjective.SetStatusToNotStartedAsync();
            }
        }
    }
}
