/*
 * Factory that builds an IXmlDocument from XML text.
 */
namespace DalleZo.Core.Interfaces.Xml
{
    public interface IXmlDocumentFactory
    {
        IXmlDocument Create(string xmlData);
    }
}
