/*
 * Splits compensated totals by reason into named reasons and an Other bucket.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public enum TypeOfCompensatedTotalValueByReasonStatistics
    {
        CompensatedReason,
        Other
    }
}
