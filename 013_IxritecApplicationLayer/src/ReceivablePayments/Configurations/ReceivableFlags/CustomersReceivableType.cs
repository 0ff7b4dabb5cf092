/*
 * The built-in flag type registered under the literal name "CustomersReceivable", which a
 * configuration Value must match. It yields a CustomerReceivable flag, active when the open item
 * is the current customer's.
 */
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    internal class CustomersReceivableType : ReceivableFlagsType
    {
        internal CustomersReceivableType() : base("CustomersReceivable")
        {
        }

        internal override ReceivableBuiltInFlag GetReceivableFlag(OpenItemBase openItem, ReceivableFlagXmlData receivableFlagXmlData)
        {
            bool isActive = openItem.IsCurrentCustomerOpenItem;

            return new ReceivableBuiltInFlag(BuiltInReceivableFlagType.CustomerReceivable, isActive, receivableFlagXmlData.Color);
        }


    }
}
