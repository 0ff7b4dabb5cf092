/*
 * Base class for the KPI scoring calculators and the factory that picks one. Create maps a
 * calculation mode and calculator data to a subclass. GetProgress turns a raw KPI value into
 * progress by flooring it, dividing by a denominator and clamping to the target, and
 * CalculateScoreFromProgress converts progress into points. Subclasses supply the cap, target and
 * display points and may override flooring.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public abstract class GameKpiDataCalculator
    {
        internal abstract bool HasCap();
        internal abstract int GetDisplayPoints();
        internal abstract decimal? GetTarget();
        internal abstract decimal CalculateScore(decimal? kpiValue, decimal? denominator);

        internal static GameKpiDataCalculator Create(
            CalculationMode calculationMode,
            GameKpiCalculatorData calculatorData)
        {
            // Incremental splits three ways: comparison types count per appointment, a null Cap
            // gives an open quest, and a set Cap gives a capped quest. Floor and Cap are truncated
            // toward zero when cast to int. Any other mode throws ArgumentOutOfRangeException.
            switch (calculationMode)
            {
                case CalculationMode.Incremental:
                    if (calculatorData.IsCalculatedPerAppointment())
                    {
                        return new GameKpiCalculatorPerAppointment(calculationMode, calculatorData);
                    }

                    if (calculatorData.Cap == null)
                    {
                        return new GameKpiCalculatorOpenQuest(
                            calculatorData.Points,
                            calculatorData.Per,
                            (int?) calculatorData.Floor);
                    }

                    return new GameKpiCalculatorCapped(
                        calculatorData.Points,
                        calculatorData.Per,
                        (int?) calculatorData.Floor,
                        (int) calculatorData.Cap);

                case CalculationMode.Customer:
                    return new GameKpiCalculatorCustomer(calculatorData.Points, calculatorData.Per, calculatorData.Cap);

                case CalculationMode.Thresholds:
                    return new GameKpiCalculatorThresholds(calculatorData.GetThresholds());

                case CalculationMode.AppointmentThresholds:
                    return new GameKpiCalculatorPerAppointment(calculationMode, calculatorData);

                default:
                    throw new ArgumentOutOfRangeException(nameof(calculationMode), calculationMode, null);
            }
        }

        internal virtual bool IsCalculatePerAppointment() => false;

        /// <summary>
        /// For example, a floored value of 12 with denominator 4 gives 3, while a denominator below
        /// 1, such as 0 or 0.5, divides by 1. Zero or negative floored values give 0. Capped
        /// calculators then clamp to GetTarget, whose value must be set when HasCap is true.
        /// </summary>
        internal virtual decimal GetProgress(decimal kpiValue, decimal? denominator)
        {
            kpiValue = GetFlooredKpiValue(kpiValue);
            if (kpiValue.CompareTo(0) > 0)
            {
                if (denominator.HasValue)
                {
                    var divider = Math.Max(1, denominator.Value);
                    kpiValue = kpiValue / divider;
                }

                if (HasCap())
                {
                    var target = GetTarget();
                    kpiValue = Math.Min(kpiValue, target.Value);
                }
                
                return kpiValue;
            }

            return 0;
        }

        internal virtual decimal GetFlooredKpiValue(decimal kpiValue)
        {
            return kpiValue;
        }

        /// <summary>
        /// With rounding, which applies when there is no denominator, progress/per is rounded to
        /// whole units with halves going to even; the product is then rounded away from zero. For
        /// example, with progress 5, per 2 and points 3, the rounded path gives 2.5 → 2 → 6, while
        /// the unrounded path gives 7.5 → 8. Per must not be 0.
        /// </summary>
        internal static decimal CalculateScoreFromProgress(
            decimal progress,
            decimal points,
            decimal per,
            bool useRounding)
        {
            var shouldUseRounding = useRounding;
            decimal score;
            if (shouldUseRounding)
            {
                score = decimal.Round(progress / per, 0, MidpointRounding.ToEven);
            }
            else
            {
                score = progress / per;
            }

            return decimal.Round(score * points, 0, MidpointRounding.AwayFromZero);
        }
    }
}
