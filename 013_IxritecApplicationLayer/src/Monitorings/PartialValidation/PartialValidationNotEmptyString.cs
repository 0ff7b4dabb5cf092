/*
 * Typed wrapper that keeps one string in the shared base class and adds no behavior of its own.
 */
namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public class PartialValidationNotEmptyString : PartialValidationString
    {
        public PartialValidationNotEmptyString(string value) : base(value)
        {
        }
    }
}
