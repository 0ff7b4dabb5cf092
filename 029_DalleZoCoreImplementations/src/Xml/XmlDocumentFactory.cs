/*
 * Parses XML text into a wrapped document; malformed text makes XDocument.Parse throw.
 */
using System.Xml.Linq;
using DalleZo.Core.Interfaces.Xml;

namespace DalleZo.Core.Implementations.Xml
{
    public class XmlDocumentFactory : IXmlDocumentFactory
    {
        public IXmlDocument Create(string xmlData)
        {
            return new XmlDocument(XDocument.Parse(xmlData));
        }
    }
}
