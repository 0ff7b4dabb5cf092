/*
 * Finalized order failure; its one member is fixed at 3.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderFinalizedDocumentValidationFailure
    {
        SignatureIsMandatory = 3
    }
}
