/*
 * Factory for named XML elements, optionally with initial text content.
 */
namespace DalleZo.Core.Interfaces.Xml
{
    public interface IXmlNodeElementFactory
    {
        IXmlNodeElement Create(string name);
        IXmlNodeElement Create(string name, string content);
    }
}
