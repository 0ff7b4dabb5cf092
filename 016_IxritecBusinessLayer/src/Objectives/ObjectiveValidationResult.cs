/*
 * Outcome of an objective check: valid, or a mandatory field has no value.
 */
namespace Ixritec.BusinessLayer.Objectives
{
    public enum ObjectiveValidationResult
    {
        IsValid,
        MandatoryFieldHasNoValue
    }
}
