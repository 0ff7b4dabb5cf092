/*
 * Booking sheet states numbered 0 to 3; Draft is the default.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public enum BookingSheetStatus
    {
        Draft = 0,
        WaitingForApproval = 1,
        Approved = 2,
        Rejected = 3
    }
}
