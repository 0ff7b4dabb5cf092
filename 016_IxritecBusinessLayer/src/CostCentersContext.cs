/*
 * Keeps one process-wide current instance whose cost center tracking object is created only on
 * first access, and the same object is returned after that.
 */
using System;
using Ixritec.BusinessLayer.CostCenters;

namespace Ixritec.BusinessLayer
{
    internal class CostCentersContext
    {
        internal static CostCentersContext Current { get; set; }

        private readonly Lazy<CostCenterTracking> _costCenterTracking;
        internal CostCenterTracking CostCenterTracking { get { return _costCenterTracking.Value; } }

        internal CostCentersContext()
        {
            _costCenterTracking = new Lazy<CostCenterTracking>(() => new CostCenterTracking());
        }
    }
}
