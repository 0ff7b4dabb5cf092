/*
 * Presents a customer's future objectives: loading, adding, deleting, and moving one to current.
 * Loading goes through ObjectivesListPresenterLoader, using this class's LoadItems and wrapping
 * function. Business calls run on CustomTaskScheduler.Schedule, and the matching event is then
 * posted to the UI context. Moving an objective to current does not raise an event here. It calls
 * the callback given at construction, which ObjectivesPresenter routes to the current objectives
 * list presenter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Objectives.Data;
using Blo = Ixritec.BusinessLayer.Objectives;

namespace Ixritec.ApplicationLayer.Objectives
{
    public class FutureObjectivesListPresenter
    {
        private readonly Blo.FutureObjectiveCollection _futureObjectives;
        private readonly Action<CurrentObjective> _raiseCurrentObjectiveAddedEvent;

        internal FutureObjectivesListPresenter(Blo.FutureObjectiveCollection futureObjectives,
            Action<CurrentObjective> raiseCurrentObjectiveAddedEvent)
        {
            _futureObjectives = futureObjectives;
            _raiseCurrentObjectiveAddedEvent = raiseCurrentObjectiveAddedEvent;
        }

        public event EventHandler<FutureObjectivesListChangedEventArgs> FutureObjectiveAdded;
        public event EventHandler<FutureObjectivesListChangedEventArgs> FutureObjectiveRemoved;
        /// <summary>
        /// A positive count limits how many objectives are wrapped. The default -1, or 0, loads all
        /// of them.
        /// </summary>
        public async Task<CollectionPresenter<FutureObjective>> GetFutureObjectiveCollectionAsync(int count = -1)
        {
            var objectivesListPresenterLoader = new ObjectivesListPresenterLoader<Blo.FutureObjective, FutureObjective>();
            return await objectivesListPresenterLoader.GetApplicationObjectCollectionAsync(
                LoadItems,
                CreteApplicationObject,
                count);
        }

        /// <summary>
        /// MarkAsCurrent runs on the scheduler, and its result is handed to the callback only after
        /// that completes.
        /// </summary>
        public async Task MoveToCurrentAsync(FutureObjective futureObjective)
        {
            CurrentObjective currentObjective = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                currentObjective = futureObjective.MarkAsCurrent();
            });

            _raiseCurrentObjectiveAddedEvent(currentObjective);
        }

        public async Task AddAsync(string description)
        {
            // A null, empty or whitespace description does nothing: no objective is added and no
            // event is raised.
            if (!string.IsNullOrWhiteSpace(description))
            {
                FutureObjective insertedObjective = null;
                await CustomTaskScheduler.Schedule(() =>
                {
                    insertedObjective = new FutureObjective(_futureObjectives.AddObjective(description));
                });

                RaiseFutureObjectiveAddedEvent(insertedObjective);
            }
        }

        public async Task DeleteAsync(FutureObjective futureObjective)
        {
            // The removal event is raised only after the scheduled delete has completed.
            await CustomTaskScheduler.Schedule(futureObjective.Delete);
            RaiseFutureObjectiveRemovedEvent(futureObjective);
        }

        /// <summary>
        /// Internal so that ObjectivesPresenter can raise it when another list copies an objective
        /// to future. If there are no subscribers when it is called, nothing is posted.
        /// </summary>
        internal void RaiseFutureObjectiveAddedEvent(FutureObjective futureObjective)
        {
            var handler = FutureObjectiveAdded;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new FutureObjectivesListChangedEventArgs(futureObjective));
                });
            }
        }

        private FutureObjective CreteApplicationObject(Blo.FutureObjective businessObject)
        {
            return new FutureObjective(businessObject);
        }

        /// <summary>
        /// Reloads the business items on every call, then returns the collection itself for
        /// enumeration.
        /// </summary>
        private IEnumerable<Blo.FutureObjective> LoadItems()
        {
            _futureObjectives.LoadItems();
            return _futureObjectives;
        }


        private void RaiseFutureObjectiveRemovedEvent(FutureObjective futureObjective)
        {
            var handler = FutureObjectiveRemoved;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new FutureObjectivesListChangedEventArgs(futureObjective));
                });
            }
        }
    }
}
