/*
 * A receivable flag defined by customization, carrying that customization's display text along
 * with its active state and color.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    public class ReceivableCustomFlag : ReceivableFlag
    {
        private readonly string _text;

        internal ReceivableCustomFlag(string text, bool isActive, string color) 
            : base(isActive, color)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
        }
    }
}
