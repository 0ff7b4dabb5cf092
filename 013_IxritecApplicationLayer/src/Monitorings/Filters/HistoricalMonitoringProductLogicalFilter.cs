/*
 * Provides a base for yes/no filters: the options are true and false, and only true is active. The
 * caller's callback is invoked without the value, because it runs only when Value is true.
 */
using System;
using Ixritec.BusinessLayer.Monitorings;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
    public abstract class HistoricalMonitoringProductLogicalFilter : HistoricalMonitoringProductOneFromManyFilter<bool>
    {
        internal HistoricalMonitoringProductLogicalFilter(HistoricalMonitoringProductFilterType filterType,
            Func<MonitoringProductCollectionFilterBuilder, Task> executeSetFilter)
            : base(filterType, new List<bool> { true, false }, GetIsActive, (filter, value) => executeSetFilter(filter))
        {
        }


        private static bool GetIsActive(bool b)
        {
            return b;
        }
    }
}
