/*
 * Validation outcome; values rise from 0 (valid) through warnings to 2 (errors).
 */
namespace Ixritec.ApplicationLayer.Core
{
    public enum ValidationStatus
    {
        IsValid = 0,
        FailedOnlyWarningValidations = 1,
        OneOrMoreErrorValidationsFailed = 2
    }
}
