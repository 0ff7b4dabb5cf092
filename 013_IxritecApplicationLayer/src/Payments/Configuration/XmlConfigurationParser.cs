/*
 * Reads the BuiltInFilter values from a payment configuration XML document, falling back to a
 * default document. GetProductFiltersValues uses the actual document unless selecting
 * /Configuration/ProductFilters in it throws XmlDocumentException, and otherwise reads the default
 * one. It then collects the non-blank Value attribute of each BuiltInFilter node. Read errors are
 * logged as warnings and give a partial or empty list rather than an exception.
 */
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Xml;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters;
using System;

namespace Ixritec.ApplicationLayer.Payments.Configuration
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

        public List<FilterXmlData> GetProductFiltersValues()
        {
            IXmlDocument document = _defaultXmlDocument;
            if (IsConfigurationValid("/Configuration/ProductFilters"))
            {
                document = _xmlDocument;
            }

            return ReadPaymentFilterXmlData(document);
        }

        /// <summary>
        /// The selected node is discarded. Validity here means only that the selection did not
        /// throw XmlDocumentException; other exception types reach the caller.
        /// </summary>
        private bool IsConfigurationValid(string pathToXmlNode)
        {
            bool result = true;

            try
            {
                _xmlDocument.SelectSingleNode(pathToXmlNode);
            }
            catch (XmlDocumentException)
            {
                result = false;
            }

            return result;
        }
       
        private List<FilterXmlData> ReadPaymentFilterXmlData(IXmlDocument xmlDocument)
        {
            List<FilterXmlData> xmlFilterValues = new List<FilterXmlData>();

            try
            {
                IXmlNodeList nodes = xmlDocument.SelectNodes("/Configuration/ProductFilters/BuiltInFilter");
                foreach (IXmlNodeElement node in nodes)
                {
                    // A per-node try skips a node whose attribute read throws, and the remaining
                    // nodes are still read.
                    try
                    {
                        string filterValue = node.GetAtributeStringValue("Value");
                        // Null, empty and whitespace-only values are dropped.
                        if (!string.IsNullOrWhiteSpace(filterValue))
                        {
                            xmlFilterValues.Add(new FilterXmlData(filterValue));
                        }
                    }
                    catch (Exception ex)
                    {
                        ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
            }

            return xmlFilterValues;
        }
    }
}
