/*
 * Reads a SessionInfo XML document and returns its monitoring definition id, answer id, customer
 * id, a UTC session time stamp and the product list. The constructor parses the text once into a
 * root element, and each getter then reads its own child or attribute from that root on every
 * call. The id getters return nullable values, so each caller decides what a missing id means. The
 * time stamp falls back to the current time, and products with incomplete data are skipped rather
 * than rejected.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DalleZo.Dir.Contract;

namespace AndroidRallatoService.Monitorings
{
    internal class SubmitMonitoringXml
    {
        internal const string ElementSessionInfo = "SessionInfo";
        internal const string AttributeSessionTimeStamp = "SessionTimeStamp";
        internal const string ElementMonitoringAnswerId = "MonitoringAnswerId";
        private const string ElementMonitoringDefinitionId = "MonitoringDefinitionId";
        private const string ElementCustomerId = "CustomerId";
        
        private const string ElementProducts = "Products";
        private const string ElementProduct = "Product";
        private const string ElementProductId = "ProductId";
        private const string ElementIsListed = "IsListed";
        private const string ElementExtending = "Extending";

        private readonly XmlReader _xmlReader;
        private readonly XElement _mainElement;

        /// <summary>
        /// The XmlReader is given the expected root name SessionInfo.
        /// </summary>
        internal SubmitMonitoringXml(string xmlText)
        {
            _xmlReader = new XmlReader(xmlText, ElementSessionInfo);
            _mainElement = _xmlReader.GetMainElement();
        }

        internal int? GetMonitoringDefinitionId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementMonitoringDefinitionId);
            return _xmlReader.GetElementIntValue(element);
        }

        internal int? GetMonitoringAnswerId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementMonitoringAnswerId);
            return _xmlReader.GetElementIntValue(element);
        }

        internal int? GetCustomerId()
        {
            XElement element = _xmlReader.GetElement(_mainElement, ElementCustomerId);
            return _xmlReader.GetElementIntValue(element);
        }

        /// <summary>
        /// The result is always UTC, and the current UTC time is the fallback when the
        /// SessionTimeStamp attribute is empty or TryParse fails.
        /// </summary>
        internal DateTime GetTimeStamp()
        {
            DateTime ret = DateTime.UtcNow;
            string timeStamp = _xmlReader.GetAttributeStringValue(_mainElement, AttributeSessionTimeStamp);
            if (!string.IsNullOrEmpty(timeStamp))
            {
                // TryParse uses the current culture, and text without an offset comes back with an
                // unspecified kind.
                if (DateTime.TryParse(timeStamp, out DateTime localTime))
                {
                    // ToUniversalTime treats an unspecified value as local time, so the device's
                    // offset is subtracted from it.
                    ret = localTime.ToUniversalTime();
                }
            }

            return ret;
        }


        /// <summary>
        /// Builds one DirSessionProduct per Product element under Products.
        /// </summary>
        internal List<DirSessionProduct> GetRallatoSessionProducts()
        {
            List<DirSessionProduct> ret = new List<DirSessionProduct>();

            XElement productsEement = _xmlReader.GetElement(_mainElement, ElementProducts);
            List<XElement> productsMonElements = _xmlReader.GetElements(productsEement, ElementProduct);
            foreach (XElement item in productsMonElements)
            {
                XElement productIdElement = _xmlReader.GetElement(item, ElementProductId);
                XElement isListedElement = _xmlReader.GetElement(item, ElementIsListed);
                XElement extendingElement = _xmlReader.GetElement(item, ElementExtending);
                int? productId = _xmlReader.GetElementIntValue(productIdElement);
                int? isListed = _xmlReader.GetElementIntValue(isListedElement);
                int? extending = null;
                // Extending is optional; without the element it stays null.
                if (extendingElement != null)
                {
                    extending = _xmlReader.GetElementIntValue(extendingElement);
                }

                // A product is added only when both ProductId and IsListed read as integers; any
                // other product is dropped silently.
                if (productId.HasValue && isListed.HasValue)
                {
                    DirSessionProduct rallatoSessionProduct = new DirSessionProduct();
                    rallatoSessionProduct.Id = productId.Value;
                    // Only the exact value 1 counts as listed, so 0 or 2 both give false.
                    rallatoSessionProduct.IsListed = isListed.Value.Equals(1) ? true : false;
                    // A missing or non-1 Extending value gives false; for example Extending 1
                    // gives true and Extending 3 gives false.
                    rallatoSessionProduct.Extending = extending.HasValue ? (extending.Value.Equals(1) ? true : false) : false;

                    ret.Add(rallatoSessionProduct);
                }
            }

            return ret;
        }
    }
}
