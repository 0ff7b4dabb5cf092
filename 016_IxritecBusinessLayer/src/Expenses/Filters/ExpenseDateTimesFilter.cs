/*
 * Names an expense filter by a date range. Either end may be null, and nothing checks that Start
 * is earlier than End.
 */
using System;

namespace Ixritec.BusinessLayer.Expenses.Filters
{
    internal class ExpenseDateTimesFilter : IExpenseFilter
    {
        public ExpenseDateTimesFilter(string name, DateTime? start, DateTime? end)
        {
            FilterName = name;
            Start = start;
            End = end;
        }

        public DateTime? End { get; set; }
        public DateTime? Start { get; set; }
        public string FilterName { get; set; }
    }
}
