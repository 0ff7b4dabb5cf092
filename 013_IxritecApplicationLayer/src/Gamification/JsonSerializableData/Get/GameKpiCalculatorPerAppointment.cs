/*
 * Scores KPIs that are counted per appointment. It keeps a list of appointment thresholds that map
 * one appointment's progress to a KPI value, and it delegates scoring, progress, cap and display
 * points to an inner calculator. In AppointmentThresholds mode the thresholds come from the data
 * and the inner calculator is a thresholds calculator. For incremental comparison types, a single
 * threshold is built from Type and Per, and the inner calculator is capped or open with per 1, so
 * each qualifying appointment adds one unit.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class GameKpiCalculatorPerAppointment : GameKpiDataCalculator
    {
        private GameKpiDataCalculator _innerCalculator;
        private List<ThresholdData> _appointmentThresholds;

        public GameKpiCalculatorPerAppointment(CalculationMode calculationMode, GameKpiCalculatorData calculatorData)
        {
            if (calculationMode == CalculationMode.AppointmentThresholds)
            {
                // Sorted highest Points first, so GetKpiValueForAppointmentProgress picks the
                // best-paying threshold that matches. The inner calculator gets the unsorted list.
                _appointmentThresholds = calculatorData.GetThresholdsSortedByHighestFirst();
                _innerCalculator = new GameKpiCalculatorThresholds(calculatorData.GetThresholds());
            }
            else
            {
                // Points 1 means a qualifying appointment contributes one unit of KPI value. Per
                // is written with the invariant culture so that the later decimal.Parse with the
                // same culture reads it back.
                var thresholdData = new ThresholdData
                {
                    Operator = calculatorData.Type,
                    Points = 1,
                    Value = calculatorData.Per.ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
                _appointmentThresholds = new List<ThresholdData> {thresholdData};

                // Floor and Cap are truncated to int. Per is 1 because the single threshold
                // already turns each appointment into one unit.
                if (calculatorData.Cap == null)
                {
                    _innerCalculator = new GameKpiCalculatorOpenQuest(
                        calculatorData.Points,
                        1,
                        (int?) calculatorData.Floor);
                }
                else
                {
                    _innerCalculator = new GameKpiCalculatorCapped(
                        calculatorData.Points,
                        1,
                        (int?) calculatorData.Floor,
                        (int) calculatorData.Cap);
                }
            }
        }

        internal override bool HasCap() => _innerCalculator.HasCap();

        internal override bool IsCalculatePerAppointment() => true;

        internal override int GetDisplayPoints() => _innerCalculator.GetDisplayPoints();

        internal override decimal? GetTarget() => _innerCalculator.GetTarget();

        internal override decimal CalculateScore(decimal? kpiValue, decimal? denominator) =>
            _innerCalculator.CalculateScore(kpiValue, denominator);

        /// <summary>
        /// Overridden so that the inner calculator's floor and cap apply rather than this class's.
        /// </summary>
        internal override decimal GetProgress(decimal kpiValue, decimal? denominator) =>
            _innerCalculator.GetProgress(kpiValue, denominator);

        /// <summary>
        /// Returns the Points of the first threshold, in sorted order, whose operator holds for the
        /// progress, or null when none match. For example, thresholds of 10 or more for 3 points
        /// and 5 or more for 1 point give 1 for progress 7 and 3 for progress 12. Every Value is
        /// parsed even when its Operator is null, so each must be a valid invariant-culture
        /// decimal.
        /// </summary>
        internal decimal? GetKpiValueForAppointmentProgress(decimal appointmentProgress)
        {
            decimal? kpiValueForAppointmentProgress = null;
            foreach (var t in _appointmentThresholds)
            {
                var thresholdValue = decimal.Parse(t.Value, System.Globalization.CultureInfo.InvariantCulture);
                if (t.Operator != null)
                {
                    var @operator = ThresholdOperatorConverter.GetOperatorFromString(t.Operator);
                    if (Test(@operator, appointmentProgress, thresholdValue))
                    {
                        kpiValueForAppointmentProgress = t.Points;
                        break;
                    }
                }
            }

            return kpiValueForAppointmentProgress;
        }

        /// <summary>
        /// Reads the last threshold: the lowest-points one in AppointmentThresholds mode, or the
        /// single Per-based one otherwise. An empty list throws ArgumentOutOfRangeException.
        /// </summary>
        internal decimal GetAppointmentTarget() => decimal.Parse(
            _appointmentThresholds[_appointmentThresholds.Count - 1].Value,
            System.Globalization.CultureInfo.InvariantCulture);


        /// <summary>
        /// Operators not listed here compare as false, so such a threshold never matches.
        /// </summary>
        private bool Test(ThresholdOperator @operator, decimal progress, decimal thresholdValue)
        {
            switch (@operator)
            {
                case ThresholdOperator.Equals:
                    return progress == thresholdValue;
                case ThresholdOperator.Less:
                    return progress < thresholdValue;
                case ThresholdOperator.More:
                    return progress > thresholdValue;
                case ThresholdOperator.LessOrEquals:
                    return progress <= thresholdValue;
                case ThresholdOperator.MoreOrEquals:
                    return progress >= thresholdValue;
                default:
                    return false;
            }
        }
    }
}
