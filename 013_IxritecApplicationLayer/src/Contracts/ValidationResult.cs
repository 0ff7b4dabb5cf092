/*
 * Contract validation problems numbered 0 to 5; default is MissingLanguage.
 */
namespace Ixritec.ApplicationLayer.Contracts
{
    public enum ValidationResult
    {
        MissingLanguage = 0,
        ValidFromAndTillAreNotValid = 1,
        FormAnswerContainsError = 2,
        FormAnswerIsEmpty = 3,
        SignatureIsMandatory = 4,
        MissingValidity = 5
    }
}
