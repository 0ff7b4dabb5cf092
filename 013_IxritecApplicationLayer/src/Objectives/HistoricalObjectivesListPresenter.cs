/*
 * Presents historical objectives: loading them with an optional limit and copying one into a
 * current or future objective. It raises no events of its own. After a copy finishes on the
 * scheduler, it calls the callback for the target list. ObjectivesPresenter routes that callback
 * to the presenter owning the list, so that presenter's subscribers hear of the new objective.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Blo = Ixritec.BusinessLayer.Objectives;

namespace Ixritec.ApplicationLayer.Objectives
{
    public class HistoricalObjectivesListPresenter
    {
        private readonly Blo.HistoricalObjectiveCollection _historicalObjectives;
        private readonly Action<FutureObjective> _raiseFutureObjectiveAddedEvent;
        private readonly Action<CurrentObjective> _raiseCurrentObjectiveAddedEvent;

        internal HistoricalObjectivesListPresenter(Blo.HistoricalObjectiveCollection historicalObjectives,
            Action<FutureObjective> raiseFutureObjectiveAddedEvent, 
            Action<CurrentObjective> raiseCurrentObjectiveAddedEvent)
        {
            _historicalObjectives = historicalObjectives;
            _raiseFutureObjectiveAddedEvent = raiseFutureObjectiveAddedEvent;
            _raiseCurrentObjectiveAddedEvent = raiseCurrentObjectiveAddedEvent;
        }

        /// <summary>
        /// A positive count keeps the first items in enumeration order. For example, count 3 over
        /// 10 items gives 3 wrappers, while -1 or 0 gives all 10.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalObjective>> GetHistoricalObjectiveCollectionAsync(int count = -1)
        {
            var objectivesListPresenterLoader = new ObjectivesListPresenterLoader<Blo.HistoricalObjective, HistoricalObjective>();
            return await objectivesListPresenterLoader.GetApplicationObjectCollectionAsync(
                LoadItems,
                CreteApplicationObject,
                count);
        }

        public async Task CopyAsCurrentAsync(HistoricalObjective historicalObjective)
        {
            CurrentObjective currentObjective = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The copy is made on the scheduler. Listeners receive the new current objective,
                // not the historical one, only after the copy completes.
                currentObjective = historicalObjective.CopyAsCurrent();
            });

            _raiseCurrentObjectiveAddedEvent(currentObjective);
        }

        public async Task CopyAsFutureAsync(HistoricalObjective historicalObjective)
        {
            FutureObjective futureObjective = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Same pattern as CopyAsCurrentAsync, but the callback targets the future
                // objectives list.
                futureObjective = historicalObjective.CopyAsFuture();
            });

            _raiseFutureObjectiveAddedEvent(futureObjective);
        }

        private HistoricalObjective CreteApplicationObject(Blo.HistoricalObjective businessObject)
        {
            return new HistoricalObjective(businessObject);
        }

        /// <summary>
        /// Reloads the business items on every call before they are enumerated.
        /// </summary>
        private IEnumerable<Blo.HistoricalObjective> LoadItems()
        {
            _historicalObjectives.LoadItems();
            return _historicalObjectives;
        }
    }
}
