/*
 * Abstract base for historical monitoring product filters: each subclass reports its type and
 * active state, can clear its value, and asynchronously adds its condition to a shared collection
 * filter builder.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public abstract class HistoricalMonitoringProductFilter : IMonitoringProductFilter
    {
        public abstract HistoricalMonitoringProductFilterType Type { get; }
        public abstract bool IsActive { get; }
        public abstract void ClearValue();
        public event EventHandler ValueChanged;

        internal abstract bool HasAvailableItems { get; }
        internal abstract Task<bool> SetFilter(MonitoringProductCollectionFilterBuilder filter);

        /// <summary>
        /// Only types in this assembly can derive from this class, because the constructor is
        /// internal.
        /// </summary>
        internal HistoricalMonitoringProductFilter()
        {
        }
    }
}
