/*
 * Save-as-draft failure for compensations; its one member is fixed at 1.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum CompensationSaveAsDraftValidationFailure
    {
        MandatoryFieldHasNoValue = 1
    }
}
