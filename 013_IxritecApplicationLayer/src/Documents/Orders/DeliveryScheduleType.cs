/*
 * Delivery schedule modes; NotUsed is 0 and so is the default value.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum DeliveryScheduleType
    {
        NotUsed = 0,
        AnyDate,
        BasedOnCustomersDeliveryDays
    }
}
