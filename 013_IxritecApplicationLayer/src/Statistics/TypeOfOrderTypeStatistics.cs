/*
 * Splits order statistics into named order types and an Other bucket.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public enum TypeOfOrderTypeStatistics
    {
        OrderType,
        Other
    }
}
