/*
 * Typed wrapper that keeps one string in the shared base class and adds no extra behavior or
 * validation.
 */
namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public class PartialValidationGreaterThanString : PartialValidationString
    {
        public PartialValidationGreaterThanString(string value) : base(value)
        {
        }
    }
}
