/*
 * Base class for configuration readers; each instance creates its own XmlConfigurationRepository,
 * and the protected helpers pass calls straight to it.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public abstract class ConfigurationRepository
    {
        protected ConfigurationRepository()
        {
            XmlConfigurationRepository = new XmlConfigurationRepository();
        }

        internal XmlConfigurationRepository XmlConfigurationRepository { get; }

        protected IEnumerable<XElement> GetAllElements(IEnumerable<XElement> xElements, string nameElement)
        {
            return XmlConfigurationRepository.GetAllElements(xElements, nameElement);
        }

        protected string GetAttributeValue(XAttribute attribute)
        {
            return XmlConfigurationRepository.GetAttributeValue(attribute);
        }
    }
}
