/*
 * Reads built-in filter entries from a product-list configuration, choosing between an actual and
 * a default XML document. GetProductFiltersValues uses the actual document when its ProductFilters
 * node can be selected without an XmlDocumentException, and the default document otherwise. It
 * then turns each BuiltInFilter element into a FilterXmlData. Read failures are logged as
 * warnings, so callers get an empty or partial list instead of an exception.
 */
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Logging;
using System;
using DalleZo.Core.Implementations.Xml;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Products.Configurations.Xml
{
    internal class XmlConfigurationParser
    {
        private readonly IXmlDocument _defaultXmlDocument;
        private readonly IXmlDocument _xmlDocument;

        private Logger Logger => ApplicationSessionContext.Instance.Logger;

        internal XmlConfigurationParser(IXmlDocument xmlDocument, IXmlDocument defaultXmlDocument)
        {
            _defaultXmlDocument = defaultXmlDocument;
            _xmlDocument = xmlDocument;
        }

        public List<FilterXmlData> GetProductFiltersValues()
        {
            IXmlDocument document = _defaultXmlDocument;
            if (IsConfigurationValid(XmlConfigurationPaths.ProductFiltersPath))
            {
                document = _xmlDocument;
            }

            return ReadOrderFilterXmlData(document);
        }

        /// <summary>
        /// Treats a path as valid when selecting it does not throw XmlDocumentException, and
        /// discards the selected node. It only ever checks the actual document, never the default.
        /// </summary>
        private bool IsConfigurationValid(string pathToXmlNode)
        {
            var nodeExistes = true;
            try
            {
                _xmlDocument.SelectSingleNode(pathToXmlNode);
            }
            catch (XmlDocumentException)
            {
                nodeExistes = false;
            }
            return nodeExistes;
        }

        /// <summary>
        /// Uses two try levels. The inner one skips a single failing element, and the outer one
        /// covers failure of the node selection itself, returning whatever was collected up to
        /// then.
        /// </summary>
        private List<FilterXmlData> ReadOrderFilterXmlData(IXmlDocument xmlDocument)
        {
            var resource = new List<FilterXmlData>();
            try
            {
                foreach (IXmlNodeElement node in xmlDocument.SelectNodes(XmlConfigurationPaths.BuilInFilter))
                {
                    try
                    {
                        var value = node.GetAtributeStringValue(XmlConfigurationAtributes.ValueString);
                        var parameter = TryGetAtributeStringValue(node, XmlConfigurationAtributes.ParameterString);
                        // Elements whose Value is missing or empty are dropped silently. An
                        // exception while reading Value falls to the inner catch instead.
                        if (!string.IsNullOrEmpty(value))
                        {
                            resource.Add(new FilterXmlData(value, parameter));
                        }
                    }
                    catch (Exception ex)
                    {
                        _ = Logger.LogWarningAsync(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _ = Logger.LogWarningAsync(ex.ToString());
            }

            return resource;
        }

        /// <summary>
        /// Returns null when reading the attribute throws XmlDocumentException, which makes
        /// Parameter optional. Other exceptions still reach the caller's catch.
        /// </summary>
        private string TryGetAtributeStringValue(IXmlNodeElement node, string atributeName)
        {
            string resource = null;
            try
            {
                resource = node.GetAtributeStringValue(atributeName);
            }
            catch (XmlDocumentException)
            { }

            return resource;
        }
    }
}
