/*
 * Names an expense filter by a set of codelist items, such as expense types. It keeps the given
 * sequence as it was passed.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Expenses.Filters
{
    internal class ExpenseCodelistFilter : IExpenseFilter
    {
        public ExpenseCodelistFilter(string name, IEnumerable<CodelistItem> types)
        {
            FilterName = name;
            Types = types;
        }
        public IEnumerable<CodelistItem> Types { get; set; }
        public string FilterName { get; set; }
    }
}
