/*
 * Built-in order statistics: totals with or without VAT and discounts, weights, volume, number of
 * eaches and total VAT.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics
{
    public enum BuiltInOrderStatisticType
    {
        TotalValueWithVAT,
        TotalValueWithoutVAT,
        TotalValueWithoutDiscountsAndVAT,
        TotalWeight,
        TotalWeightNetto,
        TotalVolume,
        NumberOfEaches,
        TotalVAT
    }
}
