/*
 * Comparison a target uses: less than, which is value zero, or greater than.
 */
namespace Ixritec.ApplicationLayer.StoreRatings
{
    public enum TargetOperator
    {
        LessThan,
        GreaterThan
    }
}
