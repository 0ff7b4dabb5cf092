/*
 * Translates between GameKpiCalculatorType and the type strings used in calculator JSON, and
 * evaluates the comparison types. GetStringValue and GetGameKpiCalculatorType are inverses for all
 * six types, so any type survives a round trip through its string.
 */
using System;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    static class GameKpiCalculatorTypeConverter
    {
        /// <summary>
        /// Values outside the six listed types throw ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetStringValue(GameKpiCalculatorType type)
        {
            string stringValue = null;
            switch (type)
            {
                case GameKpiCalculatorType.TypeLinear:
                    stringValue = "linear";
                    break;
                case GameKpiCalculatorType.TypeLessOrEquals:
                    stringValue = "lessthanorequal";
                    break;
                case GameKpiCalculatorType.TypeLess:
                    stringValue = "lessthan";
                    break;
                case GameKpiCalculatorType.TypeMoreOrEquals:
                    stringValue = "greaterthanorequal";
                    break;
                case GameKpiCalculatorType.TypeMore:
                    stringValue = "greaterthan";
                    break;
                case GameKpiCalculatorType.Thresholds:
                    stringValue = "thresholds";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            return stringValue;
        }

        /// <summary>
        /// Every type except linear counts as per activity, so Thresholds counts here too.
        /// GameKpiCalculatorData.IsCalculatedPerAppointment instead returns false for Thresholds.
        /// </summary>
        internal static bool GetIsCalculatedPerActivity(GameKpiCalculatorType type)
        {
            return type != GameKpiCalculatorType.TypeLinear;
        }

        /// <summary>
        /// Tests value against threshold with the type's operator. For example, value 5 and
        /// threshold 5 pass for LessOrEquals and MoreOrEquals but fail for Less and More. Linear
        /// has no comparison and throws InvalidOperationException. Thresholds matches no case and
        /// returns false.
        /// </summary>
        internal static bool CompareValuesBasedOnCalculatorType(decimal value, decimal threshold,
            GameKpiCalculatorType type)
        {
            var thresholdReceived = false;
            var comparator = value.CompareTo(threshold);

            switch (type)
            {
                case GameKpiCalculatorType.TypeLinear:
                    throw new InvalidOperationException();
                case GameKpiCalculatorType.TypeLessOrEquals:
                    thresholdReceived = comparator <= 0;
                    break;
                case GameKpiCalculatorType.TypeLess:
                    thresholdReceived = comparator < 0;
                    break;
                case GameKpiCalculatorType.TypeMoreOrEquals:
                    thresholdReceived = comparator >= 0;
                    break;
                case GameKpiCalculatorType.TypeMore:
                    thresholdReceived = comparator > 0;
                    break;
            }

            return thresholdReceived;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Null or any other string returns null, which makes
        /// GameKpiCalculatorData.CalculatorType throw.
        /// </summary>
        internal static GameKpiCalculatorType? GetGameKpiCalculatorType(string stringValue)
        {
            GameKpiCalculatorType? type = null;
            switch (stringValue)
            {
                case "linear":
                    type = GameKpiCalculatorType.TypeLinear;
                    break;
                case "thresholds":
                    type = GameKpiCalculatorType.Thresholds;
                    break;
                case "lessthanorequal":
                    type = GameKpiCalculatorType.TypeLessOrEquals;
                    break;
                case "lessthan":
                    type = GameKpiCalculatorType.TypeLess;
                    break;
                case "greaterthanorequal":
                    type = GameKpiCalculatorType.TypeMoreOrEquals;
                    break;
                case "greaterthan":
                    type = GameKpiCalculatorType.TypeMore;
                    break;
            }

            return type;
        }
    }
}
