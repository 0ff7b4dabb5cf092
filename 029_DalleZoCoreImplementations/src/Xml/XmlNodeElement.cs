/*
 * Wraps one XElement behind IXmlNodeElement, exposing its name, children, text and attributes, and
 * lets nodes be attached or detached. Attribute reads match by local name and ignore namespaces. A
 * missing attribute on a read or an update raises XmlDocumentException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DalleZo.Core.Interfaces.Xml;

namespace DalleZo.Core.Implementations.Xml
{
    public class XmlNodeElement : IXmlNodeElement
    {
        private readonly XElement _element;

        internal XmlNodeElement(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// LocalName drops any namespace, so Id is the bare element name.
        /// </summary>
        public string Id => _element.Name.LocalName;

        /// <summary>
        /// Elements gives only the direct child elements of this one, not deeper descendants.
        /// </summary>
        public IEnumerable<IXmlNodeElement> ChildNodes => _element.Elements().Select(x => new XmlNodeElement(x));

        /// <summary>
        /// Getting returns the concatenated text of all descendants, and setting replaces every
        /// child node with a single text value.
        /// </summary>
        public string InnerText { get => _element.Value; set => _element.Value = value; }

        public string GetAtributeStringValue(string attributeName)
        {
            if (TryGetAttributeByName(attributeName, out var attribute))
                return attribute.Value;

            var exMsg = $"Xml document error: Attribute '{attributeName}' does not exist! [NodeName: {_element.Name}]";
            throw new XmlDocumentException(exMsg);
        }

        public bool TryGetAttributeByName(string attributeName, out XAttribute attribute)
        {
            var result = false;
            // Only the first attribute whose local name matches is returned, so namespaced
            // attributes are found by their plain name.
            attribute = _element.Attributes().FirstOrDefault(x => x.Name.LocalName == attributeName);
            if (attribute != null)
            {
                result = true;
            }

            return result;
        }

        public void AddAttribute(string attributeName, string value)
        {
            // XElement.Add throws InvalidOperationException if an attribute of that name already
            // exists, so UpdateAttribute is the way to change a value.
            _element.Add(new XAttribute(attributeName, value));
        }

        public void RemoveAttribute(string attributeName)
        {
            // Matches by full XName and does nothing when no attribute has that name.
            _element.Attributes(attributeName).Remove();
        }

        public void AddNode(IXmlNodeElement node)
        {
            // Only XmlNodeElement instances can be added, because the cast needs the wrapped
            // XElement; an element that already has a parent is added as a copy.
            _element.Add(((XmlNodeElement)node)._element);
        }

        public void Remove()
        {
            // Detaches the element from its parent, and XElement.Remove throws
            // InvalidOperationException when there is none.
            _element.Remove();
        }

        public void UpdateAttribute(string attributeName, string value)
        {
            if (TryGetAttributeByName(attributeName, out var xAttribute))
            {
                xAttribute.SetValue(value);
            }
            else
            {
                var exMsg = $"Xml document error: Attribute '{attributeName}' does not exist! [NodeName: {_element.Name}]";
                throw new XmlDocumentException(exMsg);
            }
        }
    }
}
