/*
 * Turns the payment configuration XML into the product filters available for one customer and
 * sales team. The constructor only stores the two XML strings. The first call to
 * GetAvailableProductFiltersAsync builds an XmlConfigurationParser from both documents, reads the
 * raw filter values and caches them, then parses each value into a filter type and asks that type
 * for a filter. This work runs inside a CustomTaskScheduler.Schedule callback. A value that parses
 * to null or yields a null filter is skipped, and one that throws is logged as a warning, so one
 * bad entry does not drop the others.
 */
using Ixritec.ApplicationLayer.Customers;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Xml;
using SalesTeam = Ixritec.ApplicationLayer.SalesTeams.SalesTeam;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System;
using Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments.Configuration
{
    internal class PaymentConfiguration
    {
        private readonly IXmlDocumentFactory _xmlDocumentFactory;
        private readonly string _actualConfigurationXml;
        private readonly string _defaultConfigurationXml;
        /// <summary>
        /// Null until the first InitXmlConfigurationParserIfNecessary call creates it.
        /// </summary>
        private XmlConfigurationParser _xmlConfigurationParser;
        /// <summary>
        /// An empty list means "not read yet", so a configuration that yields no filter values is
        /// read again on every call.
        /// </summary>
        private List<FilterXmlData> _rawProductFilterValues;
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;

        internal PaymentConfiguration(string actualConfigurationXml, string defaultConfigurationXml, Customer customer, SalesTeam salesTeam)
        {
            _actualConfigurationXml = actualConfigurationXml;
            _defaultConfigurationXml = defaultConfigurationXml;
            _xmlDocumentFactory = new XmlDocumentFactory();
            _rawProductFilterValues = new List<FilterXmlData>();
            _customer = customer;
            _salesTeam = salesTeam;
        }

        /// <summary>
        /// The XML strings are parsed only when no parser exists yet; later calls reuse the first
        /// parser and its documents.
        /// </summary>
        protected void InitXmlConfigurationParserIfNecessary()
        {
            if (XmlConfigurationParserNotInitialized())
            {
                var configurationDoc = _xmlDocumentFactory.Create(_actualConfigurationXml);
                var defaultConfigurationDoc = _xmlDocumentFactory.Create(_defaultConfigurationXml);
                _xmlConfigurationParser = new XmlConfigurationParser(configurationDoc, defaultConfigurationDoc);
            }
        }

        internal async Task<List<PaymentProductFilter>> GetAvailableProductFiltersAsync()
        {
            List<PaymentProductFilter> availableProductFilters = new List<PaymentProductFilter>();

            // The list is filled inside the scheduled callback and is complete only once this
            // await returns.
            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductFilterValues();

                foreach (FilterXmlData filterXml in _rawProductFilterValues)
                {
                    try
                    {
                        ConfigurationProductFilterType configurationProductFilterType = ConfigurationProductFilterType.Parse(filterXml.Value);
                        if (configurationProductFilterType != null)
                        {
                            PaymentProductFilter paymentProductFilter = configurationProductFilterType.GetFilter(_customer, _salesTeam);
                            if (paymentProductFilter != null)
                            {
                                availableProductFilters.Add(paymentProductFilter);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The log call is not awaited, so the loop moves on to the next value at
                        // once.
                        ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
                    }
                }
            });

            return availableProductFilters;
        }

        private bool XmlConfigurationParserNotInitialized()
        {
            return _xmlConfigurationParser == null;
        }

        /// <summary>
        /// Must run after InitXmlConfigurationParserIfNecessary, because _xmlConfigurationParser is
        /// null until then.
        /// </summary>
        private void ReadProductFilterValues()
        {
            if (_rawProductFilterValues.Count == 0)
            {
                _rawProductFilterValues = _xmlConfigurationParser.GetProductFiltersValues();
            }
        }
    }
}
