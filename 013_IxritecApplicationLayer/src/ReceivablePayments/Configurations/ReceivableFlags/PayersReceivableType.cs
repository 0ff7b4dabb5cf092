/*
 * The built-in flag type registered under the name of BuiltInReceivableFlagType.PayersReceivable.
 * Its flag is active when GetIsCurrentCustomersDefaultPayer returns true for the open item, and
 * the flag takes its color from configuration.
 */
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    internal class PayersReceivableType : ReceivableFlagsType
    {
        internal PayersReceivableType()
            : base(BuiltInReceivableFlagType.PayersReceivable.ToString())
        {

        }

        internal override ReceivableBuiltInFlag GetReceivableFlag(OpenItemBase openItem, ReceivableFlagXmlData receivableFlagXmlData)
        {
            bool isActive = openItem.GetIsCurrentCustomersDefaultPayer();

            return new ReceivableBuiltInFlag(BuiltInReceivableFlagType.PayersReceivable, isActive, receivableFlagXmlData.Color);
        }


    }
}
