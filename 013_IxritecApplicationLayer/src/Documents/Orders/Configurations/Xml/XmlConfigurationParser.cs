/*
 * Reads order-screen settings from a customer XML configuration, falling back section by section
 * to a default XML document. Each public getter first asks IsConfigurationValid whether the
 * customer document's lookup succeeds for its path, then reads either that document or the default
 * one. Single-setting getters return one attribute string or null. List getters walk child nodes
 * and turn each recognised node into a data object, catching and logging per node, so one bad
 * entry is skipped without failing the list. The product list item getter instead checks a whole
 * subtree and, on any exception, returns the default item configuration; both documents are
 * supplied at construction and are only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderListItem;
using Ixritec.BusinessLayer.Infrastructure;
using DalleZo.Core.Implementations;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml
{
    internal class XmlConfigurationParser
    {
        /// <summary>
        /// Fallback document, read when the customer document fails the IsConfigurationValid check
        /// for a path; it is the only source for the ...FromDefaultConfiguration getters.
        /// </summary>
        private readonly IXmlDocument _defaultXmlDocument;
        /// <summary>
        /// Customer document, consulted first; its SelectSingleNode throwing XmlDocumentException
        /// is what marks a path as invalid.
        /// </summary>
        private readonly IXmlDocument _xmlDocument;

        /// <summary>
        /// Neither argument is checked for null; the parser never reassigns these fields and only
        /// reads from the documents.
        /// </summary>
        internal XmlConfigurationParser(IXmlDocument xmlDocument, IXmlDocument defaultXmlDocument)
        {
            _defaultXmlDocument = defaultXmlDocument;
            _xmlDocument = xmlDocument;
        }

        /// <summary>
        /// Resolved from the session context on every access rather than stored, so each warning
        /// goes to whatever logger the session holds at that moment.
        /// </summary>
        private Logger Logger => ApplicationSessionContext.Instance.Logger;

        /// <summary>
        /// Builds the flag list from the children of /Configuration/ProductFlags, taken from the
        /// customer file when the check passes and otherwise from the default. Children whose Id is
        /// neither BuiltInFlag nor CustomFlag are ignored.
        /// </summary>
        public List<ProductFlagsXmlData> GetProductFlags()
        {
            var productFlags = new List<ProductFlagsXmlData>();
            try
            {
                var productFlagsXmlNodeElements = GetNodeListFromValidConfiguration("/Configuration/ProductFlags");

                foreach (IXmlNodeElement productFlagXmlNode in
                    productFlagsXmlNodeElements)
                {
                    try
                    {
                        // Built-in flags are keyed by their Value attribute and custom flags by
                        // their Id attribute; the last constructor argument records which kind it
                        // is.
                        if (productFlagXmlNode.Id.Equals("BuiltInFlag"))
                        {
                            // A built-in flag whose Value is exactly HighlightedDiscount is left
                            // out; string inequality is ordinal and case-sensitive, so a
                            // differently cased spelling is kept.
                            if (productFlagXmlNode.GetAtributeStringValue("Value") != "HighlightedDiscount")
                            {
                                productFlags.Add(new ProductFlagsXmlData(productFlagXmlNode.GetAtributeStringValue("Value"), productFlagXmlNode.GetAtributeStringValue("Color"), true));
                            }
                        }
                        else if (productFlagXmlNode.Id.Equals("CustomFlag"))
                        {
                            // Unlike the statistic and sorting readers, an empty Id is not
                            // filtered out here.
                            productFlags.Add(new ProductFlagsXmlData(productFlagXmlNode.GetAtributeStringValue("Id"), productFlagXmlNode.GetAtributeStringValue("Color"), false));
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one node is logged and the loop moves on, so flags read
                        // before and after it are still returned.
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the node list itself cannot be obtained or enumerated; whatever was
                // collected so far, possibly nothing, is returned.
                Logger.LogWarningAsync(e.ToString());
            }

            return productFlags;
        }

        /// <summary>
        /// Returns the Value attribute of DefaultProductSelection from the customer file when its
        /// lookup passes the check, else from the default file, and null when the chosen node has
        /// no Value attribute. No try block guards the default lookup, so an exception there
        /// reaches the caller; the other single-setting getters follow the same pattern.
        /// </summary>
        public string GetDefaultProductSelectionAtributeValue()
        {
            string defaultProductSelection = null;

            var defaultProductSelectionNode = IsConfigurationValid("/Configuration/GeneralSettings/DefaultProductSelection")
                ? _xmlDocument.SelectSingleNode("/Configuration/GeneralSettings/DefaultProductSelection")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/GeneralSettings/DefaultProductSelection");

            if (defaultProductSelectionNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultProductSelection = valueAttr.Value;
            }

            return defaultProductSelection;
        }

        /// <summary>
        /// Same customer-then-default choice for ProductList/DefaultPackagingUnit; the raw
        /// attribute string is returned for the caller to interpret.
        /// </summary>
        public string GetProductPackagingUnitAtributeValue()
        {
            string defaultProductPackagingUnitSelection = null;

            var defaultProductPackagingUnitNode = IsConfigurationValid("/Configuration/ProductList/DefaultPackagingUnit")
                ? _xmlDocument.SelectSingleNode("/Configuration/ProductList/DefaultPackagingUnit")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/ProductList/DefaultPackagingUnit");

            if (defaultProductPackagingUnitNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultProductPackagingUnitSelection = valueAttr.Value;
            }

            return defaultProductPackagingUnitSelection;
        }

        /// <summary>
        /// Reads the same setting from the default document only, ignoring the customer file, so a
        /// caller can get the default value even when the customer file sets its own.
        /// </summary>
        public string GetProductPackagingUnitAtributeValueFromDefaultConfiguration()
        {
            string defaultProductPackagingUnitSelection = null;

            var defaultProductPackagingUnitNode = _defaultXmlDocument.SelectSingleNode("/Configuration/ProductList/DefaultPackagingUnit");

            if (defaultProductPackagingUnitNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultProductPackagingUnitSelection = valueAttr.Value;
            }

            return defaultProductPackagingUnitSelection;
        }

        /// <summary>
        /// Customer-then-default read of ProductList/PreviousOrderedQuantities, returning its Value
        /// attribute or null.
        /// </summary>
        public string GetPreviousOrderedQuantitiesAtributeValue()
        {
            string defaultPreviousOrdersSelection = null;

            var defaultPreviousOrdersNode = IsConfigurationValid("/Configuration/ProductList/PreviousOrderedQuantities")
                ? _xmlDocument.SelectSingleNode("/Configuration/ProductList/PreviousOrderedQuantities")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/ProductList/PreviousOrderedQuantities");

            if (defaultPreviousOrdersNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultPreviousOrdersSelection = valueAttr.Value;
            }

            return defaultPreviousOrdersSelection;
        }

        /// <summary>
        /// Default-document-only counterpart of the previous getter.
        /// </summary>
        public string GetPreviousOrderedQuantitiesAtributeValueFromDefaultConfiguration()
        {
            string defaultPreviousOrdersSelection = null;

            var defaultPreviousOrdersNode = _defaultXmlDocument.SelectSingleNode("/Configuration/ProductList/PreviousOrderedQuantities");

            if (defaultPreviousOrdersNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultPreviousOrdersSelection = valueAttr.Value;
            }

            return defaultPreviousOrdersSelection;
        }

        /// <summary>
        /// The attribute sits on the ProductFilters node itself, the same node whose children
        /// ReadOrderFilterXmlData turns into filters; both run the same check on the same path, so
        /// for given documents they read from the same file.
        /// </summary>
        public string GetAllowFilteringOnlyInAllProducts()
        {
            var defaultProductFilterNode = IsConfigurationValid("/Configuration/ProductFilters")
                ? _xmlDocument.SelectSingleNode("/Configuration/ProductFilters")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/ProductFilters");

            string allowFilteringOnlyInAllProductsAtrributeValue = null;

            if (defaultProductFilterNode.TryGetAttributeByName("AllowFilteringOnlyInAllProducts", out XAttribute valueAttr))
            {
                allowFilteringOnlyInAllProductsAtrributeValue = valueAttr.Value;
            }

            return allowFilteringOnlyInAllProductsAtrributeValue;
        }

        /// <summary>
        /// Default-document-only counterpart; the customer file is not consulted.
        /// </summary>
        public string GetAllowFilteringOnlyInAllProductsFromDefaultConfiguration()
        {
            string allowFilteringOnlyInAllProductsAtrributeValue = null;

            var defaultProductFilterNode = _defaultXmlDocument.SelectSingleNode("/Configuration/ProductFilters");

            if (defaultProductFilterNode.TryGetAttributeByName("AllowFilteringOnlyInAllProducts", out XAttribute valueAttr))
            {
                allowFilteringOnlyInAllProductsAtrributeValue = valueAttr.Value;
            }

            return allowFilteringOnlyInAllProductsAtrributeValue;
        }

        /// <summary>
        /// Customer-then-default read of GeneralSettings/OrderTakingWorkflow, returning its Value
        /// attribute or null.
        /// </summary>
        public string GetOrderTakingWorkflowAttributeValue()
        {
            string defaultOrderTakingWorkflow = null;

            var defaultOrderTakingWorkflowNode = IsConfigurationValid("/Configuration/GeneralSettings/OrderTakingWorkflow")
                ? _xmlDocument.SelectSingleNode("/Configuration/GeneralSettings/OrderTakingWorkflow")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/GeneralSettings/OrderTakingWorkflow");

            if (defaultOrderTakingWorkflowNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultOrderTakingWorkflow = valueAttr.Value;
            }

            return defaultOrderTakingWorkflow;
        }

        /// <summary>
        /// Same pattern for GeneralSettings/OrderFinalizationWorkflow.
        /// </summary>
        public string GetOrderFinalizationWorkflowAttributeValue()
        {
            string defaultOrderFinalizationWorkflow = null;

            var defaultOrderTakingWorkflowNode = IsConfigurationValid("/Configuration/GeneralSettings/OrderFinalizationWorkflow")
                ? _xmlDocument.SelectSingleNode("/Configuration/GeneralSettings/OrderFinalizationWorkflow")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/GeneralSettings/OrderFinalizationWorkflow");

            if (defaultOrderTakingWorkflowNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultOrderFinalizationWorkflow = valueAttr.Value;
            }

            return defaultOrderFinalizationWorkflow;
        }

        /// <summary>
        /// Returns the Value attribute of PaymentTermModification, not element text, and null when
        /// the attribute is absent.
        /// </summary>
        public string GetPaymentTermModificationElementValue()
        {
            string defaultPaymentTermModificationAllowed = null;

            var defaultPaymentTermModificationNode = IsConfigurationValid("/Configuration/GeneralSettings/PaymentTermModification") ? _xmlDocument.SelectSingleNode("/Configuration/GeneralSettings/PaymentTermModification") : _defaultXmlDocument.SelectSingleNode("/Configuration/GeneralSettings/PaymentTermModification");

            if (defaultPaymentTermModificationNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                defaultPaymentTermModificationAllowed = valueAttr.Value;
            }

            return defaultPaymentTermModificationAllowed;
        }

        /// <summary>
        /// Thin wrappers over the private readers, which do their own customer-or-default choice.
        /// </summary>
        public List<OrderFilterXmlData> GetProductFiltersValues()
        {
            return ReadOrderFilterXmlData();
        }

        public List<OrderSortingXmlData> GetProductSortingValues()
        {
            return ReadOrderSortingXmlData();
        }

        /// <summary>
        /// The document is chosen for the whole OrderFields section. Once the customer's
        /// OrderFields passes the check, none of the default's sections are merged in.
        /// </summary>
        public List<OrderGroupFieldXmlData> GetHeaderGroupFieldValues()
        {
            var readConfig = _defaultXmlDocument;
            if (IsConfigurationValid("/Configuration/OrderFields"))
            {
                readConfig = _xmlDocument;
            }

            // Section titles are localised for the culture current at the moment of this call.
            return ReadOrderGroupFieldXmlData(readConfig, CurrentCulture.Instance.Get());
        }

        /// <summary>
        /// Same whole-section choice for OrderItemFields, read with the current culture.
        /// </summary>
        public List<OrderGroupFieldXmlData> GetHeaderItemGroupFieldValues()
        {
            var readConfig = _defaultXmlDocument;
            if (IsConfigurationValid("/Configuration/OrderItemFields"))
            {
                readConfig = _xmlDocument;
            }

            return ReadOrderItemGroupFieldXmlData(readConfig, CurrentCulture.Instance.Get());
        }

        /// <summary>
        /// Built-in statistics are keyed by Value and custom ones by Id. Nodes with any other Id,
        /// or with that key attribute empty, are skipped.
        /// </summary>
        public List<OrderStatisticXmlData> GetOrderStatisticsValues()
        {
            var orderStatistics = new List<OrderStatisticXmlData>();
            try
            {
                var orderStatisticsXmlNodeElements = GetNodeListFromValidConfiguration("/Configuration/OrderStatistics");
                foreach (var orderStatisticXmlNode in orderStatisticsXmlNodeElements)
                {
                    try
                    {
                        if (orderStatisticXmlNode.Id.Equals("BuiltInStatistic") && !string.IsNullOrEmpty(orderStatisticXmlNode.GetAtributeStringValue("Value")))
                        {
                            orderStatistics.Add(new OrderStatisticXmlData(orderStatisticXmlNode.GetAtributeStringValue("Value"), true));
                        }
                        else if (orderStatisticXmlNode.Id.Equals("CustomStatistic") && !string.IsNullOrEmpty(orderStatisticXmlNode.GetAtributeStringValue("Id")))
                        {
                            orderStatistics.Add(new OrderStatisticXmlData(orderStatisticXmlNode.GetAtributeStringValue("Id"), false));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return orderStatistics;
        }

        /// <summary>
        /// Every item, whatever its kind, carries display properties read from optional attributes.
        /// </summary>
        public List<ProductAdditionalInfoXmlData> GetProductAdditionalInfoValues()
        {
            var productAdditionalInfo = new List<ProductAdditionalInfoXmlData>();
            try
            {
                var productAdditionalInfoXmlNodeElements = GetNodeListFromValidConfiguration("/Configuration/ProductAdditionalInfo");
                foreach (var productAdditionalInfoXmlNode in productAdditionalInfoXmlNodeElements)
                {
                    try
                    {
                        // TryGetAttributeValue gives null for a missing attribute. The next line
                        // treats null as false for the two boolean options and passes the colours
                        // through unchanged, null included.
                        string showInListString = TryGetAttributeValue(productAdditionalInfoXmlNode, "ShowInList");
                        string color = TryGetAttributeValue(productAdditionalInfoXmlNode, "Color");
                        string textColor = TryGetAttributeValue(productAdditionalInfoXmlNode, "TextColor");
                        string outlinedString = TryGetAttributeValue(productAdditionalInfoXmlNode, "Outlined");

                        // bool.Parse accepts only True or False in any casing, ignoring
                        // surrounding whitespace; a value such as yes or 1 throws FormatException.
                        // Because this runs before the kind check, the catch then skips even an
                        // otherwise valid node. The constructor takes ShowInList, Outlined, Color,
                        // TextColor in that order.
                        var productAdditionalInfoProperties = new ProductAdditionalInfoProperties(!string.IsNullOrWhiteSpace(showInListString) && bool.Parse(showInListString), !string.IsNullOrWhiteSpace(outlinedString) && bool.Parse(outlinedString), color, textColor);

                        // Same key rule as the statistics: Value for BuiltInItem, Id for
                        // CustomItem, empty keys skipped.
                        if (productAdditionalInfoXmlNode.Id.Equals("BuiltInItem") && !string.IsNullOrEmpty(productAdditionalInfoXmlNode.GetAtributeStringValue("Value")))
                        {
                            productAdditionalInfo.Add(new ProductAdditionalInfoXmlData(productAdditionalInfoXmlNode.GetAtributeStringValue("Value"), true, productAdditionalInfoProperties));
                        }
                        else if (productAdditionalInfoXmlNode.Id.Equals("CustomItem") && !string.IsNullOrEmpty(productAdditionalInfoXmlNode.GetAtributeStringValue("Id")))
                        {
                            productAdditionalInfo.Add(new ProductAdditionalInfoXmlData(productAdditionalInfoXmlNode.GetAtributeStringValue("Id"), false, productAdditionalInfoProperties));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return productAdditionalInfo;
        }

        /// <summary>
        /// Only BuiltInItem nodes with a non-empty Value are kept; every other Id is ignored here.
        /// </summary>
        public List<ProductInformationXmlData> GetProductInformationValues()
        {
            var productInformation = new List<ProductInformationXmlData>();
            try
            {
                var productInformationXmlNodeElements = GetNodeListFromValidConfiguration("/Configuration/ProductList/ProductInformation");
                foreach (var productInformationXmlNode in productInformationXmlNodeElements)
                {
                    try
                    {
                        if (productInformationXmlNode.Id.Equals("BuiltInItem") && !string.IsNullOrEmpty(productInformationXmlNode.GetAtributeStringValue("Value")))
                        {
                            productInformation.Add(new ProductInformationXmlData(productInformationXmlNode.GetAtributeStringValue("Value"), true));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return productInformation;
        }

        /// <summary>
        /// Same whole-section document choice as the group fields, over
        /// /Configuration/OrderListFields; rows are read without any culture.
        /// </summary>
        public List<OrderTileRowXmlData> GetOrderTileRowsValues()
        {
            var readConfig = _defaultXmlDocument;
            if (IsConfigurationValid("/Configuration/OrderListFields"))
            {
                readConfig = _xmlDocument;
            }

            return ReadOrderTileRowsXmlData(readConfig);
        }

        /// <summary>
        /// Customer-then-default read of GeneralSettings/DisplayOrderTotalValue, returning its
        /// Value attribute or null.
        /// </summary>
        public string GetDisplayOrderTotalValueAttributeValue()
        {
            string displayOrderTotalValueAtrributeValue = null;

            var generalSettingsNode = IsConfigurationValid("/Configuration/GeneralSettings/DisplayOrderTotalValue")
                ? _xmlDocument.SelectSingleNode("/Configuration/GeneralSettings/DisplayOrderTotalValue")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/GeneralSettings/DisplayOrderTotalValue");

            if (generalSettingsNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                displayOrderTotalValueAtrributeValue = valueAttr.Value;
            }

            return displayOrderTotalValueAtrributeValue;
        }

        /// <summary>
        /// Same pattern for GeneralSettings/DisplayAppliedDiscountValue.
        /// </summary>
        public string GetDisplayAppliedDiscountValueAttributeValue()
        {
            string displayAppliedDiscountValueAtrributeValue = null;

            var generalSettingsNode = IsConfigurationValid("/Configuration/GeneralSettings/DisplayAppliedDiscountValue")
                ? _xmlDocument.SelectSingleNode("/Configuration/GeneralSettings/DisplayAppliedDiscountValue")
                : _defaultXmlDocument.SelectSingleNode("/Configuration/GeneralSettings/DisplayAppliedDiscountValue");

            if (generalSettingsNode.TryGetAttributeByName("Value", out XAttribute valueAttr))
            {
                displayAppliedDiscountValueAtrributeValue = valueAttr.Value;
            }

            return displayAppliedDiscountValueAtrributeValue;
        }

        /// <summary>
        /// Builds the product tile layout from /Configuration/ProductList/ProductListItem. It needs
        /// a Width attribute naming an OrderProductListItemWidth member and a PrimaryInformation
        /// child holding a Title. Any exception while reading, from a missing element to a
        /// non-numeric MaxLines, discards the partly filled object and returns
        /// OrderProductListItemConfiguration.CreateDefault().
        /// </summary>
        public OrderProductListItemConfiguration GetOrderListItemConfiguration()
        {
            var productListItemConfiguration = new OrderProductListItemConfiguration();

            try
            {
                // Unlike the list readers, this helper has no fallback. When the customer path
                // fails the check it returns null, and the default document's ProductListItem is
                // not read.
                var productListNode = GetSingleNodeFromValidConfiguration("/Configuration/ProductList/ProductListItem");

                // Enum.Parse here is case-sensitive and throws for a name that is not a member of
                // the enum, which sends control to the catch below.
                productListItemConfiguration.Width = (OrderProductListItemWidth)Enum.Parse(typeof(OrderProductListItemWidth), productListNode.GetAtributeStringValue("Width"));

                var primaryInformation = productListNode.ChildNodes.FirstOrDefault(x => x.Id == "PrimaryInformation");

                // Both presence checks run before the loop, so a tile without a primary title is
                // rejected as a whole rather than built without one.
                if (primaryInformation == null)
                {
                    throw new XmlException("The PrimaryInformation element is missing!");
                }

                if (!primaryInformation.ChildNodes.Any(x => x.Id == "Title"))
                {
                    throw new XmlException("The Title element is missing!");
                }

                // Children are handled in document order. An Id not listed in the switch is
                // ignored, and a repeated section can overwrite values set by an earlier one.
                foreach (var orderProductListItemProperty in productListNode.ChildNodes)
                {
                    switch (orderProductListItemProperty.Id)
                    {
                        case "Image":
                            // Presence alone turns the image on; no attribute is read.
                            productListItemConfiguration.Image = true;
                            break;

                        case "PrimaryInformation":

                            foreach (var primaryInformationItem in orderProductListItemProperty.ChildNodes)
                            {
                                // If several Title children exist, the last one parsed wins.
                                if (primaryInformationItem.Id == "Title")
                                {
                                    var titleValue = primaryInformationItem.GetAtributeStringValue("Value");
                                    productListItemConfiguration.Title = (OrderProductListItemFields)Enum.Parse(typeof(OrderProductListItemFields), titleValue);
                                }
                            }

                            // MaxLines is optional; TryGetAttributeValue gives null when it is
                            // missing.
                            var primaryInformationMaxLinesString =
                                TryGetAttributeValue(orderProductListItemProperty, "MaxLines");
                            var primaryInformationMaxLinesValue = string.IsNullOrWhiteSpace(primaryInformationMaxLinesString) ? (int?)null : Convert.ToInt32(primaryInformationMaxLinesString);
                            // Missing or blank means 2. Larger values are capped at 2, and smaller
                            // ones, including 0 or negatives, pass unchanged: MaxLines 5 gives 2,
                            // 1 gives 1, no attribute gives 2. A non-numeric value makes
                            // Convert.ToInt32 throw, so the whole configuration falls back to the
                            // default.
                            productListItemConfiguration.PrimaryInformationMaxLines = primaryInformationMaxLinesValue.HasValue ? primaryInformationMaxLinesValue.Value > 2 ? 2 : primaryInformationMaxLinesValue.Value : 2;

                            break;

                        case "SecondaryInformation":

                            foreach (var secondaryInformationItem in orderProductListItemProperty.ChildNodes)
                            {
                                switch (secondaryInformationItem.Id)
                                {
                                    case "SubTitle":
                                        var subtitleValue = secondaryInformationItem.GetAtributeStringValue("Value");
                                        // Same Enum.Parse rules as the title: an unknown name
                                        // throws and the default configuration is used.
                                        productListItemConfiguration.Subtitle = (OrderProductListItemFields)Enum.Parse(typeof(OrderProductListItemFields), subtitleValue);
                                        break;

                                    case "ProductBasePrice":
                                        productListItemConfiguration.BasePrice = true;
                                        break;

                                    case "ProductFlags":
                                        productListItemConfiguration.Flags = true;
                                        break;
                                }
                            }

                            // Counts every child, not only the three recognised Ids, so an unknown
                            // child still counts as content for the line rule below.
                            var secondaryInformationAnyChildNodes = orderProductListItemProperty.ChildNodes.Any();
                            var secondaryInformationMaxLinesString = TryGetAttributeValue(orderProductListItemProperty, "MaxLines");
                            var secondaryInformationMaxLinesValue = string.IsNullOrWhiteSpace(secondaryInformationMaxLinesString) ? (int?)null : Convert.ToInt32(secondaryInformationMaxLinesString);
                            // With children, MaxLines is capped at 2 and defaults to 1 when
                            // absent; without children the section gets 0 lines whatever MaxLines
                            // says. Example: children with MaxLines 3 give 2, children without
                            // MaxLines give 1, no children with MaxLines 2 give 0. MaxLines is
                            // still converted first, so a non-numeric value fails even for an
                            // empty section.
                            productListItemConfiguration.SecondaryInformationMaxLines = secondaryInformationAnyChildNodes && secondaryInformationMaxLinesValue.HasValue ? secondaryInformationMaxLinesValue.Value > 2 ? 2 : secondaryInformationMaxLinesValue.Value : (secondaryInformationAnyChildNodes ? 1 : 0);
                            break;

                        case "AdditionalInformation":

                            foreach (var additionalInformationItem in orderProductListItemProperty.ChildNodes)
                            {
                                if (additionalInformationItem.Id == "ProductAdditionalInfo")
                                {
                                    // Set when any child has the Id ProductAdditionalInfo; other
                                    // children only count toward the line rule.
                                    productListItemConfiguration.AdditionalInformation = true;
                                }
                            }

                            var additionalInformationAnyChildNodes = orderProductListItemProperty.ChildNodes.Any();
                            var additionalInformationMaxLinesString = TryGetAttributeValue(orderProductListItemProperty, "MaxLines");
                            var additionalInformationMaxLinesValue = string.IsNullOrWhiteSpace(additionalInformationMaxLinesString) ? (int?)null : Convert.ToInt32(additionalInformationMaxLinesString);
                            // Same line rule as the secondary section: capped at 2, 1 by default
                            // with children, 0 without.
                            productListItemConfiguration.AdditionalInformationMaxLines = additionalInformationAnyChildNodes && additionalInformationMaxLinesValue.HasValue ? additionalInformationMaxLinesValue.Value > 2 ? 2 : additionalInformationMaxLinesValue.Value : (additionalInformationAnyChildNodes ? 1 : 0);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Logs through the session context directly, the same source the Logger property
                // reads.
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(e.ToString());
                // Replaces the partly populated object, so values parsed before the failure are
                // not kept.
                productListItemConfiguration = OrderProductListItemConfiguration.CreateDefault();
            }

            return productListItemConfiguration;
        }

        /// <summary>
        /// Quick-entry fields come from one flat OrderItemQuickEntryFields element, not from
        /// Section groups, so no title or culture is involved.
        /// </summary>
        public List<OrderFieldXmlData> GetOrderItemQuickEntryFieldsValues()
        {
            IXmlDocument readConfig = _defaultXmlDocument;
            
            if (IsConfigurationValid("/Configuration/OrderItemQuickEntryFields"))
            {
                readConfig = _xmlDocument;
            }

            return ReadOrderItemQuickEntryFieldsXmlData(readConfig);
        }

        /// <summary>
        /// Returns the children of the customer's node. When the path is not valid it returns the
        /// children of the same node in the default document. The flag, statistic,
        /// additional-info, information, filter and sorting lists therefore come from the default
        /// file when the customer file lacks their section.
        /// </summary>
        private IEnumerable<IXmlNodeElement> GetNodeListFromValidConfiguration(string pathToXmlNode)
        {
            // The empty list is overwritten on both branches. The default lookup is not guarded,
            // so if it throws, the exception reaches the calling reader, and each of the six
            // callers catches and logs it.
            IEnumerable<IXmlNodeElement> nodeList = new List<IXmlNodeElement>();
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
        /// Returns the customer node, or null when the check fails; it never reads the default
        /// document.
        /// </summary>
        private IXmlNodeElement GetSingleNodeFromValidConfiguration(string pathToXmlNode)
        {
            IXmlNodeElement node = null;
            if (IsConfigurationValid(pathToXmlNode))
            {
                node = _xmlDocument.SelectSingleNode(pathToXmlNode);
            }
            return node;
        }

        /// <summary>
        /// Calls the lookup only to see whether it throws. XmlDocumentException maps to false and a
        /// normal return to true, while any other exception type passes through. Getters that then
        /// read the same path therefore run the customer lookup twice.
        /// </summary>
        private bool IsConfigurationValid(string pathToXmlNode)
        {
            bool configurationValid = true;
            try
            {
                _xmlDocument.SelectSingleNode(pathToXmlNode);
            }
            catch (XmlDocumentException)
            {
                configurationValid = false;
            }

            return configurationValid;
        }

        /// <summary>
        /// Every child of ProductFilters counts as a filter whatever its Id, provided its Value is
        /// non-empty. Parameter is optional and becomes null when reading it throws
        /// XmlDocumentException.
        /// </summary>
        private List<OrderFilterXmlData> ReadOrderFilterXmlData()
        {
            var productFilters = new List<OrderFilterXmlData>();
            try
            {
                var productFiltersXmlNodeElements = GetNodeListFromValidConfiguration("/Configuration/ProductFilters");
                foreach (IXmlNodeElement productFilterXmlNode in productFiltersXmlNodeElements)
                {
                    try
                    {
                        // Value is read without the Try helper, so if this read throws, the node
                        // is skipped through the catch below.
                        var orderFilterValue = productFilterXmlNode.GetAtributeStringValue("Value");
                        var productFilterParameterValue = TryGetAtributeStringValue(productFilterXmlNode, "Parameter");
                        if (!string.IsNullOrEmpty(orderFilterValue))
                        {
                            productFilters.Add(new OrderFilterXmlData(orderFilterValue, productFilterParameterValue));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return productFilters;
        }

        /// <summary>
        /// Same built-in/custom split as the statistics: BuiltInSorting is keyed by Value,
        /// CustomSorting by Id, and empty keys are skipped.
        /// </summary>
        private List<OrderSortingXmlData> ReadOrderSortingXmlData()
        {
            var productSorting = new List<OrderSortingXmlData>();
            try
            {
                var productSortingXmlNodeElements = GetNodeListFromValidConfiguration("/Configuration/ProductSorting");
                foreach (IXmlNodeElement productSortingXmlNode in productSortingXmlNodeElements)
                {
                    try
                    {
                        if (productSortingXmlNode.Id.Equals("BuiltInSorting") && !string.IsNullOrEmpty(productSortingXmlNode.GetAtributeStringValue("Value")))
                        {
                            productSorting.Add(new OrderSortingXmlData(productSortingXmlNode.GetAtributeStringValue("Value"), true));
                        }
                        else if (productSortingXmlNode.Id.Equals("CustomSorting") && !string.IsNullOrEmpty(productSortingXmlNode.GetAtributeStringValue("Id")))
                        {
                            productSorting.Add(new OrderSortingXmlData(productSortingXmlNode.GetAtributeStringValue("Id"), false));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return productSorting;
        }

        /// <summary>
        /// Produces one group per Section under OrderFields, in document order. A section that
        /// throws while reading its title or fields is logged and omitted, and the rest are kept.
        /// </summary>
        private List<OrderGroupFieldXmlData> ReadOrderGroupFieldXmlData(IXmlDocument xmlDocument, CultureInfo cultureInfo)
        {
            var orderGroupFields = new List<OrderGroupFieldXmlData>();
            try
            {
                // Reads the document the caller chose; this path is not checked again here.
                var sectionXmlNodeElements = xmlDocument.SelectNodes("/Configuration/OrderFields/Section");
                foreach (IXmlNodeElement sectionXmlNode in sectionXmlNodeElements)
                {
                    try
                    {
                        var groupTitleValue = GetGroupFieldTitle(cultureInfo, sectionXmlNode);
                        var orderFieldsXmlData = GetGroupFields(sectionXmlNode);
                        orderGroupFields.Add(new OrderGroupFieldXmlData(groupTitleValue, orderFieldsXmlData));
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return orderGroupFields;
        }

        /// <summary>
        /// Returns the Field children of the quick-entry element as one flat list.
        /// </summary>
        private List<OrderFieldXmlData> ReadOrderItemQuickEntryFieldsXmlData(IXmlDocument xmlDocument)
        {
            var orderGroupFields = new List<OrderFieldXmlData>();
            
            try
            {
                var sectionXmlNode = xmlDocument.SelectSingleNode("/Configuration/OrderItemQuickEntryFields");
                
                try
                {
                    // GetGroupFields builds its whole list before returning, so if any field
                    // fails, AddRange is never reached and no quick-entry field is returned.
                    var orderFieldsXmlData = GetGroupFields(sectionXmlNode);
                    orderGroupFields.AddRange(orderFieldsXmlData);
                }
                catch (Exception e)
                {
                    Logger.LogWarningAsync(e.ToString());
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return orderGroupFields;
        }

        /// <summary>
        /// Same as ReadOrderGroupFieldXmlData but over OrderItemFields sections; the two differ
        /// only in the path.
        /// </summary>
        private List<OrderGroupFieldXmlData> ReadOrderItemGroupFieldXmlData(IXmlDocument xmlDocument, CultureInfo cultureInfo)
        {
            var orderItemGroupFields = new List<OrderGroupFieldXmlData>();
            try
            {
                var sectionXmlNodeElements = xmlDocument.SelectNodes("/Configuration/OrderItemFields/Section");
                foreach (IXmlNodeElement sectionXmlNode in sectionXmlNodeElements)
                {
                    try
                    {
                        var groupTitleValue = GetGroupFieldTitle(cultureInfo, sectionXmlNode);
                        var orderFieldsXmlData = GetGroupFields(sectionXmlNode);
                        orderItemGroupFields.Add(new OrderGroupFieldXmlData(groupTitleValue, orderFieldsXmlData));
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return orderItemGroupFields;
        }

        /// <summary>
        /// Returns null instead of throwing when the read raises XmlDocumentException; other
        /// exceptions still propagate. Unlike TryGetAttributeValue, it does not check for a null
        /// node.
        /// </summary>
        private string TryGetAtributeStringValue(IXmlNodeElement node, string atributeName)
        {
            string atributeValue = null;
            try
            {
                atributeValue = node.GetAtributeStringValue(atributeName);
            }
            catch (XmlDocumentException)
            {
            }

            return atributeValue;
        }

        /// <summary>
        /// Chooses a section title for the given culture. A Localization child whose
        /// LanguageCultureName matches the culture name, compared in lower case, wins; otherwise
        /// the section's Title attribute is used.
        /// </summary>
        private static string GetGroupFieldTitle(CultureInfo cultureInfo, IXmlNodeElement node)
        {
            var localizations = node.ChildNodes.Where(x => x.Id == "Localization");
            var localizedValues = new Dictionary<string, string>();
            string groupTitleValue;
            foreach (var localization in localizations)
            {
                // Keys are lower-cased, so de-DE and de-de name the same entry. The match is
                // exact, so a neutral de entry is not used for a de-AT culture.
                var languageCultureName = localization.GetAtributeStringValue("LanguageCultureName").ToLower();
                var messageText = localization.GetAtributeStringValue("Text");
                // Dictionary.Add throws on a duplicate key. Two Localization entries for the same
                // culture, even ones differing only in case, therefore make this section fail in
                // the calling reader, which logs and skips it.
                localizedValues.Add(languageCultureName, messageText);
            }

            if (localizedValues.ContainsKey(cultureInfo.Name.ToLower()))
            {
                groupTitleValue = localizedValues[cultureInfo.Name.ToLower()];
            }
            else
            {
                // Title is read without the Try helper, so if this read throws, the calling reader
                // drops the section.
                groupTitleValue = node.GetAtributeStringValue("Title");
            }

            return groupTitleValue;
        }

        /// <summary>
        /// Turns every Field child into an OrderFieldXmlData in document order; children with other
        /// Ids are ignored.
        /// </summary>
        private List<OrderFieldXmlData> GetGroupFields(IXmlNodeElement node)
        {
            var orderFieldsXmlNodeElements = node.ChildNodes.Where(x => x.Id == "Field");
            var orderFieldsXmlData = new List<OrderFieldXmlData>();
            
            foreach (IXmlNodeElement orderFieldXmlNode in orderFieldsXmlNodeElements)
            {
                // Type is required: if its read throws, the exception leaves this method and no
                // list is returned. Id is optional and becomes null when its read throws
                // XmlDocumentException.
                var fieldTypeValue = orderFieldXmlNode.GetAtributeStringValue("Type");
                var fieldIdValue = TryGetAtributeStringValue(orderFieldXmlNode, "Id");
                
                orderFieldsXmlData.Add(new OrderFieldXmlData(fieldTypeValue, fieldIdValue));
            }
            return orderFieldsXmlData;
        }

        /// <summary>
        /// Builds one row per Row element under OrderListFields, each with its Type, its RowSetting
        /// entries and its fields. A row that throws is logged and skipped.
        /// </summary>
        private List<OrderTileRowXmlData> ReadOrderTileRowsXmlData(IXmlDocument xmlDocument)
        {
            var orderTileRows = new List<OrderTileRowXmlData>();
            try
            {
                var rowXmlNodeElements = xmlDocument.SelectNodes("/Configuration/OrderListFields/Row");
                foreach (IXmlNodeElement rowXmlNode in rowXmlNodeElements)
                {
                    try
                    {
                        var rowTypeValue = rowXmlNode.GetAtributeStringValue("Type");
                        // FirstOrDefault uses only the first RowSettings child. A missing one
                        // gives null, which the settings reader turns into an empty list.
                        var rowSettingsXmlNode = rowXmlNode.ChildNodes.FirstOrDefault(x => x.Id == "RowSettings");
                        var orderRowSettings = ReadOrderTileSettingsXmlData(rowSettingsXmlNode, "RowSetting");
                        // Same for Fields: a missing element gives null and then an empty field
                        // list.
                        var orderTileFieldsXmlNode = rowXmlNode.ChildNodes.FirstOrDefault(x => x.Id == "Fields");
                        var orderTileFields = ReadOrderTileRowFieldsXmlData(orderTileFieldsXmlNode);
                        // The row is added even when its settings or fields came back empty or
                        // partial, because those readers catch their own failures.
                        orderTileRows.Add(new OrderTileRowXmlData(orderRowSettings, orderTileFields, rowTypeValue));
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return orderTileRows;
        }

        /// <summary>
        /// Reads the Field children of a row's Fields element; a null element gives an empty list.
        /// </summary>
        private List<OrderTileFieldXmlData> ReadOrderTileRowFieldsXmlData(IXmlNodeElement fieldsNode)
        {
            var orderTileFields = new List<OrderTileFieldXmlData>();
            if (fieldsNode != null)
            {
                try
                {
                    // The try wraps the whole loop, so a failing field ends it. Fields read before
                    // it stay in the list and those after it are lost, unlike the per-row handling
                    // in ReadOrderTileRowsXmlData.
                    var fieldsXmlNodeElements = fieldsNode.ChildNodes.Where(x => x.Id == "Field");
                    foreach (IXmlNodeElement fieldXmlNode in fieldsXmlNodeElements)
                    {

                        var fieldTypeValue = fieldXmlNode.GetAtributeStringValue("Type");
                        string idValue = null;

                        // Id is optional for tile fields and read through TryGetAttributeByName,
                        // so a missing Id leaves null.
                        if (fieldXmlNode.TryGetAttributeByName("Id", out XAttribute valueAttr))
                        {
                            idValue = valueAttr.Value;
                        }

                        var fieldSettingsNode = fieldXmlNode.ChildNodes.FirstOrDefault(x => x.Id == "FieldSettings");

                        // Field settings use child Id FieldSetting, while row settings use
                        // RowSetting; the shared reader takes that Id as its parameter.
                        var orderTileSettings = ReadOrderTileSettingsXmlData(fieldSettingsNode, "FieldSetting");

                         orderTileFields.Add(new OrderTileFieldXmlData(orderTileSettings, fieldTypeValue, idValue));
                                             
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarningAsync(e.ToString());
                }
            }

            return orderTileFields;
        }

        /// <summary>
        /// Collects Type and Value pairs from the children of settingsNode whose Id equals
        /// settingNodesId. A null settingsNode gives an empty list, and a failing entry ends the
        /// loop while keeping the entries read before it.
        /// </summary>
        private List<OrderTileSettingsXmlData> ReadOrderTileSettingsXmlData(IXmlNodeElement settingsNode, string settingNodesId)
        {
            var orderTileSettings = new List<OrderTileSettingsXmlData>();
            if (settingsNode != null)
            {
                try
                {
                    var settingsXmlNodeElements = settingsNode.ChildNodes.Where(x => x.Id == settingNodesId);
                    foreach (IXmlNodeElement settingXmlNode in settingsXmlNodeElements)
                    {
                        // Both attributes are required; if either read throws, the catch below
                        // ends the loop.
                        var propertyTypeValue = settingXmlNode.GetAtributeStringValue("Type");
                        var textValue = settingXmlNode.GetAtributeStringValue("Value");
                        orderTileSettings.Add(new OrderTileSettingsXmlData(propertyTypeValue, textValue));
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarningAsync(e.ToString());
                }
            }

            return orderTileSettings;
        }

        /// <summary>
        /// Returns null when the node is null or TryGetAttributeByName finds no such attribute, so
        /// callers can pass optional nodes straight in.
        /// </summary>
        private string TryGetAttributeValue(IXmlNodeElement xmlNodeElement, string attributeName)
        {
            string attributeValue = null;

            if (xmlNodeElement != null && xmlNodeElement.TryGetAttributeByName(attributeName, out XAttribute valueAttr))
            {
                attributeValue = valueAttr.Value;
            }

            return attributeValue;
        }
    }
}
