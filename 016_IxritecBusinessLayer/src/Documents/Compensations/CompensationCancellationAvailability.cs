/*
 * When a compensation may be cancelled; values 0 to 4 follow declaration order.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    internal enum CompensationCancellationAvailability
    {
        Anytime,
        NotAllowed,
        TillSynchronization,
        UntilActivityFinish,
        Custom,
    }
}
