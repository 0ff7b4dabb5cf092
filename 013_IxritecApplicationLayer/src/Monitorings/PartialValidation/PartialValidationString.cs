/*
 * Abstract base that holds one string value. The constructor sets it once, and code outside the
 * class can only read it.
 */
namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public abstract class PartialValidationString
    {
        protected PartialValidationString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
