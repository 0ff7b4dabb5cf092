/*
 * Rebate value failures: above the original value, or below zero.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public enum RebateDefinitionValidationFailure
    {
        ValueIsGreaterThanOriginalValue = 0,
        ValueIsLessThanZero = 1
    }
}
