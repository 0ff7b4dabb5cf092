/*
 * Abstract base for statistics filters: subclasses report type and active state, clear or apply
 * settings, and call OnValueChanged to notify ValueChanged subscribers.
 */
using System;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public abstract class StatisticsFilter
    {
        /// <summary>
        /// Internal constructor means only types in this assembly can derive filters.
        /// </summary>
        internal StatisticsFilter()
        {
        }

        public abstract StatisticsFilterType Type { get; }

        public event EventHandler ValueChanged;
        internal void OnValueChanged()
        {
            // Raises nothing when there are no subscribers.
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
        public abstract bool IsActive { get; }
        public abstract void ClearValue();
        internal abstract bool HasAvailableItems { get; }
        internal abstract bool SetFilter(StatisticsFilterSettings settings);
    }
}
