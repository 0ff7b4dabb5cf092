/*
 * Wraps a parsed XDocument behind IXmlDocument, serializing it back to text and finding elements
 * by slash-separated paths. The paths are walked by hand with Element and Elements lookups, not
 * evaluated as XPath, so only plain element names are understood. Found elements come back wrapped
 * as XmlNodeElement, and a path that matches nothing raises XmlDocumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DalleZo.Core.Interfaces.Xml;

namespace DalleZo.Core.Implementations.Xml
{
    public class XmlDocument : IXmlDocument
    {
        private readonly XDocument _xmlDocument;

        internal XmlDocument(XDocument xmlDocument)
        {
            _xmlDocument = xmlDocument;
        }

        public string XmlData
        {
            get
            {
                using (var writer = new Utf8StringWriter())
                {
                    using (XmlWriter xw = XmlWriter.Create(writer))
                    {
                        _xmlDocument.WriteTo(xw);
                        // XmlWriter buffers its output, so it is flushed before the StringWriter's
                        // text is read.
                        xw.Flush();
                        return writer.GetStringBuilder().ToString();
                    }
                }
            }
        }

        public IXmlNodeElement SelectSingleNode(string xpath)
        {
            var result = XPathSelect(xpath);
            if (result == null)
            {
                var exMsg = $"Xml document error: Node '{xpath}' does not exist!";
                throw new XmlDocumentException(exMsg);
            }

            return new XmlNodeElement(result);
        }

        public IXmlNodeList SelectNodes(string xpath)
        {
            // The walk starts at level 1: the first path segment stands for the root and is
            // skipped, never compared with the root's name.
            var elements = XPathSelectNodes(_xmlDocument.Root, xpath, 1).ToList();
            if (!elements.Any())
            {
                var exMsg = $"Xml document error: Path '{xpath}' does not exist!";
                throw new XmlDocumentException(exMsg);
            }
            var xmlNodeElements = elements.Select(x => new XmlNodeElement(x)).ToList();
            return new XmlNodeList(xmlNodeElements);
        }

        private IEnumerable<XElement> XPathSelectNodes(XElement parent, string xpath, int level)
        {
            var strings = xpath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            var result = new List<XElement>();
            if (level < strings.Length)
            {
                result = parent.Elements(strings[level]).ToList();
            }

            // Returns at the last segment or when a level matches nothing. E.g.
            // "config/items/item" splits into 3 segments: level 1 takes the root's items children,
            // then level 2 collects every item under each of them. A one-segment path returns an
            // empty list.
            if (level == (strings.Length - 1) || !result.Any())
            {
                return result;
            }

            var levelnodes = new List<XElement>();
            foreach (var element in result)
            {
                levelnodes.AddRange(XPathSelectNodes(element, xpath, level + 1));
            }

            return levelnodes;
        }

        private XElement XPathSelect(string xpath)
        {
            var strings = xpath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            XElement result = null;
            foreach (var segment in strings)
            {
                // The first segment is matched against the document root through
                // XDocument.Element, and each later one takes the first child of that name; e.g.
                // "config/items/item" gives root config, then its first items, then that element's
                // first item.
                if (result == null)
                {
                    result = _xmlDocument.Element(segment);
                }
                else
                {
                    result = result.Element(segment);
                }
            }

            return result;
        }
    }
}
