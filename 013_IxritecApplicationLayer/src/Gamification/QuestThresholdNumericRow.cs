/*
 * Threshold row for numeric answers. It holds the points, the comparison value and an optional
 * operator, and records whether the value is a decimal, an integer or a percentage. The operator
 * can be rendered as a symbol for display.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class QuestThresholdNumericRow : QuestThresholdRow
    {
        private readonly ThresholdType _thresholdType;
        private readonly ThresholdOperator? _thresholdOperator;
        private readonly decimal _value;

        public QuestThresholdNumericRow(ThresholdType thresholdType, decimal points, ThresholdOperator? thresholdOperator, decimal value) : base(points)
        {
            _value = value;
            _thresholdType = thresholdType;
            _thresholdOperator = thresholdOperator;
        }

        public decimal GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Returns null when no operator was set or the operator has no symbol here; for example,
        /// MoreOrEquals becomes "≥" and Less becomes "&lt;".
        /// </summary>
        public string GetOperatorAsString()
        {
            string toReturn = null;
            if (_thresholdOperator.HasValue)
            {
                ThresholdOperator? op = _thresholdOperator;
                if (op != null)
                    switch (op.GetValueOrDefault())
                    {
                        case ThresholdOperator.Equals:
                            toReturn = "=";
                            break;
                        case ThresholdOperator.Less:
                            toReturn = "<";
                            break;
                        case ThresholdOperator.More:
                            toReturn = ">";
                            break;
                        case ThresholdOperator.LessOrEquals:
                            toReturn = "≤";
                            break;
                        case ThresholdOperator.MoreOrEquals:
                            toReturn = "≥";
                            break;
                    }
            }
            return toReturn;
        }

        /// <summary>
        /// True only for Percent, which QuestThresholds uses for out-of-stock and distribution
        /// KPIs.
        /// </summary>
        public bool IsPercentage()
        {
            return _thresholdType == ThresholdType.Percent;
        }
    }
}
