using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AndroidRallatoService.Monitorings
{
    /// <summary>
    /// Класс XmlReader: Представляет собой reader для xml.
    /// </summary>
    internal class XmlReader
    {
        /// <summary>
        /// Исходный текст xml.
        /// </summary>
        private readonly string _xmlText;

        /// <summary>
        /// Главный элемент xml.
        /// </summary>
        private readonly string _mainElementName;

        /// <summary>
        /// Готовый документ, пригодный для навигации и запросов Linq.
        /// </summary>
        private XDocument _xDocument;

        /// <summary>
        /// Конструктор для построения xml.
        /// </summary>
        /// <param name="xmlText">Текст xml.</param>
        /// <param name="mainElementName">Главный элемент xml.</param>
        internal XmlReader(string xmlText, string mainElementName)
        {
            _xmlText = xmlText;
            _mainElementName = mainElementName;
            // Parsing runs here once, so every getter works on the same already-built document.
            LoadXml();
        }

        /// <summary>
        /// Получить главный элемент xml.
        /// </summary>
        /// <returns>Главный элемент xml.</returns>
        internal XElement GetMainElement()
        {
            // Descendants searches the whole tree, so the first match in document order is taken
            // even when it is nested, and null is returned when no element has this name.
            return _xDocument.Descendants(_mainElementName).FirstOrDefault();
        }

        /// <summary>
        /// Получить xml-элемент.
        /// </summary>
        /// <param name="parentElement">Родительский элемент.</param>
        /// <param name="elementName">Имя элемента.</param>
        /// <returns>Элемент.</returns>
        internal XElement GetElement(XElement parentElement, string elementName)
        {
            var result = (XElement)null;
            if (parentElement != null)
            {
                // Descendants also matches deeper levels, so a grandchild with the same name can
                // be returned ahead of nothing at the direct child level.
                result = parentElement.Descendants(elementName).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Получить список xml-элементов.
        /// </summary>
        /// <param name="parentElement">Родительский элемент.</param>
        /// <param name="elementName">Имя элемента.</param>
        /// <returns>Список элементов.</returns>
        internal List<XElement> GetElements(XElement parentElement, string elementName)
        {
            var result = new List<XElement>();
            if (parentElement != null)
            {
                // A null parent gives an empty list, never null, so callers can iterate without
                // checking.
                result = parentElement.Descendants(elementName).ToList();
            }

            return result;
        }

        /// <summary>
        /// Получить значение int-текстового элемента xml.
        /// </summary>
        /// <param name="element">Текстовый элемент.</param>
        internal int? GetElementIntValue(XElement element)
        {
            var result = (int?)null;
            if (element != null)
            {
                // Only the first child node counts, so text before which a comment or child
                // element stands gives null, and text split by an element is read only up to that
                // element.
                var xText = element.FirstNode as XText;
                if (xText != null)
                {
                    // Text that is not a plain Int32, such as "12.5", an empty string or a value
                    // beyond int range, gives null rather than throwing.
                    result = int.TryParse(xText.Value, out int resVal) ? resVal : (int?)null;
                }
            }

            return result;
        }

        /// <summary>
        /// Получить значение строкового текстового элемента xml.
        /// </summary>
        /// <param name="element">Текстовый элемент.</param>
        internal string GetElementStringValue(XElement element)
        {
            string result = null;
            if (element != null)
            {
                var xText = element.FirstNode as XText;
                if (xText != null)
                {
                    result = xText.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Получить значение int-атрибута xml.
        /// </summary>
        /// <param name="element">xml-element.</param>
        /// <param name="attributeName">Имя атрибута.</param>
        internal int? GetAttributeIntValue(XElement element, string attributeName)
        {
            var result = (int?)null;
            if (element != null)
            {
                var attribute = element.Attribute(attributeName);
                if (attribute != null)
                {
                    // Whitespace around the number is allowed by int.TryParse, so " 7 " gives 7.
                    result = int.TryParse(attribute.Value, out int attrVal) ? attrVal : (int?)null;
                }
            }

            return result;
        }

        /// <summary>
        /// Получить значение строкового атрибута xml.
        /// </summary>
        /// <param name="element">xml-element.</param>
        /// <param name="attributeName">Имя атрибута.</param>
        internal string GetAttributeStringValue(XElement element, string attributeName)
        {
            string result = null;
            if (element != null)
            {
                var attribute = element.Attribute(attributeName);
                if (attribute != null)
                {
                    result = attribute.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Построить документ XDocument.
        /// </summary>
        private void LoadXml()
        {
            if (_xDocument == null)
            {
                // Parse throws on malformed or null text, so a bad document fails in the
                // constructor rather than later in the getters.
                _xDocument = XDocument.Parse(_xmlText);
            }
        }
    }
}
