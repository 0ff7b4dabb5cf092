/*
 * An immutable pair of a success flag and an optional message, set only through internal
 * constructors; the one-argument form leaves Message null.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class ExternalPricingResult
    {
        private readonly bool _result;
        private readonly string _message;

        internal ExternalPricingResult(bool result) : this(result, null) { }

        internal ExternalPricingResult(bool result, string message)
        {
            _result = result;
            _message = message;
        }

        public bool Result => _result;

        public string Message => _message;
    }
}
