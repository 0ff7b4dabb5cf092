/*
 * Delivery date failures: the date is missing, in the past, or beyond the customer's delivery
 * days.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum DeliveryScheduleValidationFailure
    {
        MissingDeliveryDate,
        DeliveryDateInThePastIsNotAllowed,
        DeliveryDateBeyondDeliveryDaysForCustomer
    }
}
