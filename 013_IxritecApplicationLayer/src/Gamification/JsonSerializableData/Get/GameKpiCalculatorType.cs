/*
 * Kinds of KPI calculators: linear, thresholds, or one of four comparisons.
 */
namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    internal enum GameKpiCalculatorType
    {
        TypeLinear,
        Thresholds,
        TypeLessOrEquals,
        TypeLess,
        TypeMoreOrEquals,
        TypeMore
    }
}
