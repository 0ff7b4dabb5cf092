/*
 * Measures how long an activity spends on each cost center. The currently open cost center and its
 * start time are kept in a temporary table through CostCenterRepository. ChangeTracking closes the
 * open segment by adding its elapsed time to the activity's totals, then either opens a segment
 * for the new cost center or clears the temporary table when null is passed. FinalizeTracking
 * closes the last segment and then books any untracked remainder. RemoveAllTrackingOnActivity
 * discards both the saved totals and the open segment. The repository is created on first use.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.CostCenters.Repository;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.CostCenters
{
    internal class CostCenterTracking
    {
        private readonly Lazy<CostCenterRepository> _costCenterRepository;

        internal CostCenterTracking()
        {
            _costCenterRepository = new Lazy<CostCenterRepository>(() => new CostCenterRepository());
        }

        internal void ChangeTracking(CodelistItem costCenter, Activity activity)
        {
            var lastTrackedCostCenter = _costCenterRepository.Value.GetCurrentlyTrackedCostCenter();
            var lastTrackedCostCenterCodelistItem = lastTrackedCostCenter?.Item1;
            var lastTrackedCostCenterDateTime = lastTrackedCostCenter?.Item2;
            // Selecting the cost center that is already open keeps its segment running; a
            // different one, or null, closes it.
            if (lastTrackedCostCenterCodelistItem != null && !lastTrackedCostCenterCodelistItem.Equals(costCenter))
            {
                var currentDateTime = CurrentDateTime.Instance.Get();
                // Milliseconds are cut from the end time only; the start time stored at insert
                // keeps them. Example: start 10:00:00.000, now 10:05:30.700, end 10:05:30, so 330
                // seconds are saved.
                currentDateTime = currentDateTime.AddMilliseconds(-currentDateTime.Millisecond);

                _costCenterRepository.Value.SaveActivityCostCenter(lastTrackedCostCenterCodelistItem, 
                    activity, currentDateTime.Subtract(lastTrackedCostCenterDateTime.Value));
            }

            if (costCenter == null)
            {
                _costCenterRepository.Value.DeleteCostCentersFromTemporaryTable();
            }
            else
            {
                // When the same cost center is chosen again, its original start time is kept.
                if (!costCenter.Equals(lastTrackedCostCenterCodelistItem))
                {
                    // The insert clears the temporary table first, so only this segment stays
                    // open.
                    _costCenterRepository.Value.InsertCostCenterInTemporaryTable(costCenter, CurrentDateTime.Instance.Get());
                }
            }
        }

        internal void FinalizeTracking(Activity activity)
        {
            // Passing null saves the open segment and clears the temporary table, so the following
            // remainder calculation already includes it.
            ChangeTracking(null, activity);

            _costCenterRepository.Value.FinalizeTracking(activity);
        }

        internal void RemoveAllTrackingOnActivity(Activity activity)
        {
            _costCenterRepository.Value.RemoveAllTrackingOnActivity(activity);
            _costCenterRepository.Value.DeleteCostCentersFromTemporaryTable();
        }
    }
}
