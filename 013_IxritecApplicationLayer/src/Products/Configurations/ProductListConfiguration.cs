/*
 * Holds a customer's actual and default product-list configuration XML and turns its built-in
 * filter entries into ProductFilter objects. GetAvailableProductFiltersAsync does its work on
 * CustomTaskScheduler. There it lazily builds one XmlConfigurationParser from both XML strings,
 * reads the raw filter entries once, and resolves each entry through
 * ConfigurationProductFilterType.Parse and GetFilter. The parser and the raw entries are cached in
 * fields and reused by later calls. Entries with an unknown type, a null filter or an exception
 * are skipped, and exceptions are logged as warnings.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products.Configurations.ProductFilters;
using Ixritec.ApplicationLayer.Products.Configurations.Xml;
using Ixritec.ApplicationLayer.Products.Filters;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.Products.Configurations
{
    internal class ProductListConfiguration
    {
        private readonly IXmlDocumentFactory _xmlDocumentFactory;
        private readonly string _actualConfigurationXml;
        private readonly string _defaultConfigurationXml;
        private readonly Customer _blCustomer;
        private readonly IEnumerable<SalesTeam> _salesTeams;
        /// <summary>
        /// Stays null until InitXmlConfigurationParserIfNecessary first runs.
        /// </summary>
        private XmlConfigurationParser _xmlConfigurationParser;

        /// <summary>
        /// An empty list means the entries have not been read yet. A configuration that yields no
        /// entries is therefore read again on every call.
        /// </summary>
        private List<FilterXmlData> _rawProductFilterValues;

        protected Logger Logger => ApplicationSessionContext.Instance.Logger;
        protected XmlConfigurationParser XmlConfigurationParser => _xmlConfigurationParser;

        /// <summary>
        /// Chains to the factory constructor so the raw-entry list exists before the XML strings,
        /// customer and sales teams are stored.
        /// </summary>
        internal ProductListConfiguration(string actualConfigurationXml,
                                            string defaultConfigurationXml,
                                            Customer customer,
                                            IEnumerable<SalesTeam> salesTeams)
            : this(new XmlDocumentFactory())
        {
            _actualConfigurationXml = actualConfigurationXml;
            _defaultConfigurationXml = defaultConfigurationXml;
            _blCustomer = customer;
            _salesTeams = salesTeams;
        }

        /// <summary>
        /// Takes the document factory as a parameter so another IXmlDocumentFactory can be
        /// supplied. The XML strings, customer and sales teams are not set by this constructor.
        /// </summary>
        internal ProductListConfiguration(IXmlDocumentFactory xmlDocumentFactory)
        {
            _xmlDocumentFactory = xmlDocumentFactory;
            _rawProductFilterValues = new List<FilterXmlData>();
        }

        /// <summary>
        /// Creates both documents and the parser only on the first call; later calls keep that
        /// first parser.
        /// </summary>
        protected void InitXmlConfigurationParserIfNecessary()
        {
            if (XmlConfigurationParserNotInitialized())
            {
                var actualDoc = _xmlDocumentFactory.Create(_actualConfigurationXml);
                var defaultDoc = _xmlDocumentFactory.Create(_defaultConfigurationXml);
                _xmlConfigurationParser = new XmlConfigurationParser(actualDoc, defaultDoc);
            }
        }

        internal async Task<List<ProductFilter>> GetAvailableProductFiltersAsync()
        {
            // Filled inside the scheduled work and returned only after that work has been awaited.
            var result = new List<ProductFilter>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Parser creation and entry reading sit outside the per-entry try. A failure there
                // ends the whole call instead of being logged.
                InitXmlConfigurationParserIfNecessary();
                ReadProductFilterValues();

                foreach (var rawFilterData in _rawProductFilterValues)
                {
                    // The try covers one entry at a time, so an entry that throws is logged and
                    // the rest are still processed.
                    try
                    {
                        var filterType = ConfigurationProductFilterType.Parse(rawFilterData.Value);

                        // A null from Parse skips names that map to no filter type. A null filter
                        // from GetFilter is skipped the same way.
                        if (filterType != null)
                        {
                            var filter = filterType.GetFilter(rawFilterData.Parameter, _blCustomer, _salesTeams);
                            if (filter != null)
                            {
                                result.Add(filter);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The log task is discarded and not awaited, so logging never delays the
                        // loop.
                        _ = Logger.LogWarningAsync(ex.ToString());
                    }
                }
            });

            return result;
        }

        private bool XmlConfigurationParserNotInitialized()
        {
            return _xmlConfigurationParser is null;
        }

        private void ReadProductFilterValues()
        {
            // Reads only while the cache is empty, which keeps later calls from parsing the XML
            // again.
            if (_rawProductFilterValues.Count == 0)
            {
                _rawProductFilterValues = XmlConfigurationParser.GetProductFiltersValues();
            }
        }
    }
}
