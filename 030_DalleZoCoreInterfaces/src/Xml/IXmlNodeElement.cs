/*
 * Editable XML element contract with an id, inner text and child elements, attribute read, add,
 * update and remove, appending child nodes, and removing itself. TryGetAttributeByName exposes the
 * System.Xml.Linq XAttribute directly.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DalleZo.Core.Interfaces.Xml
{
    public interface IXmlNodeElement
    {
        string Id { get; }

        string InnerText { get; set; }

        IEnumerable<IXmlNodeElement> ChildNodes { get; }

        string GetAtributeStringValue(string atributName);

        bool TryGetAttributeByName(string attributeName, out XAttribute attribute);

        void AddAttribute(string attributeName, string value);

        void RemoveAttribute(string attributeName);

        void AddNode(IXmlNodeElement node);

        void Remove();

        void UpdateAttribute(string attributeName, string value);
    }
}
