/*
 * Internal expense filter contract that exposes only a filter name.
 */
namespace Ixritec.BusinessLayer.Expenses.Filters
{
    internal interface IExpenseFilter
    {
        string FilterName { get; }
    }
}
