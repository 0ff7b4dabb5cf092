/*
 * Typed wrapper that keeps one string in the shared base class and adds no extra behavior or
 * validation.
 */
namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public class PartialValidationLessThanOrEqualString : PartialValidationString
    {
        public PartialValidationLessThanOrEqualString(string value) : base(value)
        {
        }
    }
}
