/*
 * Approval workflow states of a booking sheet, starting at Draft.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public enum BookingSheetStatus
    {
        Draft,

        WaitingForApproval,

        Approved,

        Rejected,
    }
}
