/*
 * Wraps one non-blank filter value string read from the configuration XML so it can be parsed into
 * a product filter.
 */
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Payments.Configuration
{
    internal class FilterXmlData
    {
        internal FilterXmlData(string value)
        {
            Value = value;
        }

        internal string Value { get; private set; }
    }
}
