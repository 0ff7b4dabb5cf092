/*
 * Internal choice between computing all Kpis or only the calculated ones.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    internal enum StoreRatingCalculationMode
    {
        AllKpis,
        CalculatedKpisOnly
    }
}
