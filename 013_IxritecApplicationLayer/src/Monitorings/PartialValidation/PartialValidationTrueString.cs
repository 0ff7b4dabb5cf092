namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    /// <summary>
    /// Holds the localized wording for the true value.
    /// </summary>
    public class PartialValidationTrueString : PartialValidationString
    {
        public PartialValidationTrueString(string value) : base(value)
        {
        }
    }
}
