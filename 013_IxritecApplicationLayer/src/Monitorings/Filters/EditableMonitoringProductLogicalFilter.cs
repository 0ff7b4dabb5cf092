/*
 * Turns a one-of-many filter into a yes/no switch with the choices true and false. The callback
 * ignores the chosen value and only receives the builder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public abstract class EditableMonitoringProductLogicalFilter : EditableMonitoringProductOneFromManyFilter<bool>
	{
		internal EditableMonitoringProductLogicalFilter(EditableMonitoringProductFilterType filterType, Func<MonitoringProductCollectionFilterBuilder, Task> executeSetFilter)
			: base(filterType, new List<bool> { true, false }, GetIsActive, (filter, value) => executeSetFilter(filter))
		{
		}

		/// <summary>
		/// The value is its own activity, so true applies the filter and false (also the cleared
		/// default) applies nothing.
		/// </summary>
		private static bool GetIsActive(bool b)
		{
			return b;
		}
	}
}
