/*
 * Commitment kinds: order, compensation or booking sheet, values 0 to 2.
 */
namespace Ixritec.BusinessLayer.Budgets
{
    public enum CommitmentType
    {
        Order = 0,
        Compensation = 1,
        BookingSheet = 2
    }
}
