/*
 * Event data naming the current objective affected by a list change. It is set only through the
 * internal constructor.
 */
using System;

namespace Ixritec.ApplicationLayer.Objectives.Data
{
    public class CurrentObjectivesListChangedEventArgs : EventArgs
    {
        internal CurrentObjectivesListChangedEventArgs(CurrentObjective currentObjective)
        {
            CurrentObjective = currentObjective;
        }

        public CurrentObjective CurrentObjective { get; private set; }
    }
}
