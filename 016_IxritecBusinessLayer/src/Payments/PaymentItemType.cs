/*
 * Payment item kinds start at 1, so the default value 0 matches no member.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public enum PaymentItemType
    {
        BookingSheet = 1,
        Order = 2,
        Compensation = 3
    }
}
