/*
 * Turns a custom flag Id into a ReceivableCustomFlag by looking it up in the open item's custom
 * receivable payment extensions. If no flag has that Id, null is returned. Otherwise the flag's
 * text and active state are combined with the color taken from configuration.
 */
using System.Globalization;
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags;
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations
{
    internal class ReceivableCustomization : IReceivableCustomization
    {
        private readonly OpenItem _openItem;

        public ReceivableCustomization(OpenItem openItem)
        {
            _openItem = openItem;
        }

        public ReceivableCustomFlag GetCustomReceivableFlag(string id, string color, CultureInfo cultureInfo)
        {
            ReceivableCustomFlag result = null;
            CustomReceivableFlag openItemFlag = _openItem.GetCustomReceivablePaymentExtensions().GetCustomFlag(id);
            // A color name that Enum.Parse rejects throws from the flag constructor;
            // ReceivableConfiguration catches and logs that.
            if (openItemFlag != null)
            {
                result = new ReceivableCustomFlag(openItemFlag.Text, openItemFlag.IsActive, color);
            }

            return result;
        }
    }
}
