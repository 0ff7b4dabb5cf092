using DalleZo.Core.Interfaces.Xml;

namespace DalleZo.Core.Implementations.Xml
{
    using Xml = System.Xml.Linq;

    public class XmlNodeElementFactory : IXmlNodeElementFactory
    {
        /// <summary>
        /// Creates a detached element that can be attached later with AddNode.
        /// </summary>
        public IXmlNodeElement Create(string name)
        {
            var result = new XmlNodeElement(new Xml.XElement(name));

            return result;
        }

        public IXmlNodeElement Create(string name, string content)
        {
            var result = new XmlNodeElement(new Xml.XElement(name, content));

            return result;
        }
    }
}
