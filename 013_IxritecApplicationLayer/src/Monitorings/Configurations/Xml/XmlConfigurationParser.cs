/*
 * Reads monitoring settings (product filters, list item layout, built-in flags and sortings) from
 * a configuration XML document. It falls back to a default document section by section. For each
 * section, IsConfigurationValid probes the main document by path, and if that lookup throws
 * XmlDocumentException the default document supplies the section, so a user file may override
 * flags while the defaults supply sorting. Failures while reading are logged and the entries
 * gathered so far are returned. The list item reader is the exception: it replaces its result with
 * the built-in default configuration.
 */
using Ixritec.ApplicationLayer.Monitorings.Configurations.ProductListItem;
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.ApplicationLayer.Core.Configurations;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Xml;
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.Xml
{
    internal class XmlConfigurationParser
    {
        /// <summary>
        /// Consulted only for sections that the main document lacks.
        /// </summary>
        private readonly IXmlDocument _defaultXmlDocument;
        private readonly IXmlDocument _xmlDocument;

        internal XmlConfigurationParser(IXmlDocument xmlDocument, IXmlDocument defaultXmlDocument)
        {
            _defaultXmlDocument = defaultXmlDocument;
            _xmlDocument = xmlDocument;
        }

        /// <summary>
        /// The choice is made for the whole document. The BuiltInFilter nodes are then selected by
        /// absolute path from the chosen one.
        /// </summary>
        public List<FilterXmlData> GetProductFiltersValues()
        {
            var xmlDocument = _defaultXmlDocument;

            if (this.IsConfigurationValid(XmlConfigurationPaths.ProductFiltersPath))
            {
                xmlDocument = _xmlDocument;
            }

            return ReadMonitoringProductFilterXmlData(xmlDocument);
        }

        /// <summary>
        /// Starts from an empty configuration and sets only the entries present, so an absent Flags
        /// or Image element leaves that property at its initial value.
        /// </summary>
        public MonitoringProductListItemConfiguration GetProductListItemsConfiguration()
        {
            var configuration = new MonitoringProductListItemConfiguration();

            try
            {
                var builtInFlagsXmlDataNodes = this.GetNodeListFromValidConfiguration(XmlConfigurationPaths.ProductListItemPath);

                foreach (IXmlNodeElement node in builtInFlagsXmlDataNodes)
                {
                    // Child elements are matched by node Id, and names not handled in this switch
                    // are skipped silently.
                    switch (node.Id)
                    {
                        case XmlConfigurationPaths.Flags:
                            configuration.Flags = true;
                            break;
                        case XmlConfigurationPaths.Image:
                            configuration.Image = true;
                            break;
                        case XmlConfigurationPaths.Title:
                            var titleValue = node.GetAtributeStringValue("Value");
                            // Enum.Parse is case-sensitive here. A Value of "ProductName" parses,
                            // but "productname" or an unknown field throws and sends the whole
                            // method to the default configuration.
                            configuration.Title = (MonitoringProductListItemFields)Enum.Parse(typeof(MonitoringProductListItemFields), titleValue);
                            break;
                        case XmlConfigurationPaths.Subtitle:
                            var subTitleValue = node.GetAtributeStringValue("Value");
                            configuration.Subtitle = (MonitoringProductListItemFields)Enum.Parse(typeof(MonitoringProductListItemFields), subTitleValue);
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a section missing from both documents, discards the
                // partial settings and returns the defaults from CreateDefault.
                var logger = ApplicationSessionContext.Instance.Logger;
                logger.LogWarningAsync(ex.ToString());
                configuration = MonitoringProductListItemConfiguration.CreateDefault();
            }

            return configuration;
        }

        /// <summary>
        /// Each BuiltInFlag child becomes a ProductFlagsXmlData built from its Value and Color
        /// attributes and marked as built-in. Other children are ignored.
        /// </summary>
        public List<ProductFlagsXmlData> GetProductFlags()
        {
            List<ProductFlagsXmlData> itemFlagsXmlData = new List<ProductFlagsXmlData>();
            try
            {
                var builtInFlagsXmlDataNodes = this.GetNodeListFromValidConfiguration(XmlConfigurationPaths.ProductFlagsPath);

                foreach (IXmlNodeElement node in builtInFlagsXmlDataNodes)
                {
                    // The per-node try means a bad flag entry is logged and skipped while the rest
                    // still load.
                    try
                    {
                        if (node.Id.Equals(XmlConfigurationPaths.BuiltInFlag))
                        {
                            itemFlagsXmlData.Add(new ProductFlagsXmlData(node.GetAtributeStringValue("Value"), node.GetAtributeStringValue("Color"), true));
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
                // Reached when, for example, the default lookup also throws. The result is then an
                // empty list rather than an error.
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
            }
            return itemFlagsXmlData;
        }

        public List<SortingXmlData> GetProductSortingValues()
        {
            return ReadMonitoringProductSortingXmlData();
        }

        /// <summary>
        /// Only an XmlDocumentException from SelectSingleNode counts as absence. The node found
        /// here is discarded, and GetNodeListFromValidConfiguration selects it again.
        /// </summary>
        private bool IsConfigurationValid(string pathToXmlNode)
        {
            bool isValid = true;

            try
            {
                this._xmlDocument.SelectSingleNode(pathToXmlNode);
            }
            catch (XmlDocumentException)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Nodes are read from the document the caller chose. Entries with a blank Value are
        /// dropped, and Parameter is optional and becomes null when absent.
        /// </summary>
        private List<FilterXmlData> ReadMonitoringProductFilterXmlData(IXmlDocument xmlDocument)
        {
            List<FilterXmlData> itemFlagsXmlData = new List<FilterXmlData>();
            try
            {
                var builtInFiltersXmlDataNodes =
                    xmlDocument.SelectNodes(XmlConfigurationPaths.BuiltInFilter);

                foreach (IXmlNodeElement node in builtInFiltersXmlDataNodes)
                {

                    try
                    {
                        var filterValue = node.GetAtributeStringValue("Value");
                        var filterParameter = this.TryGetAtributeStringValue(node, "Parameter");

                        if (!string.IsNullOrWhiteSpace(filterValue))
                        {
                            itemFlagsXmlData.Add(new FilterXmlData(filterValue, filterParameter));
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

            return itemFlagsXmlData;
        }

        private List<SortingXmlData> ReadMonitoringProductSortingXmlData()
        {
            List<SortingXmlData> productSortings = new List<SortingXmlData>();

            try
            {
                var productSortingDataNodes = GetNodeListFromValidConfiguration(XmlConfigurationPaths.ProductSortingPath);

                foreach (IXmlNodeElement sortingNode in productSortingDataNodes)
                {
                    try
                    {
                        // BuiltInSorting entries are keyed by their Value attribute and marked
                        // built-in, while CustomSorting entries are keyed by Id and marked custom.
                        // Either kind is skipped when its key is null or empty.
                        if (sortingNode.Id.Equals(XmlConfigurationPaths.BuiltInSorting) && !string.IsNullOrEmpty(sortingNode.GetAtributeStringValue("Value")))
                        {
                            productSortings.Add(new SortingXmlData(sortingNode.GetAtributeStringValue("Value"), true));
                        }
                        else if (sortingNode.Id.Equals(XmlConfigurationPaths.CustomSorting) && !string.IsNullOrEmpty(sortingNode.GetAtributeStringValue("Id")))
                        {
                            productSortings.Add(new SortingXmlData(sortingNode.GetAtributeStringValue("Id"), false));
                        }
                    }
                    catch (Exception exSort)
                    {
                        ApplicationSessionContext.Instance.Logger.LogWarningAsync(exSort.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
            }

            return productSortings;
        }

        /// <summary>
        /// Returns null both when the attribute is missing and when reading it throws
        /// XmlDocumentException, so callers cannot tell the two cases apart.
        /// </summary>
        private string TryGetAtributeStringValue(IXmlNodeElement node, string atributeName)
        {
            string atributeValue = null;

            try
            {
                if (node.TryGetAttributeByName(atributeName, out _))
                {
                    atributeValue = node.GetAtributeStringValue(atributeName);
                }
            }
            catch (XmlDocumentException)
            {
            }
            return atributeValue;
        }

        /// <summary>
        /// Returns the section's child nodes from the main document when the probe succeeds,
        /// otherwise from the default document. Any exception from the default lookup passes to the
        /// caller's handler.
        /// </summary>
        private IEnumerable<IXmlNodeElement> GetNodeListFromValidConfiguration(string pathToXmlNode)
        {
            IEnumerable<IXmlNodeElement> xmlNodeElements;

            if (this.IsConfigurationValid(pathToXmlNode))
            {
                xmlNodeElements = this._xmlDocument.SelectSingleNode(pathToXmlNode).ChildNodes;
            }
            else
            {
                xmlNodeElements = this._defaultXmlDocument.SelectSingleNode(pathToXmlNode).ChildNodes;
            }

            return xmlNodeElements;
        }
    }

    /// <summary>
    /// Section paths are absolute and are passed to SelectSingleNode or SelectNodes, while the
    /// short names are compared with child node Ids. The Subtitle constant holds "SubTitle", and
    /// since a string switch is case-sensitive, the XML element must use that exact casing.
    /// </summary>
    internal class XmlConfigurationPaths
    {
        internal const string ProductFlagsPath = "/Configuration/ProductFlags";
        internal const string BuiltInFlag = "BuiltInFlag";
        internal const string BuiltInFilter = "/Configuration/ProductFilters/BuiltInFilter";
        internal const string ProductFiltersPath = "/Configuration/ProductFilters";
        internal const string BuiltInSorting = "BuiltInSorting"; 
        internal const string CustomSorting = "CustomSorting";
        internal const string ProductSortingPath = "/Configuration/ProductSorting";  
        internal const string ProductListItemPath = "/Configuration/ProductListItem";
        internal const string Flags = "Flags";
        internal const string Image = "Image";
        internal const string Title = "Title";
        internal const string Subtitle = "SubTitle";
    }
}
