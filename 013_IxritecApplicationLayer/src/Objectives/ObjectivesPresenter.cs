/*
 * Builds the three objective list presenters for one customer's objectives and links them. The
 * current and historical presenters get callbacks that raise the future presenter's added event.
 * The future and historical presenters get callbacks that raise the current presenter's added
 * event. Moving or copying an objective therefore notifies subscribers of the list that receives
 * it.
 */
using Blo = Ixritec.BusinessLayer.Objectives;

namespace Ixritec.ApplicationLayer.Objectives
{
    public class ObjectivesPresenter
    {
        private readonly CurrentObjectivesListPresenter _currentObjectivesListPresenter;
        private readonly FutureObjectivesListPresenter _futureObjectivesListPresenter;
        private readonly HistoricalObjectivesListPresenter _historicalObjectivesListPresenter;

        internal ObjectivesPresenter(Blo.CustomerObjectives objectives)
        {
            // These method groups use fields that are assigned in the next lines. That works
            // because the callbacks run only later, once all three fields are set.
            _currentObjectivesListPresenter = new CurrentObjectivesListPresenter(objectives.CurrentObjectives, RaiseFutureObjectiveAddedEvent);
            _futureObjectivesListPresenter = new FutureObjectivesListPresenter(objectives.FutureObjectives, RaiseCurrentObjectiveAddedEvent);
            _historicalObjectivesListPresenter = new HistoricalObjectivesListPresenter(objectives.HistoricalObjectives, 
                RaiseFutureObjectiveAddedEvent, RaiseCurrentObjectiveAddedEvent);
        }

        public CurrentObjectivesListPresenter CurrentObjectivesListPresenter
        {
            get
            {
                return _currentObjectivesListPresenter;
            }
        }

        public FutureObjectivesListPresenter FutureObjectivesListPresenter
        {
            get { return _futureObjectivesListPresenter; }
        }

        public HistoricalObjectivesListPresenter HistoricalObjectivesListPresenter
        {
            get { return _historicalObjectivesListPresenter; }
        }

        private void RaiseFutureObjectiveAddedEvent(FutureObjective futureObjective)
        {
            _futureObjectivesListPresenter.RaiseFutureObjectiveAddedEvent(futureObjective);
        }

        private void RaiseCurrentObjectiveAddedEvent(CurrentObjective currentObjective)
        {
            _currentObjectivesListPresenter.RaiseCurrentObjectiveAddedEvent(currentObjective);
        }
    }
}
