/*
 * Gives access to the custom receivable flags of one open item. GetCustomFlag loads the flag's
 * configuration by extension id and, when one exists, builds a CustomReceivableFlag, which runs
 * its SQL at once; an unknown id returns null instead.
 */
using Ixritec.BusinessLayer.ReceivablePayments.Repository;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class CustomReceivablePaymentExtensions
    {
        private readonly OpenItem _openItem;

        internal CustomReceivablePaymentExtensions(OpenItem openItem)
        {
            _openItem = openItem;
        }

        public CustomReceivableFlag GetCustomFlag(string extensionId)
        {
            CustomReceivableFlag customReceivableFlagData = null;
            var customReceivableFlag = _openItem.ReceivablePaymentConfigurationRepository.Value.GetCustomReceivableFlag(extensionId);
            if (customReceivableFlag != null)
            {
                customReceivableFlagData = new CustomReceivableFlag(_openItem, extensionId, customReceivableFlag.Value.Text, customReceivableFlag.Value.SqlStatement, customReceivableFlag.Value.SqlField);
            }

            return customReceivableFlagData;
        }
    }
}
