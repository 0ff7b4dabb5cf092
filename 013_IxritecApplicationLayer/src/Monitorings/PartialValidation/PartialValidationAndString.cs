/*
 * Typed wrapper that keeps one string in the shared base class and adds no behavior of its own.
 */
namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public class PartialValidationAndString : PartialValidationString
    {
        public PartialValidationAndString(string value) : base(value)
        {
        }
    }
}
