/*
 * Event data naming the future objective affected by a list change. It is set only by the internal
 * constructor.
 */
namespace Ixritec.ApplicationLayer.Objectives.Data
{
    public class FutureObjectivesListChangedEventArgs
    {
        internal FutureObjectivesListChangedEventArgs(FutureObjective futureObjective)
        {
            FutureObjective = futureObjective;
        }

        public FutureObjective FutureObjective { get; private set; }
    }
}
