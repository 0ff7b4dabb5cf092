/*
 * Compensation discount given as a percentage (0) or an absolute amount (1).
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    internal enum CompensationDiscountType
    {
        Percentage,
        Absolute
    }
}
