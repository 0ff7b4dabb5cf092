/*
 * Abstract base for editable product filters: each reports its type and whether it is active, can
 * be cleared, and applies itself asynchronously to a collection filter builder.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public abstract class EditableMonitoringProductFilter : IMonitoringProductFilter
    {
        /// <summary>
        /// Internal, so only this assembly can derive filters.
        /// </summary>
        internal EditableMonitoringProductFilter()
        {
        }

        public event EventHandler ValueChanged;

        public abstract EditableMonitoringProductFilterType Type { get; }

        public abstract bool IsActive { get; }

        internal abstract bool HasAvailableItems { get; }

        public abstract void ClearValue();

        internal abstract Task<bool> SetFilter(MonitoringProductCollectionFilterBuilder filter);
    }
}
