/*
 * Typed wrapper that keeps one string in the shared base class and adds no extra behavior or
 * validation.
 */
namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public class PartialValidationGreaterThanOrEqualString : PartialValidationString
    {
        public PartialValidationGreaterThanOrEqualString(string value) : base(value)
        {
        }
    }
}
