/*
 * Read-only application-layer view of a business-layer formatted value: each property forwards to
 * the wrapped object, and only this assembly can construct it or read TargetValue.
 */
namespace Ixritec.ApplicationLayer.StoreRatings
{
    public class FormattedValue
    {
        private readonly BusinessLayer.StoreRatings.FormattedValue _formattedValue;

        internal FormattedValue(BusinessLayer.StoreRatings.FormattedValue formattedValue)
        {
            _formattedValue = formattedValue;
        }

        public string OriginalValue
        {
            get { return _formattedValue.OriginalValue; }
        }

        public string Value
        {
            get { return _formattedValue.Value; }
        }

        internal string TargetValue
        {
            get { return _formattedValue.TargetValue; }
        }
    }
}
