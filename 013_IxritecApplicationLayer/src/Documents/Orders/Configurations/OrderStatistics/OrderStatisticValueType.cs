/*
 * Kind of value an order statistic holds: Decimal or String.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics
{
    public enum OrderStatisticValueType
    {
        Decimal,
        String
    }
}
