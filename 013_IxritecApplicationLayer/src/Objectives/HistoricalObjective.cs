/*
 * Wraps a business-layer historical objective, exposing its description, status, trip and
 * activity. It can also copy the objective into a new current or future objective. The status is
 * cast directly from the business value to ObjectiveStatus. The trip and activity getters run on
 * the scheduler and return null when the business object has none.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.WorkingDay;
using Blo=Ixritec.BusinessLayer.Objectives;

namespace Ixritec.ApplicationLayer.Objectives
{
    public class HistoricalObjective
    {
        private readonly Blo.HistoricalObjective _historicalObjective;

        internal HistoricalObjective(Blo.HistoricalObjective historicalObjective)
        {
            _historicalObjective = historicalObjective;
        }

        public string Description => _historicalObjective.Description;
        public ObjectiveStatus Status => (ObjectiveStatus)_historicalObjective.Status;

        internal async Task<Trip> GetTripAsync()
        {
            Trip historyTrip = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalObjective.Trip != null)
                {
                    historyTrip = new Trip(_historicalObjective.Trip);
                }
            });
            return historyTrip;
        }

        /// <summary>
        /// Exposes the raw business activity for internal use, read directly rather than on the
        /// scheduler as GetActivityAsync does.
        /// </summary>
        internal Ixritec.BusinessLayer.Activities.Activity Activity => _historicalObjective.Activity;

        public async Task<CustomerActivity> GetActivityAsync()
        {
            CustomerActivity customerActivity = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalObjective.Activity != null)
                {
                    customerActivity = new CustomerActivity(_historicalObjective.Activity);
                }
            });
            return customerActivity;            
        }
        /// <summary>
        /// Does not schedule itself. HistoricalObjectivesListPresenter calls it inside
        /// CustomTaskScheduler.Schedule.
        /// </summary>
        internal CurrentObjective CopyAsCurrent()
        {
            return new CurrentObjective(_historicalObjective.CopyAsCurrent());
        }

        /// <summary>
        /// Like CopyAsCurrent, this runs on the caller's thread, and the presenter schedules it.
        /// </summary>
        internal FutureObjective CopyAsFuture()
        {
            return new FutureObjective(_historicalObjective.CopyAsFuture());
        }
    }
}
