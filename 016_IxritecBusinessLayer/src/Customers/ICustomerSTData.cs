/*
 * Seven read-only flags, Monday through Sunday, each reporting whether that weekday is also a
 * delivery day.
 */
namespace Ixritec.BusinessLayer.Customers
{
    internal interface ICustomerSTData
    {
        bool IsDeliveryDayAlsoOnMonday { get; }

        bool IsDeliveryDayAlsoOnTuesday { get; }

        bool IsDeliveryDayAlsoOnWednesday { get; }

        bool IsDeliveryDayAlsoOnThursday { get; }

        bool IsDeliveryDayAlsoOnFriday { get; }

        bool IsDeliveryDayAlsoOnSaturday { get; }

        bool IsDeliveryDayAlsoOnSunday { get; }
    }
}
