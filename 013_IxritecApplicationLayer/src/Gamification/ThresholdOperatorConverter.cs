/*
 * Maps lowercase operator keywords from threshold data to ThresholdOperator values. Matching is
 * exact and case-sensitive. Any other string, null included, throws InvalidDataException with the
 * input in its message.
 */
using System.IO;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class ThresholdOperatorConverter
    {
        public static ThresholdOperator GetOperatorFromString(string operatorString)
        {
            switch (operatorString)
            {
                case "equal":
                    return ThresholdOperator.Equals;
                case "lessthan":
                    return ThresholdOperator.Less;
                case "greaterthan":
                    return ThresholdOperator.More;
                case "lessthanorequal":
                    return ThresholdOperator.LessOrEquals;
                case "greaterthanorequal":
                    return ThresholdOperator.MoreOrEquals;
                default:
                    throw new InvalidDataException("ThresholdOperator cannot be cast from: " + operatorString);
            }
        }
    }
}
