/*
 * Finalized compensation failure; its one member is fixed at 3, not 0.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum CompensationFinalizedDocumentValidationFailure
    {
        SignatureIsMandatory = 3
    }
}
