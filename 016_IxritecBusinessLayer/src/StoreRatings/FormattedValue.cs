/*
 * Immutable carrier for one value as three strings: the original, its formatted form and a target
 * value. Only code inside this assembly can create it.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public class FormattedValue
    {
        internal FormattedValue(string originalValue, string formattedValue, string targetValue)
        {
            OriginalValue = originalValue;
            Value = formattedValue;
            TargetValue = targetValue;
        }
        public string OriginalValue { get; }
        public string Value { get; }
        public string TargetValue { get; }
    }
}
