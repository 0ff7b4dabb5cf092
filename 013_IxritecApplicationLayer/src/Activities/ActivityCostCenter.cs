/*
 * Exposes a business-layer cost-center assignment of an activity: its duration directly, and its
 * cost-center code list item through an async read on the custom task scheduler.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityCostCenter
	{
		internal ActivityCostCenter(BusinessLayer.Activities.ActivityCostCenter activityCostCenter)
		{
			BlActivityCostCenter = activityCostCenter;
		}

		public TimeSpan Duration => BlActivityCostCenter.Duration;

		internal BusinessLayer.Activities.ActivityCostCenter BlActivityCostCenter { get; }

		public async Task<CodelistItem?> GetCostCenterCodelistAsync()
		{
			CodelistItem? result = null;

			await CustomTaskScheduler.Schedule(() =>
				{
					// Yields null when no cost center is set.
					result = BlActivityCostCenter.CostCenter != null ? new CodelistItem(BlActivityCostCenter.CostCenter) : null;
				});

			return result;
		}
	}
}
