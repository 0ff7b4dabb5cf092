/*
 * Builds new detached elements, either empty or holding text content, to attach elsewhere through
 * AddNode; the Xml alias refers to System.Xml.Linq rather than the enclosing namespace.
 */
using DalleZo.Core.Interfaces.Xml;

namespace DalleZo.Core.Implementations.Xml
{
    using Xml = System.Xml.Linq;

    public class XmlNodeElementFactory : IXmlNodeElementFactory
    {
        public IXmlNodeElement Create(string name)
        {
            return new XmlNodeElement(new Xml.XElement(name));
        }

        public IXmlNodeElement Create(string name, string content)
        {
            return new XmlNodeElement(new Xml.XElement(name, content));
        }
    }
}
