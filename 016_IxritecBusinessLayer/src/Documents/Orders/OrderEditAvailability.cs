/*
 * When an order may be edited: anytime, never, or until synchronization or cutoff.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal enum OrderEditAvailability
    {
        Anytime,
        NotAllowed,
        MyOnlyUntilSynchronization,
        MyOnlyUntilCutoff,
        AllUntilCutoff,
    }
}
