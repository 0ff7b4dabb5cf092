/*
 * The built-in flag type registered under the name of
 * BuiltInReceivableFlagType.CustomerIsPayerReceivable. Its flag is active when the open item
 * reports IsCurrentCustomerPayer, and the flag takes its color from the configuration entry.
 */
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    internal class CustomerIsPayerReceivableType : ReceivableFlagsType
    {
        internal CustomerIsPayerReceivableType() : base(BuiltInReceivableFlagType.CustomerIsPayerReceivable.ToString())
        {
        }

        internal override ReceivableBuiltInFlag GetReceivableFlag(OpenItemBase openItem, ReceivableFlagXmlData receivableFlagXmlData)
        {
            bool isActive = openItem.IsCurrentCustomerPayer;

            return new ReceivableBuiltInFlag(BuiltInReceivableFlagType.CustomerIsPayerReceivable, isActive, receivableFlagXmlData.Color);
        }

   
    }
}
