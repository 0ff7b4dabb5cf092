/*
 * Registry of the built-in receivable flag types, kept as named instances. The static constructor
 * creates one instance of each of the three subclasses and adds it to PossibleInstances. That
 * constructor runs before Parse or Instances is first used, so lookups always see all three. Parse
 * maps a configuration Id to its type, and GetReceivableFlag on that type builds the flag for a
 * given open item.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    internal abstract class ReceivableFlagsType : NamedInstance<ReceivableFlagsType>
    {
        private static readonly CustomersReceivableType CustomersReceivableType;
        private static readonly CustomerIsPayerReceivableType CustomerIsPayerReceivableType;
        private static readonly PayersReceivableType PayersReceivableType;

        static ReceivableFlagsType()
        {
            CustomersReceivableType = new CustomersReceivableType();
            CustomerIsPayerReceivableType = new CustomerIsPayerReceivableType();
            PayersReceivableType = new PayersReceivableType();
            PossibleInstances.Add(CustomersReceivableType);
            PossibleInstances.Add(CustomerIsPayerReceivableType);
            PossibleInstances.Add(PayersReceivableType);
        }

        protected ReceivableFlagsType(string name)
            : base(name)
        {
        }

        internal static IEnumerable<ReceivableFlagsType> Instances
        {
            get { return PossibleInstances; }
        }

        /// <summary>
        /// Matching ignores case, so "customersreceivable" finds CustomersReceivableType; null is
        /// returned when no name matches.
        /// </summary>
        internal static ReceivableFlagsType Parse(string name)
        {
            return PossibleInstances.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }

        internal abstract ReceivableBuiltInFlag GetReceivableFlag(OpenItemBase openItem, ReceivableFlagXmlData receivableFlagXmlData);
    }
}
