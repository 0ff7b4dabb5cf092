/*
 * Reads compensation-draft settings from two XML documents, the draft's actual configuration and
 * its default configuration, through a parser that is built on first use and then reused. Product
 * filters, the default packaging unit and the barcode default-selection flag each cache their raw
 * values in fields after the first read. The two async methods do their work inside
 * CustomTaskScheduler.Schedule, while IsAllowedDefaultBarcodeProductSelection runs on the caller's
 * thread. Filter entries or a configured packaging unit that fail while being parsed are logged as
 * warnings and skipped, and the packaging unit falls back to the default configuration whenever
 * the actual one yields no package.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.Xml;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductPackagingUnits;
using Ixritec.ApplicationLayer.Documents.Compensations.Configurations.Xml;
using Ixritec.ApplicationLayer.Documents.Compensations.Configurations.ProductFilters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using Product = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Configurations
{
    internal class EditableCompensationDraftConfiguration
    {
        /// <summary>
        /// Turns the draft's XML strings into documents; the short constructor supplies an
        /// XmlDocumentFactory, and the long one accepts any IXmlDocumentFactory.
        /// </summary>
        private readonly IXmlDocumentFactory _xmlDocumentFactory;
        private readonly EditableCompensationDraft _editableCompensationDraft;
        private readonly Customer _blCustomer;
        private readonly SalesTeam _salesTeam;
        /// <summary>
        /// Stays null until InitXmlConfigurationParserIfNecessary runs, and the
        /// XmlConfigurationParser property returns it unchecked, so that method must run before any
        /// parser read.
        /// </summary>
        private XmlConfigurationParser _xmlConfigurationParser;
        /// <summary>
        /// Null means not yet computed; once set, the flag is never recomputed.
        /// </summary>
        private bool? _isAllowedDefaultBarcodeProductSelection;
        /// <summary>
        /// An empty list stands for "not read yet", so a configuration that has no filters is asked
        /// again on every call.
        /// </summary>
        private List<FilterXmlData> _rawProductFilterValues;
        /// <summary>
        /// Null stands for "not read yet"; if the parser itself returns null, the attribute is read
        /// again on the next call.
        /// </summary>
        private string _rawDefaultPackagingUnitValue;

        internal EditableCompensationDraftConfiguration(EditableCompensationDraft editableCompensationDraft, Customer customer, SalesTeam salesTeam)
            : this(editableCompensationDraft, customer, salesTeam, new XmlDocumentFactory())
        {
        }

        internal EditableCompensationDraftConfiguration(EditableCompensationDraft editableCompensationDraft, Customer customer, SalesTeam salesTeam,
            IXmlDocumentFactory xmlDocumentFactory)
        {
            _editableCompensationDraft = editableCompensationDraft;
            _blCustomer = customer;
            _salesTeam = salesTeam;
            _xmlDocumentFactory = xmlDocumentFactory;
            _rawProductFilterValues = new List<FilterXmlData>();
        }

        protected Logger Logger
        {
            // Resolved from the session singleton on each access rather than stored.
            get { return ApplicationSessionContext.Instance.Logger; }
        }

        protected XmlConfigurationParser XmlConfigurationParser
        {
            get { return _xmlConfigurationParser; }
        }

        /// <summary>
        /// The result order is: the validation filter (only if it has items), then the configured
        /// filters in the order the parser returns them, then a Returnables filter if none of those
        /// is one. For example, with entries "A" (a known type) and "B" (Parse returns null), the
        /// result is [validation?, filter for A, Returnables].
        /// </summary>
        internal async Task<List<CompensatedProductFilter>> GetAvailableProductFiltersAsync()
        {
            var availableProductFilters = new List<CompensatedProductFilter>();
            // The list is filled inside the scheduled delegate and returned only after the await,
            // so callers receive it complete.
            await CustomTaskScheduler.Schedule(() =>
            {
                // The parser has to exist before ReadProductFilterValues reads through the
                // XmlConfigurationParser property.
                InitXmlConfigurationParserIfNecessary();
                ReadProductFilterValues();
                CompensatedProductFilter validationProductFilter = new CompensatedProductValidationFilter();

                if (validationProductFilter.HasAvailableItems)
                {
                    availableProductFilters.Add(validationProductFilter);
                }

                foreach (FilterXmlData filterData in _rawProductFilterValues)
                {
                    try
                    {
                        // A null from Parse marks an unrecognised value, which is skipped without
                        // logging. An exception from Parse or GetCompensatedFilter is logged, and
                        // the loop moves on to the next entry.
                        ConfigurationProductFilterType configurationProductFilterType = ConfigurationProductFilterType.Parse(filterData.Value);
                        if (configurationProductFilterType != null)
                        {
                            var compensatedProductFilter = configurationProductFilterType.GetCompensatedFilter(filterData.Parameter, _blCustomer, _salesTeam);
                            availableProductFilters.Add(compensatedProductFilter);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarningAsync(ex.ToString());
                    }
                }

                // Makes sure the result holds at least one Returnables filter, whether or not the
                // configuration lists one.
                if (!availableProductFilters.Exists(x => x.Type.Equals(CompensatedProductFilterType.Returnables)))
                {
                    CompensatedProductFilter compensatedReturnablesProductFilter = new CompensatedReturnablesProductFilter();
                    availableProductFilters.Add(compensatedReturnablesProductFilter);
                }
            });
            return availableProductFilters;
        }

        /// <summary>
        /// Computed once and cached. The result is true only when the attribute equals
        /// "Automatically" under ordinal string ==, so "Manually", null or a different casing all
        /// give false.
        /// </summary>
        internal bool IsAllowedDefaultBarcodeProductSelection()
        {
            if (!_isAllowedDefaultBarcodeProductSelection.HasValue)
            {
                InitXmlConfigurationParserIfNecessary();

                if (XmlConfigurationParser.GetDefaultProductSelectionAttributeValue() == XmlConfigurationAtributes.DefaultProductSelectionAutomaticallyValue)
                {
                    _isAllowedDefaultBarcodeProductSelection = true;
                }
                else
                {
                    _isAllowedDefaultBarcodeProductSelection = false;
                }
            }

            return _isAllowedDefaultBarcodeProductSelection.Value;
        }

        internal async Task<ProductPackage> GetUnitOfMeasurementAsync(Product product)
        {
            ProductPackage productPackage = null;
            // The result is captured by the closure and read only after the scheduled work
            // finishes.
            await CustomTaskScheduler.Schedule(() =>
            {
                productPackage = GetUnitOfMeasurement(product);
            });
            return productPackage;
        }

        /// <summary>
        /// Tries the packaging unit from the actual configuration first. If reading or parsing it
        /// throws (logged), if it parses to null, or if it yields no package for this product, the
        /// unit is taken from the default configuration. That fallback step is outside the try, so
        /// its exceptions reach the caller.
        /// </summary>
        private ProductPackage GetUnitOfMeasurement(Product product)
        {
            ProductPackage productPackage = null;
            ProductPackagingUnitType productPackagingUnitType = null;

            InitXmlConfigurationParserIfNecessary();

            try
            {
                ReadDefaultPackagingUnitValue();
                productPackagingUnitType = ProductPackagingUnitType.Parse(_rawDefaultPackagingUnitValue);
            }
            catch (Exception ex)
            {
                Logger.LogWarningAsync(ex.ToString());
            }

            if (productPackagingUnitType != null)
            {
                productPackage = productPackagingUnitType.GetProductPackage(_editableCompensationDraft, product);
            }

            // Null here covers both an unusable configured unit and a unit that produced no
            // package for this product.
            if (productPackage == null)
            {
                productPackagingUnitType = ProductPackagingUnitType.Parse(XmlConfigurationParser.GetProductPackagingUnitAttributeValueFromDefaultConfiguration());
                productPackage = productPackagingUnitType.GetProductPackage(_editableCompensationDraft, product);
            }

            return productPackage;
        }


        /// <summary>
        /// Builds the parser once from both XML strings of the draft's CompensationBlDraft. Later
        /// calls reuse it, so changes made to those strings after the first use are not seen.
        /// </summary>
        protected void InitXmlConfigurationParserIfNecessary()
        {
            if (XmlConfigurationParserNotInitialized())
            {
                IXmlDocument actualConfigurationXmlDocument = _xmlDocumentFactory.Create(_editableCompensationDraft.CompensationBlDraft.ActualConfigurationXml);
                IXmlDocument defaultConfigurationXmlDocument = _xmlDocumentFactory.Create(_editableCompensationDraft.CompensationBlDraft.DefaultConfigurationXml);
                _xmlConfigurationParser = new XmlConfigurationParser(actualConfigurationXmlDocument, defaultConfigurationXmlDocument);
            }
        }

        private bool XmlConfigurationParserNotInitialized()
        {
            return _xmlConfigurationParser == null;
        }

        private void ReadProductFilterValues()
        {
            // An empty list is treated as unread, which is why the list starts empty rather than
            // null.
            if (_rawProductFilterValues.Count == 0)
            {
                _rawProductFilterValues = XmlConfigurationParser.GetProductFiltersValues();
            }
        }
        private void ReadDefaultPackagingUnitValue()
        {
            if (_rawDefaultPackagingUnitValue == null)
            {
                _rawDefaultPackagingUnitValue = XmlConfigurationParser.GetProductPackagingUnitAttributeValue();
            }
        }
    }
}
