/*
 * Four comparison operators for store rating targets, valued 0 to 3.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public enum TargetOperator
    {
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual
    }
}
