/*
 * Reads compensation configuration values from a primary XML document and falls back to a default
 * XML document for single settings. Each getter first probes the primary document with
 * IsConfigurationValid, which treats an XmlDocumentException from node selection as absence. It
 * then reads from whichever document passed. Built-in product filters are read only from the
 * primary document, node by node, and any failure is logged as a warning and skipped. The node
 * paths are the constants in XmlConfigurationPaths.
 */
using System;
using System.Collections.Generic;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations.Xml
{
    internal class XmlConfigurationParser
    {
        /// <summary>
        /// Fallback document for settings the primary one lacks. Selections made on it are not
        /// wrapped in a catch, so a node missing here too surfaces as the exception from
        /// SelectSingleNode.
        /// </summary>
        private readonly IXmlDocument _defaultXmlDocument;

        private readonly IXmlDocument _xmlDocument;

        internal XmlConfigurationParser(IXmlDocument xmlDocument, IXmlDocument defaultXmlDocument)
        {
            _defaultXmlDocument = defaultXmlDocument;
            _xmlDocument = xmlDocument;
        }

        /// <summary>
        /// Reads the Value attribute of DefaultProductSelection. It uses the primary document when
        /// the node can be selected there and the default document otherwise.
        /// </summary>
        public string GetDefaultProductSelectionAttributeValue()
        {
            return IsConfigurationValid(XmlConfigurationPaths.DefaultProductSelectionPath) ? _xmlDocument.SelectSingleNode(XmlConfigurationPaths.DefaultProductSelectionPath).GetAtributeStringValue("Value") : _defaultXmlDocument.SelectSingleNode(XmlConfigurationPaths.DefaultProductSelectionPath).GetAtributeStringValue("Value");
        }

        /// <summary>
        /// Unlike the single settings, this has no default-document fallback: if the ProductFilters
        /// node cannot be selected, the result is an empty list.
        /// </summary>
        public List<FilterXmlData> GetProductFiltersValues()
        {
            List<FilterXmlData> builtInFilterValues = new List<FilterXmlData>();
            if (IsConfigurationValid(XmlConfigurationPaths.ProductFiltersPath))
            {
                builtInFilterValues = ReadFilterXmlData(_xmlDocument);
            }
            return builtInFilterValues;
        }

        /// <summary>
        /// Uses the same primary-or-default choice as above, but a missing Value attribute gives
        /// null instead of an exception.
        /// </summary>
        public string GetProductPackagingUnitAttributeValue()
        {
            string value = null;
            if ((IsConfigurationValid(XmlConfigurationPaths.ProductDefaultPackagingUnit) ? _xmlDocument.SelectSingleNode(XmlConfigurationPaths.ProductDefaultPackagingUnit) : _defaultXmlDocument.SelectSingleNode(XmlConfigurationPaths.ProductDefaultPackagingUnit)).TryGetAttributeByName("Value", out var attribute))
            {
                value = attribute.Value;
            }
            return value;
        }

        /// <summary>
        /// Reads the default document only, whatever the primary one holds; returns null when the
        /// attribute is absent.
        /// </summary>
        public string GetProductPackagingUnitAttributeValueFromDefaultConfiguration()
        {
            string value = null;
            if (_defaultXmlDocument.SelectSingleNode(XmlConfigurationPaths.ProductDefaultPackagingUnit).TryGetAttributeByName("Value", out var attribute))
            {
                value = attribute.Value;
            }
            return value;
        }

        /// <summary>
        /// A node counts as valid when selecting it did not throw XmlDocumentException. Other
        /// exceptions propagate, and the node's contents are not checked.
        /// </summary>
        private bool IsConfigurationValid(string pathToXmlNode)
        {
            bool isValid = true;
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

        /// <summary>
        /// Collects one FilterXmlData per BuiltInFilter node that has a non-empty Value. Parameter
        /// is optional and becomes null when absent. For example, Value="Campaign" with
        /// Parameter="Planning" yields that pair, while a node with an empty Value is skipped.
        /// </summary>
        private List<FilterXmlData> ReadFilterXmlData(IXmlDocument xmlDocument)
        {
            List<FilterXmlData> filtersData = new List<FilterXmlData>();
            try
            {
                foreach (IXmlNodeElement builtInXmlNode in xmlDocument.SelectNodes(XmlConfigurationPaths.BuilInFilter))
                {
                    try
                    {
                        string builtInFilterName = builtInXmlNode.GetAtributeStringValue("Value");
                        string paramterValue = TryGetAttributeStringValue(builtInXmlNode, "Parameter");
                        if (!string.IsNullOrEmpty(builtInFilterName))
                        {
                            filtersData.Add(new FilterXmlData(builtInFilterName, paramterValue));
                            continue;
                        }
                        continue;
                    }
                    catch (Exception exception)
                    {
                        // A failure on one node is logged as a warning, and reading continues with
                        // the next node.
                        ApplicationSessionContext.Instance.Logger.LogWarningAsync(exception.ToString(), Array.Empty<object>());
                        continue;
                    }
                }
            }
            catch (Exception exception2)
            {
                // A failure while selecting or iterating the nodes is logged, and the filters read
                // so far are returned.
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(exception2.ToString(), Array.Empty<object>());
            }
            return filtersData;
        }

        /// <summary>
        /// Returns null instead of throwing when reading the attribute raises XmlDocumentException.
        /// </summary>
        private string TryGetAttributeStringValue(IXmlNodeElement node, string attributeName)
        {
            string result = null;
            try
            {
                result = node.GetAtributeStringValue(attributeName);
            }
            catch (XmlDocumentException)
            {
            }
            return result;
        }
    }
    /// <summary>
    /// Absolute node paths into the configuration XML; BuilInFilter addresses the individual
    /// entries beneath ProductFiltersPath.
    /// </summary>
    internal class XmlConfigurationPaths
    {
        internal const string DefaultProductSelectionPath = "/Configuration/GeneralSettings/DefaultProductSelection";

        internal const string ProductDefaultPackagingUnit = "/Configuration/ProductList/DefaultPackagingUnit";

        internal const string BuilInFilter = "/Configuration/ProductFilters/BuiltInFilter";

        internal const string ProductFiltersPath = "/Configuration/ProductFilters";
    }
}
