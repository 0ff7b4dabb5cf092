/*
 * Reads product-list settings for monitorings (flags, list item layout, filters and sortings) from
 * an actual and a default XML configuration, and turns them into presenter-level objects for one
 * customer and sales team. Each Get...Async method runs its work through
 * CustomTaskScheduler.Schedule. Inside that work it first builds the shared XmlConfigurationParser
 * if needed, then reads and caches the raw section it uses, so later calls reuse the cached data.
 * In the flag, filter and sorting methods, an entry that fails to parse or build is logged as a
 * warning and skipped, and the rest of the call goes on. Sortings get sequential ids in the order
 * they are added, and a fallback set is used when no configured entry produces one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters;
using Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags;
using Ixritec.ApplicationLayer.Monitorings.Configurations.ProductListItem;
using Ixritec.ApplicationLayer.Monitorings.Configurations.Xml;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Logging;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations
{
    /// <summary>
    /// State is cached per instance: the parser and each raw section are read at most once, except
    /// the filter list, which is read again for as long as it stays empty.
    /// </summary>
    internal class ProductListConfiguration
    {
        /// <summary>
        /// Creates IXmlDocument objects from the two XML strings when the parser is first needed.
        /// </summary>
        private readonly IXmlDocumentFactory _xmlDocumentFactory;

        /// <summary>
        /// Passed to XmlConfigurationParser as the first document, with the default XML as the
        /// second; neither string is parsed until a Get...Async method first runs.
        /// </summary>
        private readonly string _actualConfigurationXml;
        private readonly string _defaultConfigurationXml;
        /// <summary>
        /// Customer and sales team are forwarded unchanged to the filter and flag builders; both
        /// stay null when only the factory constructor is used.
        /// </summary>
        private readonly Customer _blCustomer;
        private readonly SalesTeam _salesTeam;

        /// <summary>
        /// Null until InitXmlConfigurationParserIfNecessary runs; after that, every Read* method
        /// reads through it.
        /// </summary>
        private XmlConfigurationParser _xmlConfigurationParser;
        /// <summary>
        /// Starts as an empty list rather than null, so ReadProductFilterValues uses Count == 0 as
        /// its not-yet-read test.
        /// </summary>
        private List<FilterXmlData> _rawProductFilterValues;
        /// <summary>
        /// This field, _productListItemsConfiguration and _rawProductSortingValues stay null until
        /// their Read* method first fills them.
        /// </summary>
        private List<ProductFlagsXmlData> _rawProductFlagsValues;
        private MonitoringProductListItemConfiguration _productListItemsConfiguration;
        private List<SortingXmlData> _rawProductSortingValues;

        /// <summary>
        /// Chains to the factory constructor first, so the filter list exists before the four
        /// values are stored here; it always uses a concrete XmlDocumentFactory.
        /// </summary>
        internal ProductListConfiguration(string actualConfigurationXml, string defaultConfigurationXml, Customer customer, SalesTeam salesTeam)
            : this(new XmlDocumentFactory())
        {
            _actualConfigurationXml = actualConfigurationXml;
            _defaultConfigurationXml = defaultConfigurationXml;
            _blCustomer = customer;
            _salesTeam = salesTeam;
        }

        /// <summary>
        /// Lets a different IXmlDocumentFactory be supplied; called on its own, it leaves both XML
        /// strings, the customer and the sales team null.
        /// </summary>
        internal ProductListConfiguration(IXmlDocumentFactory xmlDocumentFactory)
        {
            _xmlDocumentFactory = xmlDocumentFactory;

            _rawProductFilterValues = new List<FilterXmlData>();
        }

        protected Logger Logger
        {
            // Resolved from the session context on each access rather than stored.
            get { return ApplicationSessionContext.Instance.Logger; }
        }

        protected XmlConfigurationParser XmlConfigurationParser
        {
            get { return _xmlConfigurationParser; }
        }

        /// <summary>
        /// Builds the parser once from both documents; later calls do nothing because the parser
        /// field is no longer null.
        /// </summary>
        protected void InitXmlConfigurationParserIfNecessary()
        {
            if (XmlConfigurationParserNotInitialized())
            {
                IXmlDocument actualConfiguration = _xmlDocumentFactory.Create(_actualConfigurationXml);
                IXmlDocument defaultConfiguration = _xmlDocumentFactory.Create(_defaultConfigurationXml);
                _xmlConfigurationParser = new XmlConfigurationParser(actualConfiguration, defaultConfiguration);
            }
        }

        /// <summary>
        /// The result is assigned inside the scheduled lambda and returned after the await. Each
        /// configured flag entry goes through GetBuiltInFlag with the given product. Entries that
        /// yield null, from an unknown id or a caught exception, are left out, so the presenter may
        /// be empty.
        /// </summary>
        internal async Task<CollectionPresenter<MonitoringProductFlag>> GetProductFlagsAsync(HistoricalMonitoringProduct monitoringProduct, CultureInfo cultureInfo)
        {
            CollectionPresenter<MonitoringProductFlag> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductFlagsValues();

                List<MonitoringProductFlag> productFlags = new List<MonitoringProductFlag>();

                foreach (var productFlagsData in _rawProductFlagsValues)
                {
                    MonitoringProductFlag productFlag = GetBuiltInFlag(productFlagsData, monitoringProduct);
                    if (productFlag != null)
                    {
                        productFlags.Add(productFlag);
                    }
                }

                result = new CollectionPresenter<MonitoringProductFlag>(productFlags);
            }
            );

            return result;
        }

        /// <summary>
        /// Returns the cached item configuration, the same instance on every call once read; if the
        /// parser returns null, the next call reads it again.
        /// </summary>
        internal async Task<MonitoringProductListItemConfiguration> GetProductListItemConfigurationAsync()
        {
            MonitoringProductListItemConfiguration result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductListItemsConfigurationValues();

                result = _productListItemsConfiguration;
            }
            );

            return result;
        }

        /// <summary>
        /// For each raw filter entry, Value selects a ConfigurationProductFilterType, and
        /// Parameter, the customer, the sales team and the questions go to its editable-filter
        /// builder; all results are concatenated in configuration order.
        /// </summary>
        internal async Task<List<EditableMonitoringProductFilter>> GetAvailableEditableProductFiltersAsync(IEnumerable<MonitoringQuestion> questions)
        {
            List<EditableMonitoringProductFilter> result = new List<EditableMonitoringProductFilter>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductFilterValues();

                foreach (var configurationProductFilterValue in _rawProductFilterValues)
                {
                    try
                    {
                        // When Parse returns null, the entry is skipped silently. A throw from
                        // Parse or from the builder is caught below and logged as a warning, the
                        // loop moves on, and filters already added are kept.
                        ConfigurationProductFilterType configurationProductFilterType = ConfigurationProductFilterType.Parse(configurationProductFilterValue.Value);
                        if (configurationProductFilterType != null)
                        {
                            IEnumerable<EditableMonitoringProductFilter> newFilters = configurationProductFilterType.GetEditableFilters(
                                configurationProductFilterValue.Parameter,
                                _blCustomer,
                                _salesTeam,
                                questions
                                );

                            result.AddRange(newFilters);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarningAsync(ex.ToString());
                    }
                }
            }
            );

            return result;
        }

        /// <summary>
        /// Same flow as the editable variant but calls GetHistoricalFilters, so both share the
        /// cached raw filter list and the same skip-and-log handling.
        /// </summary>
        internal async Task<List<HistoricalMonitoringProductFilter>> GetAvailableHistoricalProductFiltersAsync(IEnumerable<MonitoringQuestion> questions)
        {
            List<HistoricalMonitoringProductFilter> result = new List<HistoricalMonitoringProductFilter>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductFilterValues();

                foreach (var configurationProductFilterValue in _rawProductFilterValues)
                {
                    try
                    {
                        ConfigurationProductFilterType configurationProductFilterType = ConfigurationProductFilterType.Parse(configurationProductFilterValue.Value);
                        if (configurationProductFilterType != null)
                        {
                            IEnumerable<HistoricalMonitoringProductFilter> newFilters = configurationProductFilterType.GetHistoricalFilters(
                                configurationProductFilterValue.Parameter,
                                _blCustomer,
                                _salesTeam,
                                questions
                                );

                            result.AddRange(newFilters);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarningAsync(ex.ToString());
                    }
                }
            }
            );

            return result;
        }

        /// <summary>
        /// Builds the sortings offered for a monitoring answer from the configured sorting entries,
        /// in configuration order.
        /// </summary>
        internal async Task<List<IMonitoringProductSorting>> GetAvailableProductSortingsAsync(Func<Customer> getCustomer, Ixritec.BusinessLayer.Monitorings.IMonitoringAnswer monitoirngAnswer)
        {
            List<IMonitoringProductSorting> result = new List<IMonitoringProductSorting>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductSortingValues();

                // getCustomer is invoked once, inside the scheduled work, and that customer is
                // used both for the conditional sortings and for the fallback.
                Customer customer = getCustomer();

                foreach (SortingXmlData sortingData in _rawProductSortingValues)
                {
                    try
                    {
                        if (sortingData.IsBuiltIn)
                        {
                            // Identifiers are matched exactly and case-sensitively; an unknown
                            // built-in identifier falls through the switch and adds nothing.
                            switch (sortingData.Identifier)
                            {
                                case "ProductName":
                                    AddBuiltInSorting(MonitoringProductSorting.ProductNameAscending, result);
                                    break;
                                case "ProductId":
                                    AddBuiltInSorting(MonitoringProductSorting.ProductIdAscending, result);
                                    break;
                                case "ProductSequence":
                                    AddBuiltInSorting(MonitoringProductSorting.ProductSequenceNumberAscending, result);
                                    break;
                                case "ListingSequence":
                                    // The listing-order sorting is offered only when the customer
                                    // has at least one product listed for this answer; otherwise
                                    // the break skips it without using up an id.
                                    if (!customer.CheckExistAnyProductListedAtCustomer(monitoirngAnswer))
                                    {
                                        break;
                                    }

                                    AddBuiltInSorting(MonitoringProductSorting.ProductListingSequenceNumberAscending, result);
                                    break;
                                case "PowerProductSequence":
                                    // Likewise, the power-sequence sorting needs at least one
                                    // product on the customer's minimum must list.
                                    if (!customer.CheckExistAnyProductOnCustomerMinimumMustList())
                                    {
                                        break;
                                    }

                                    AddBuiltInSorting(MonitoringProductSorting.ProductPowerSequenceNumberAscending, result);
                                    break;
                                case "ProductCategoryName":
                                    AddBuiltInSorting(MonitoringProductSorting.ProductCategoryNameAscending, result);
                                    break;
                            }
                        }
                        else
                        {
                            // A non-built-in entry is looked up by identifier among the answer's
                            // custom extensions; a null lookup adds nothing, and a throw is logged
                            // below.
                            Ixritec.BusinessLayer.Monitorings.CustomMonitoringProductSorting customMonitoringProductSorting = monitoirngAnswer.GetCustomMonitoringExtensions().GetCustomMonitoringProductSorting(sortingData.Identifier);

                            if (customMonitoringProductSorting != null)
                            {
                                AddCustomSorting(customMonitoringProductSorting, result);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarningAsync(ex.ToString());
                    }
                }

                // Fallback when no configured entry produced a sorting, whether the section is
                // empty, every entry is unknown or every entry failed. The three unconditional
                // built-ins get ids 1, 2 and 3, and the listing and power sequences follow only
                // when their customer checks pass. Category name is not part of the fallback.
                if (result.Count == 0)
                {
                    AddBuiltInSorting(MonitoringProductSorting.ProductNameAscending, result);
                    AddBuiltInSorting(MonitoringProductSorting.ProductIdAscending, result);
                    AddBuiltInSorting(MonitoringProductSorting.ProductSequenceNumberAscending, result);

                    if (customer.CheckExistAnyProductListedAtCustomer(monitoirngAnswer))
                    {
                        AddBuiltInSorting(MonitoringProductSorting.ProductListingSequenceNumberAscending, result);
                    }

                    if (customer.CheckExistAnyProductOnCustomerMinimumMustList())
                    {
                        AddBuiltInSorting(MonitoringProductSorting.ProductPowerSequenceNumberAscending, result);
                    }
                }
            }
            );

            return result;
        }

        private bool XmlConfigurationParserNotInitialized()
        {
            return _xmlConfigurationParser == null;
        }

        private void ReadProductFilterValues()
        {
            // Count == 0 also stands for "not yet read", so a configuration with no filter entries
            // is queried again on every call.
            if (_rawProductFilterValues.Count == 0)
            {
                _rawProductFilterValues = XmlConfigurationParser.GetProductFiltersValues();
            }
        }

        private void ReadProductFlagsValues()
        {
            if (_rawProductFlagsValues == null)
            {
                _rawProductFlagsValues = XmlConfigurationParser.GetProductFlags();
            }
        }

        private void ReadProductListItemsConfigurationValues()
        {
            if (_productListItemsConfiguration == null)
            {
                _productListItemsConfiguration = XmlConfigurationParser.GetProductListItemsConfiguration();
            }
        }

        private void ReadProductSortingValues()
        {
            if (_rawProductSortingValues == null)
            {
                _rawProductSortingValues = XmlConfigurationParser.GetProductSortingValues();
            }
        }

        /// <summary>
        /// Id picks a ProductFlagsType, whose GetProductFlag receives the product, customer, sales
        /// team and the raw entry. Any exception is logged and null is returned, and the caller
        /// drops that entry.
        /// </summary>
        private MonitoringProductBuiltInFlag GetBuiltInFlag(ProductFlagsXmlData data, HistoricalMonitoringProduct monitoringProduct)
        {
            MonitoringProductBuiltInFlag productFlag = null;

            try
            {
                ProductFlagsType productFlagType = ProductFlagsType.Parse(data.Id);

                if (productFlagType != null)
                {
                    productFlag = productFlagType.GetProductFlag(monitoringProduct, _blCustomer, _salesTeam, data);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarningAsync(ex.ToString());
            }

            return productFlag;
        }

        private static void AddBuiltInSorting(MonitoringProductSorting sorting, List<IMonitoringProductSorting> result)
        {
            // Ids follow list position. For example, with ProductId, an unknown identifier and
            // ProductName configured, the two sortings get ids 1 and 2. A duplicate identifier is
            // added twice with different ids.
            int id = result.Count + 1;
            result.Add(new BuiltInMonitoringProductSorting(id, sorting));
        }

        private static void AddCustomSorting(Ixritec.BusinessLayer.Monitorings.CustomMonitoringProductSorting customMonitoringProductSorting, List<IMonitoringProductSorting> result)
        {
            // Shares the numbering with built-in sortings through result.Count, so custom and
            // built-in ids never collide within one result.
            int id = result.Count + 1;
            result.Add(new CustomMonitoringProductSorting(id, customMonitoringProductSorting));
        }
    }
}
