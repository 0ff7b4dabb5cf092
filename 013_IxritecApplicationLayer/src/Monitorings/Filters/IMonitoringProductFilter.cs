/*
 * Common contract for a monitoring product filter: active state, clearing, and a change event.
 */
using System;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public interface IMonitoringProductFilter
	{
		event EventHandler ValueChanged;

		bool IsActive { get; }
		void ClearValue();
	}
}
