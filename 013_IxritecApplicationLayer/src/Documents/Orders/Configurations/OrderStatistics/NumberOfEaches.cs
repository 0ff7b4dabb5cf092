/*
 * Supplies the number-of-eaches order statistic by wrapping the order's TotalNumberOfEaches in a
 * BuildInOrderStatistic tagged NumberOfEaches.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics
{
    internal class NumberOfEaches : OrderStatisticType
    {
        internal NumberOfEaches() : base("NumberOfEaches")
        {
        }

        internal override BuildInOrderStatistic GetOrderStatistic(Order order)
        {
            return new BuildInOrderStatistic(BuiltInOrderStatisticType.NumberOfEaches, order.TotalNumberOfEaches);
        }
    }
}
