/*
 * Reads booking-sheet settings from the actual configuration XML. For any path whose selection on
 * the actual document throws XmlDocumentException, it reads the default document instead. Product
 * information comes from the children of the ProductInformation node, and the highlight flag comes
 * from a single settings node. Failures are logged or turned into defaults rather than propagated:
 * the flag defaults to true and the product list can come back empty.
 */
using System;
using System.Collections.Generic;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.Xml
{
    internal class XmlConfigurationParser
    {
        private readonly IXmlDocument _defaultXmlDocument;
        private readonly IXmlDocument _xmlDocument;

        internal XmlConfigurationParser(IXmlDocument xmlDocument, IXmlDocument defaultXmlDocument)
        {
            _defaultXmlDocument = defaultXmlDocument;
            _xmlDocument = xmlDocument;
        }

        private Logger Logger => ApplicationSessionContext.Instance.Logger;

        /// <summary>
        /// Errors on a single child are logged and that child is skipped, so one bad node does not
        /// drop the rest. The outer catch covers failing to find or enumerate the list and returns
        /// the entries gathered before the failure.
        /// </summary>
        public List<ProductInformationXmlData> GetProductInformationValues()
        {
            var productInformationXmlDataCollection = new List<ProductInformationXmlData>();

            try
            {
                var productInformations = GetNodeListFromValidConfiguration(XmlConfigurationPaths.ProductInformation);

                foreach (var productInformation in productInformations)
                {
                    try
                    {
                        var id = productInformation.Id;

                        // The comparison is ordinal and case-sensitive. A null Id throws, and the
                        // inner catch logs it.
                        if (id.Equals(XmlConfigurationPaths.BuildInProductInformationPath))
                        {
                            // A missing or empty Value is skipped. Example: a child with Id
                            // "BuiltInItem" and Value "DefaultUnitBarcode" yields one entry with
                            // IsBuiltIn set to true.
                            if (!String.IsNullOrEmpty(productInformation.GetAtributeStringValue(XmlConfigurationAtributes.ValueString)))
                            {
                                productInformationXmlDataCollection.Add(new ProductInformationXmlData(productInformation.GetAtributeStringValue(XmlConfigurationAtributes.ValueString), true));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogWarningAsync(exception.ToString());
            }

            return productInformationXmlDataCollection;
        }

        /// <summary>
        /// The flag defaults to true. A missing node or an unparsable value such as "yes" keeps
        /// true. bool.TryParse ignores case, so "False" gives false.
        /// </summary>
        internal bool GetAreHighlightNewBookingSheets()
        {
            var areHighlightNew = true;
            var rawResult = GetNodeFromValidConfiguration(XmlConfigurationPaths.HighlightNewBookingSheets);

            if (rawResult != null)
            {
                if (bool.TryParse(rawResult.GetAtributeStringValue(XmlConfigurationAtributes.ValueString), out bool value))
                {
                    areHighlightNew = value;
                }
            }

            return areHighlightNew;
        }

        /// <summary>
        /// ChildNodes is read without a null check, so a path that selects no node throws here.
        /// GetProductInformationValues catches that exception.
        /// </summary>
        private IEnumerable<IXmlNodeElement> GetNodeListFromValidConfiguration(string pathToXmlNode)
        {
            IEnumerable<IXmlNodeElement> nodeList;
            if (IsConfigurationValid(pathToXmlNode))
            {
                nodeList = _xmlDocument.SelectSingleNode(pathToXmlNode).ChildNodes;
            }
            else
            {
                nodeList = _defaultXmlDocument.SelectSingleNode(pathToXmlNode).ChildNodes;
            }

            return nodeList;
        }

        /// <summary>
        /// Only the default lookup is wrapped, because IsConfigurationValid has just shown that the
        /// same selection on the actual document does not throw XmlDocumentException. A failing
        /// default lookup gives null, which the caller treats as "keep the default true".
        /// </summary>
        private IXmlNodeElement GetNodeFromValidConfiguration(string pathToXmlNode)
        {
            IXmlNodeElement xmlElement;
            if (IsConfigurationValid(pathToXmlNode))
            {
                xmlElement = _xmlDocument.SelectSingleNode(pathToXmlNode);
            }
            else
            {
                try
                {
                    xmlElement = _defaultXmlDocument.SelectSingleNode(pathToXmlNode);
                }
                catch
                {
                    xmlElement = null;
                }
            }

            return xmlElement;
        }

        /// <summary>
        /// Validity depends only on whether an XmlDocumentException is thrown. Other exception
        /// types are not caught here and reach the caller, and the selected node itself is
        /// discarded.
        /// </summary>
        private bool IsConfigurationValid(string pathToXmlNode)
        {
            var isValid = true;

            try
            {
                _xmlDocument.SelectSingleNode(pathToXmlNode);
            }
            catch (XmlDocumentException)
            {
                isValid = false;
            }

            return isValid;
        }
    }
}
