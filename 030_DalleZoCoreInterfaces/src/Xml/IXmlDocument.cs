/*
 * XML document contract exposing the raw data and XPath node selection.
 */
namespace DalleZo.Core.Interfaces.Xml
{
    public interface IXmlDocument
    {
        string XmlData { get; }
        IXmlNodeElement SelectSingleNode(string xpath);
        IXmlNodeList SelectNodes(string xpath);
    }
}
