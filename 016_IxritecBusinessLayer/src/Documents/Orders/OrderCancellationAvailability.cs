/*
 * Order cancellation windows, with the same members and values as
 * CompensationCancellationAvailability.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal enum OrderCancellationAvailability
    {
        Anytime,
        NotAllowed,
        TillSynchronization,
        UntilActivityFinish,
        Custom,
    }
}
