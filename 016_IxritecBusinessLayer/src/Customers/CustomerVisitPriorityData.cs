/*
 * Plain data holders for visit priority settings: who performed the last visit, the calculation
 * method, and a list of intervals, each with Start, End and a Color string.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerVisitPriorityData
    {
        public CustomerLastVisitPerformedBy PerformedBy { get; set; }
        public CustomerVisitPriorityCalculationMethod CalculationMethod { get; set; }
        public IEnumerable<CustomerVisitPriorityInterval> Intervals { get; set; }
    }

    public class CustomerVisitPriorityInterval
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Color { get; set; }
    }
}
