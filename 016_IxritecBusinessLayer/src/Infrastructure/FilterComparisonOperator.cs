/*
 * Filter comparisons coded 0 to 2: equal, lower or equal, greater or equal.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public enum FilterComparisonOperator
    {
        Equal = 0,
        LowerOrEqual = 1,
        GreaterOrEqual = 2,
    }
}
