/*
 * Reads an editable order draft's order-screen configuration and turns it into application-layer
 * objects: packaging units, historical quantities, product flags, filters, sortings, additional
 * info, screen workflow and quick-entry fields. Most async methods run their work through
 * CustomTaskScheduler.Schedule and return the value the scheduled lambda captured once that work
 * completes. Raw values come from the base class's XmlConfigurationParser after
 * InitXmlConfigurationParserIfNecessary and are cached in fields. When a configured value is
 * missing or cannot be parsed, several methods fall back to the parser's default configuration.
 * Failures on single entries are logged as warnings and the entry is skipped, so the remaining
 * entries are still processed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.HistoricalOrderedQuantities;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderScreenFlow;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductPackagingUnits;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations
{
    /// <summary>
    /// Every cache below lives as long as this instance and is private, so a value read once stays
    /// in use for this draft.
    /// </summary>
    internal class EditableOrderDraftConfiguration : OrderConfiguration
    {
        /// <summary>
        /// The draft whose business-layer order, order mode and settings are passed to the parsed
        /// configuration types.
        /// </summary>
        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// Raw configuration caches. An empty list means "not read yet", so a configuration that
        /// really lists nothing is read again on every call. The string fields use null the same
        /// way.
        /// </summary>
        private List<ProductAdditionalInfoXmlData> _rawProductAdditionalInfoValues;
        private string _rawDefaultPackagingUnitValue;
        private string _rawPreviousOrderedQuantities;
        private List<ProductFlagsXmlData> _rawProductFlagsValues;
        private List<OrderFilterXmlData> _rawProductFilterValues;
        private List<OrderSortingXmlData> _rawProductSortingValues;
        /// <summary>
        /// Cached on first use; null means not yet computed.
        /// </summary>
        private bool? _isAllowedDefaultBarcodeProductSelection;
        private bool? _isPaymentTermEditable;
        /// <summary>
        /// Filled once by PrepareAvailableOrderItemQuickEntryFieldTypesIfNeededAsync, which always
        /// leaves at least a Quantity entry in it, so its Count == 0 check triggers a rebuild only
        /// the first time.
        /// </summary>
        private List<OrderItemFieldTypeWithLabel> _availableOrderItemQuickEntryFields;

        /// <summary>
        /// Builds an OrderCustomization from the same draft. The second constructor lets any other
        /// IOrderCustomization be supplied instead.
        /// </summary>
        internal EditableOrderDraftConfiguration(EditableOrderDraft editableOrderDraft):
            this(editableOrderDraft, new OrderCustomization(editableOrderDraft))
        {}

        /// <summary>
        /// The base class receives a new XmlDocumentFactory and the customization, which it exposes
        /// as OrderCustomization.
        /// </summary>
        internal EditableOrderDraftConfiguration(EditableOrderDraft editableOrderDraft, IOrderCustomization orderCustomization)
            : base(editableOrderDraft, new XmlDocumentFactory(), orderCustomization)
        {
            _editableOrderDraft = editableOrderDraft;
            // The lists start non-null so the Count checks in the Read methods need no null check.
            _rawProductFlagsValues = new List<ProductFlagsXmlData>();
            _rawProductAdditionalInfoValues = new List<ProductAdditionalInfoXmlData>();
            _rawProductFilterValues = new List<OrderFilterXmlData>();
            _rawProductSortingValues = new List<OrderSortingXmlData>();
            _availableOrderItemQuickEntryFields = new List<OrderItemFieldTypeWithLabel>();
        }

        /// <summary>
        /// Runs the synchronous lookup on CustomTaskScheduler and returns the captured result,
        /// which stays null if the lambda never assigned it.
        /// </summary>
        internal async Task<ProductPackage> GetUnitOfMeasurementAsync(BusinessLayer.Products.Product product)
        {
            ProductPackage unitOfMeasurement = null;
            await CustomTaskScheduler.Schedule(() => { unitOfMeasurement = GetUnitOfMeasurement(product); });
            return unitOfMeasurement;
        }

        /// <summary>
        /// Tries the packaging unit named in the order configuration first. If reading or parsing
        /// fails, parsing gives null, or the parsed type finds no package for the product, the unit
        /// from the default configuration is used instead. That fallback step is outside the try,
        /// so its errors reach the caller.
        /// </summary>
        internal ProductPackage GetUnitOfMeasurement(BusinessLayer.Products.Product product)
        {
            ProductPackage productPackage = null;
            ProductPackagingUnitType productPackagingUnitType = null;

            // The parser must exist before ReadDefaultPackagingUnitValue asks it for the
            // attribute.
            InitXmlConfigurationParserIfNecessary();

            try
            {
                ReadDefaultPackagingUnitValue();
                productPackagingUnitType = ProductPackagingUnitType.Parse(_rawDefaultPackagingUnitValue);
            }
            catch (Exception e)
            {
                // After a logged failure productPackagingUnitType is still null, which routes
                // control to the default-configuration fallback below.
                Logger.LogWarningAsync(e.ToString());
            }

            if (IsProductPackagingUnitValueCorrect(productPackagingUnitType))
            {
                productPackage = productPackagingUnitType.GetProductPackage(_editableOrderDraft, product);
            }

            // Null here covers both a rejected configured value and a valid type whose
            // GetProductPackage found nothing for this product.
            if (productPackage == null)
            {
                productPackagingUnitType =
                    ProductPackagingUnitType.Parse(
                        XmlConfigurationParser.GetProductPackagingUnitAtributeValueFromDefaultConfiguration());
                productPackage = productPackagingUnitType.GetProductPackage(_editableOrderDraft, product);
            }

            return productPackage;
        }

        internal void ReadDefaultPackagingUnitValue()
        {
            // Null means not read. If the parser itself returns null, it is asked again on the
            // next call.
            if (_rawDefaultPackagingUnitValue == null)
            {
                _rawDefaultPackagingUnitValue = XmlConfigurationParser.GetProductPackagingUnitAtributeValue();
            }
        }

        private static bool IsProductPackagingUnitValueCorrect(ProductPackagingUnitType productPackagingUnitType)
        {
            return productPackagingUnitType != null;
        }

        /// <summary>
        /// The count is resolved in its own scheduled step first, then the collection is built with
        /// it in a second step.
        /// </summary>
        internal async Task<CollectionPresenter<HistoricalProductOrderData>> GetPreviousOrderedQuantitiesAsync(Products.Product product)
        {
            CollectionPresenter<HistoricalProductOrderData> listOrderRows = null;
            int historicalQuantitiesCount = await GetHistoricalQuantitiesCountAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                listOrderRows = CreatePreviousOrderedQuantitiesCollection(product, historicalQuantitiesCount);
            });

            return listOrderRows;
        }

        internal async Task<int> GetHistoricalQuantitiesCountAsync()
        {
            // Stays 0 when reading or parsing throws, which makes
            // CreatePreviousOrderedQuantitiesCollection return an empty collection.
            int historicalProductOrderDataCount = 0;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();

                try
                {
                    ReadPreviousOrderedQuantitiesValue();
                    var type = HistoricalOrderedQuantitiesType.Parse(_rawPreviousOrderedQuantities);
                    if (IsHistoricalOrderedQuantitiesValueCorrect(type))
                    {
                        historicalProductOrderDataCount = type.GetPreviousOrderedQuantitiesCount();
                    }
                    else
                    {
                        // A null parse of the configured value switches to the default
                        // configuration. An error in parsing the default is caught by the same
                        // handler.
                        string defaultValue = XmlConfigurationParser.GetPreviousOrderedQuantitiesAtributeValueFromDefaultConfiguration();
                        type = HistoricalOrderedQuantitiesType.Parse(defaultValue);
                        historicalProductOrderDataCount = type.GetPreviousOrderedQuantitiesCount();

                        // Caches the default raw string so later calls parse it directly instead
                        // of retrying the rejected configured value.
                        _rawPreviousOrderedQuantities = defaultValue;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarningAsync(e.ToString());
                }
            });

            return historicalProductOrderDataCount;
        }

        private void ReadPreviousOrderedQuantitiesValue()
        {
            if (_rawPreviousOrderedQuantities == null)
            {
                _rawPreviousOrderedQuantities = XmlConfigurationParser.GetPreviousOrderedQuantitiesAtributeValue();
            }
        }

        private static bool IsHistoricalOrderedQuantitiesValueCorrect(HistoricalOrderedQuantitiesType historicalOrderedQuantitiesType)
        {
            return historicalOrderedQuantitiesType != null;
        }

        /// <summary>
        /// The count limits how many historical orders contribute, not how many rows come back.
        /// Example: limit 2 with candidates A (3 quantities), B (none), C (1), D (2) gives A's 3
        /// rows plus C's 1; B is skipped without using up the limit, and D is never reached.
        /// </summary>
        private CollectionPresenter<HistoricalProductOrderData> CreatePreviousOrderedQuantitiesCollection(Products.Product product,
            int historicalProductOrderDataCount)
        {
            // The capacity is only a hint, because each candidate may add several rows.
            var collection = new List<HistoricalProductOrderData>(historicalProductOrderDataCount);
            HistoricalProductOrderDataCollection listCandidates = _editableOrderDraft.BlOrderDraft.GetHistoricalOrderDataForProduct(product.BlProduct);
            int currentIndex = 0;
            // Items are loaded before enumeration so the foreach sees the candidates.
            listCandidates.LoadItems();
            foreach (var candidate in listCandidates)
            {
                // Stops once the limit is reached; a limit of 0 stops before the first candidate.
                if (currentIndex >= historicalProductOrderDataCount)
                {
                    break;
                }

                HistoricalProductOrderedQuantityCollection historicallyOrderedQuantities = candidate.HistoricallyOrderedQuantities;
                // Candidates with a null or empty quantity list are passed over and do not count
                // toward the limit.
                if(historicallyOrderedQuantities != null)
                {
                    historicallyOrderedQuantities.LoadItems();
                    if (historicallyOrderedQuantities.Count() > 0)
                    {

                        // One row per historical quantity, each paired with its candidate order.
                        collection.AddRange(historicallyOrderedQuantities.Select(x => new HistoricalProductOrderData(candidate, x)));
                        currentIndex++;
                    }
                }
            }

            return new CollectionPresenter<HistoricalProductOrderData>(collection);
        }

        /// <summary>
        /// Builds flags in configuration order. Entries that fail or resolve to nothing are
        /// dropped, so the result may be shorter than the configuration.
        /// </summary>
        internal async Task<CollectionPresenter<OrderProductFlag>> GetProductFlagsAsync(OrderProduct orderProduct, CultureInfo cultureInfo)
        {
            CollectionPresenter<OrderProductFlag> collection = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductFlagsValues();

                var flags = new List<OrderProductFlag>();

                foreach (ProductFlagsXmlData data in _rawProductFlagsValues)
                {
                    // Built-in entries are parsed locally from their Id; other entries are
                    // resolved by the customization. The cast gives both branches the common
                    // OrderProductFlag type.
                    OrderProductFlag flag = data.IsBuiltIn ? GetBuiltInFlag(data, orderProduct) : (OrderProductFlag)GetCustomFlag(data, orderProduct, cultureInfo);

                    if (flag != null)
                    {
                        flags.Add(flag);
                    }
                }

                collection = new CollectionPresenter<OrderProductFlag>(flags);
            });

            return collection;
        }

        private void ReadProductFlagsValues()
        {
            // An empty list counts as unread, so it is refilled from the parser.
            if (_rawProductFlagsValues.Count == 0)
            {
                _rawProductFlagsValues = XmlConfigurationParser.GetProductFlags();
            }
        }

        /// <summary>
        /// Asks the customization for a flag by the entry's Id and Color. Any exception is logged
        /// and null is returned, so the flag is dropped.
        /// </summary>
        private OrderProductCustomFlag GetCustomFlag(ProductFlagsXmlData data, OrderProduct orderProduct, CultureInfo cultureInfo)
        {
            OrderProductCustomFlag flag = null;
            try
            {
                flag = OrderCustomization.GetCustomProductFlag(orderProduct, data.Id, data.Color, cultureInfo);
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return flag;
        }

        private OrderProductBuiltInFlag GetBuiltInFlag(ProductFlagsXmlData data, OrderProduct orderProduct)
        {
            OrderProductBuiltInFlag flag = null;

            try
            {
                // An Id that ProductFlagsType does not recognize parses to null and yields no
                // flag.
                var type = ProductFlagsType.Parse(data.Id);

                if (type != null)
                {
                    flag = type.GetProductFlag(orderProduct, _editableOrderDraft, data);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return flag;
        }

        /// <summary>
        /// Each configured filter is parsed and built separately under its own try, so one bad
        /// entry is logged and skipped while the rest are still added.
        /// </summary>
        internal async Task<List<OrderProductFilterBase>> GetAvailableProductFiltersAsync()
        {
            var productFilters = new List<OrderProductFilterBase>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductFilterValues();

                foreach (OrderFilterXmlData rawFilterValue in _rawProductFilterValues)
                {
                    try
                    {
                        // A value that does not parse to a known filter type gives null and adds
                        // nothing.
                        ProductFilters.ConfigurationProductFilterType configurationProductFilterType = ProductFilters.ConfigurationProductFilterType.Parse(rawFilterValue.Value);
                        if (configurationProductFilterType != null)
                        {
                            OrderProductFilterBase productFilterBase = configurationProductFilterType.	GetFilter(rawFilterValue.Parameter, _editableOrderDraft);
                            productFilters.Add(productFilterBase);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            });

            return productFilters;
        }

        private void ReadProductFilterValues()
        {
            if (_rawProductFilterValues.Count == 0)
            {
                _rawProductFilterValues = XmlConfigurationParser.GetProductFiltersValues();
            }
        }

        /// <summary>
        /// Example: a template source with no configured sortings returns four entries, in this
        /// order: template sequence, name, id and product sequence.
        /// </summary>
        internal async Task<List<IOrderProductSorting>> GetAvailableProductSortingAsync(Customer customer, bool sourceOrderIsTemplate, bool allowAsOrderedSorting)
        {
            List<IOrderProductSorting> availableSortings = new List<IOrderProductSorting>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductSortingValues();

                // The template-sequence sorting is added first whenever the source is a template,
                // ahead of both the defaults and the configured entries.
                if (sourceOrderIsTemplate) 
                {
                    availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductTemplateSequenceNumberAscending));
                }

                // No configured sortings means these three defaults. The return leaves only the
                // scheduled lambda, after which the method returns the list.
                if (_rawProductSortingValues.Count == 0)
                {
                    availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductNameAscending));
                    availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductIdAscending));
                    availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductSequenceNumberAscending));
                    return;
                }

                foreach (OrderSortingXmlData rawSortingValue in _rawProductSortingValues)
                {
                    try
                    {
                        if (rawSortingValue.IsBuiltIn)
                        {
                            // Identifiers are matched case-sensitively. An identifier not listed
                            // here adds nothing.
                            switch (rawSortingValue.Identifier)
                            {
                                case "ProductName":
                                    availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductNameAscending));
                                    break;
								case "ProductId":
                                    availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductIdAscending));
                                    break;
                                case "ProductSequence":
                                    availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductSequenceNumberAscending));
                                    break;
                                case "ListingSequence":
                                    // Offered only when the customer has at least one listed
                                    // product.
                                    if (customer.CheckExistAnyProductListedAtCustomer())
                                    {
                                        availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductListingSequenceNumberAscending));
                                    }

                                    break;
                                case "PowerProductSequence":
                                    // Offered only when the customer has at least one product on
                                    // its minimum must-list.
                                    if (customer.CheckExistAnyProductOnCustomerMinimumMustList())
                                    {
                                        availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductPowerSequenceNumberAscending));
                                    }

                                    break;
                                case "AsOrdered":
                                    // Offered only when the caller allows as-ordered sorting.
                                    if (allowAsOrderedSorting)
                                    {
                                        availableSortings.Add(new BuiltInOrderProductSorting(OrderProductSorting.ProductAsOrderedAscending));
                                    }

                                    break;
                            }
                        }
                        else
                        {
                            // A non-built-in identifier is looked up among the order's custom
                            // extensions. An unknown identifier gives null and is skipped.
                            var blCustomSorting = _editableOrderDraft.BlOrder.GetCustomOrderExtensions().GetCustomOrderProductSorting(rawSortingValue.Identifier);

                            if (blCustomSorting != null)
                            {
                                var customSorting = new CustomOrderProductSorting(blCustomSorting);

                                availableSortings.Add(customSorting);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure for this entry is logged and the loop continues with the
                        // next entry.
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            });

            return availableSortings;
        }

        private void ReadProductSortingValues()
        {
            if (_rawProductSortingValues.Count == 0)
            {
                _rawProductSortingValues = XmlConfigurationParser.GetProductSortingValues();
            }
        }

        /// <summary>
        /// Only the configuration read is scheduled here. The loops run on the caller's context,
        /// and each custom lookup is scheduled by GetCustomProductAdditionalInfoAsync.
        /// </summary>
        internal async Task<List<OrderProductAdditionalInfoGroup>> GetOrderProductAdditionalInfoAsync(OrderProduct product, int? orderItemInteralId,
            CultureInfo cultureInfo, IAdditionalInfoFormater additionalInfoFormater)
        {
            var additionalInfo = new List<OrderProductAdditionalInfoGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                ReadProductAdditionalInfoValues();
            });

            // In merchandising placement only custom entries are considered, and the result holds
            // at most one group: the first custom info marked as document related.
            if (_editableOrderDraft.OrderMode.Mode == BusinessLayer.Configurations.OrderScreenMode.MerchandisingPlacement)
            {
               foreach (ProductAdditionalInfoXmlData additionalInfoData in _rawProductAdditionalInfoValues.Where(x => x.IsBuiltIn == false))
                {
                    var customInfo = await GetCustomProductAdditionalInfoAsync(additionalInfoData.Identification, additionalInfoData.AdditionalProperties, product, orderItemInteralId, cultureInfo);
                    if (customInfo?.IsDocumentRelated == true)
                    {
                        // Custom info becomes a single-item group keyed by its ExtensionId, with
                        // false as the flag that built-in groups set to true.
                        additionalInfo.Add(new OrderProductAdditionalInfoGroup(customInfo.ExtensionId,false, new List<OrderProductAdditionalInfo>() {customInfo}));
                        // Stops at the first document-related info, so later custom entries are
                        // not queried.
                        break;
                    }
                }
            }
            else
            {
                // In every other mode each entry is processed in configuration order. Entries
                // whose lookup fails or returns null are left out.
                foreach (ProductAdditionalInfoXmlData additionalInfoData in _rawProductAdditionalInfoValues)
                {
                    if (additionalInfoData.IsBuiltIn)
					{
                        OrderProductAdditionalInfoGroup buildInInfo = await GetBuildInProductAdditionalInfoAsync(additionalInfoData.Identification,
                            additionalInfoData.AdditionalProperties, product, additionalInfoFormater);
                        if (buildInInfo != null)
                        {
                            additionalInfo.Add(buildInInfo);
                        }
                    }
                    else
                    {
                        var customInfo = await GetCustomProductAdditionalInfoAsync(additionalInfoData.Identification, additionalInfoData.AdditionalProperties, product, orderItemInteralId, cultureInfo);

                        if (customInfo != null)
                        {
                            // Same single-item group shape as in merchandising placement.
                            additionalInfo.Add(new OrderProductAdditionalInfoGroup(customInfo.ExtensionId, false, new List<OrderProductAdditionalInfo>() { customInfo }));
                        }
                    }

                }
            }


            return additionalInfo;
        }

        /// <summary>
        /// Delegates the base price value straight to the customization without reading the XML
        /// configuration.
        /// </summary>
        internal async Task<string> GetOrderProductBasePriceValueAsync(OrderProduct product, IBasePriceFormater basePriceFormater, CultureInfo culture)
        {
            string value = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                value = OrderCustomization.GetCustomProductBasePriceValue(product, basePriceFormater, culture);
            });

            return value;
        }

        /// <summary>
        /// Delegates the base price label to the customization on the scheduler.
        /// </summary>
        internal async Task<string> GetOrderProductBasePriceLabelAsync(OrderProduct product, CultureInfo culture)
        {
            string label = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                label = OrderCustomization.GetCustomProductBasePriceLabel(product, culture);
            });

            return label;
        }

        /// <summary>
        /// Delegates to the customization on the scheduler and returns its result, which is null if
        /// nothing was assigned.
        /// </summary>
        internal async Task<IEnumerable<CustomBasePriceDepends>> GetBasePriceDepends(OrderProduct product)
        {
            IEnumerable<CustomBasePriceDepends> ob = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                ob = OrderCustomization.GetBasePriceDepends(product);
            });

            return ob;

        }


        /// <summary>
        /// Not cached: the configuration is read on every call.
        /// </summary>
        internal async Task<bool> GetAllowFilteringOnlyInAllProductsAsync()
        {
            bool allowed = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                string value = XmlConfigurationParser.GetAllowFilteringOnlyInAllProducts();

                // bool.TryParse is case-insensitive, so "True" and "false" are accepted. Anything
                // else, including null, switches to the default configuration.
                if (!bool.TryParse(value, out allowed))
                {
                    value = XmlConfigurationParser.GetAllowFilteringOnlyInAllProductsFromDefaultConfiguration();
                    // bool.Parse throws a FormatException if the default configuration value is
                    // not a boolean either.
                    allowed = bool.Parse(value);
                }
            });

            return allowed;
        }

        /// <summary>
        /// True when the user is asked whether to keep waiting for a long order validation.
        /// </summary>
        internal async Task<bool> NotifyOrderValidationTimeoutAsync()
        {
            return await GetGeneralSettingsFlagAsync("NotifyOrderValidationTimeout");
        }

        /// <summary>
        /// True when a finished order validation is kept and reused for a minute.
        /// </summary>
        internal async Task<bool> StoreOrderLastTimeCheckCompletedAsync()
        {
            return await GetGeneralSettingsFlagAsync("StoreOrderLastTimeCheckCompleted");
        }

        /// <summary>
        /// Reads the Value attribute of a GeneralSettings element of the actual configuration; a
        /// missing element or a value other than true gives false.
        /// </summary>
        private async Task<bool> GetGeneralSettingsFlagAsync(string settingName)
        {
            bool enabled = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Each call builds a new document from the order's ActualConfigurationXml instead
                // of using XmlConfigurationParser, so nothing is cached. The creation step is
                // outside the try, so its exceptions are not swallowed here.
                var xmlDocument = new XmlDocumentFactory().Create(_editableOrderDraft.BlOrder.ActualConfigurationXml);
                try
                {
                    // The path is built from the setting name, for example
                    // "/Configuration/GeneralSettings/NotifyOrderValidationTimeout".
                    if (xmlDocument.SelectSingleNode("/Configuration/GeneralSettings/" + settingName).TryGetAttributeByName("Value", out XAttribute valueAttr))
                    {
                        // TryParse is case-insensitive and leaves enabled false when the text is
                        // not a boolean.
                        bool.TryParse(valueAttr.Value, out enabled);
                    }
                }
                catch (XmlDocumentException)
                {
                }
            });

            return enabled;
        }
        
        /// <summary>
        /// Only the exact, case-sensitive value "Automatically" enables it. The answer is cached
        /// after the first call.
        /// </summary>
        internal bool IsAllowedDefaultBarcodeProductSelection()
        {
            if (_isAllowedDefaultBarcodeProductSelection == null)
            {
                if (XmlConfigurationParser.GetDefaultProductSelectionAtributeValue() == "Automatically")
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

        internal bool IsPaymentTermModificationAllowed()
        {
            if (_isPaymentTermEditable == null)
            {
                InitXmlConfigurationParserIfNecessary();
                string value = XmlConfigurationParser.GetPaymentTermModificationElementValue();
                // Only the exact, case-sensitive value "Allowed" permits modification. The result
                // is cached.
                _isPaymentTermEditable = value == "Allowed";
            }

            return _isPaymentTermEditable == true;
        }

        internal async Task<OrderInitializationScreenType> GetOrderInitializationScreenTypeAsync()
        {
            OrderInitializationScreenType type = OrderInitializationScreenType.OrderRows;

            // Only a draft without an internal id consults the workflow setting. Any other draft
            // always starts on the order rows.
            if (_editableOrderDraft.BlOrderDraft.OrderInternalId == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    InitXmlConfigurationParserIfNecessary();
                    string value = XmlConfigurationParser.GetOrderTakingWorkflowAttributeValue();

                    // An empty or unknown value keeps the OrderRows default.
                    if(!string.IsNullOrWhiteSpace(value))
                    {
                        switch (value)
                        {
                            case "OrderHeaderFirst":
                                type = OrderInitializationScreenType.OrderHeader;
                                break;
                            case "OrderRowsFirst":
                                type = OrderInitializationScreenType.OrderRows;
                                break;
                            case "CampaignsFirst":
                                // The campaigns screen is not used on iPad or iPhone; there
                                // CampaignsFirst leaves the OrderRows default in place.
                                if (ApplicationSessionContext.Instance.PlatformType != PlatformType.iPad &&
                                    ApplicationSessionContext.Instance.PlatformType != PlatformType.iPhone)
                                {
                                    type = OrderInitializationScreenType.Campaigns;
                                }

                                break;
                        }
                    }
                });
            }

            return type;
        }

        internal async Task<OrderFinalizationScreenType> GetOrderFinalizationScreenTypeAsync()
        {
            // CheckoutOnly is kept for an empty or unrecognized value.
            OrderFinalizationScreenType type = OrderFinalizationScreenType.CheckoutOnly;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                string value = XmlConfigurationParser.GetOrderFinalizationWorkflowAttributeValue();

                if (!string.IsNullOrWhiteSpace(value))
                {
                    switch (value)
                    {
                        case "OrderHeaderAndCheckout":
                            type = OrderFinalizationScreenType.OrderHeaderAndCheckout;
                            break;
                        case "CheckoutOnly":
                            type = OrderFinalizationScreenType.CheckoutOnly;
                            break;
                    }
                }
            });
           
            return type;
        }

        /// <summary>
        /// Re-queries the customization using the info's ExtensionId and properties, then
        /// overwrites the value. A failed or empty lookup sets it to null rather than keeping the
        /// old value.
        /// </summary>
        internal async Task UpdateOrderProductAdditionalInfo(OrderProduct product, int? orderItemInteralId, CultureInfo cultureInfo,
            CustomOrderProductAdditionalInfo additionalInfoToUpdate)
        {
            CustomOrderProductAdditionalInfo latestInfo = await GetCustomProductAdditionalInfoAsync(additionalInfoToUpdate.ExtensionId,
                additionalInfoToUpdate.AdditionalProperties, product, orderItemInteralId, cultureInfo);

            if (latestInfo != null)
            {
                additionalInfoToUpdate.SetValue(latestInfo.Value);
            }
            else
            {
                additionalInfoToUpdate.SetValue(null);
            }
        }

        /// <summary>
        /// Any exception from the customization is logged and null is returned, so callers treat a
        /// failure like missing info.
        /// </summary>
        private async Task<CustomOrderProductAdditionalInfo> GetCustomProductAdditionalInfoAsync(string additionalInfoIdentification,
            ProductAdditionalInfoProperties additionalProperties, OrderProduct orderProduct, int? orderItemInteralId, CultureInfo cultureInfo)
        {
            CustomOrderProductAdditionalInfo info = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    info = OrderCustomization.GetCustomProductAdditionalInfo(orderProduct, orderItemInteralId, additionalInfoIdentification,
                        additionalProperties, cultureInfo);
                }
                catch (Exception e)
                {
                    Logger.LogWarningAsync(e.ToString());
                }
            });

            return info;
        }

        /// <summary>
        /// Parses the identifier against the draft's order mode and the entry's properties. A
        /// recognized type yields one group named after the type and flagged true. An unknown
        /// identifier, or any error including one from the awaited lookup, returns null.
        /// </summary>
        internal async Task<OrderProductAdditionalInfoGroup> GetBuildInProductAdditionalInfoAsync(string rawBuiltInProductAdditionalInfoIdentifier,
            ProductAdditionalInfoProperties additionalProperties, OrderProduct orderProduct, IAdditionalInfoFormater additionalInfoFormater)
        {
            OrderProductAdditionalInfoGroup productAdditionalInfo = null;

            try
            {
                OrderProductAdditionalInfoType orderProductAdditionalInfoType =
                    OrderProductAdditionalInfoType.Parse(rawBuiltInProductAdditionalInfoIdentifier, _editableOrderDraft.OrderMode, additionalProperties);

                if (orderProductAdditionalInfoType != null)
                {
                    string name = orderProductAdditionalInfoType.Name;
                    var products = await orderProductAdditionalInfoType.GetProductAdditionalInfoAsync(orderProduct, _editableOrderDraft, additionalInfoFormater);
                    productAdditionalInfo = new OrderProductAdditionalInfoGroup(name,true, new List<OrderProductAdditionalInfo>(products));
                }
            }
            catch (Exception e)
            {
                Logger.LogWarningAsync(e.ToString());
            }

            return productAdditionalInfo;
        }

        private void ReadProductAdditionalInfoValues()
        {
            // An empty list counts as unread, so it is refilled from the parser.
            if (_rawProductAdditionalInfoValues.Count == 0)
            {
                _rawProductAdditionalInfoValues = XmlConfigurationParser.GetProductAdditionalInfoValues();
            }
        }

        internal async Task<bool> GetDisplayOrderTotalValueIsAllowedAsync()
        {
            // Defaults to true. Only the exact value "No" hides the total; missing or other values
            // leave it shown.
            bool isAllowed = true;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                string value = XmlConfigurationParser.GetDisplayOrderTotalValueAttributeValue();

                if(!string.IsNullOrWhiteSpace(value))
                {
                    switch(value)
                    {
                        case "Yes":
                            isAllowed = true;
                            break;
                        case "No":
                            isAllowed = false;
                            break;
                    }
                }
            });

            return isAllowed;
        }

        internal async Task<bool> GetDisplayAppliedDiscountValueIsAllowedAsync()
        {
            // Same rule as the order total: only the exact value "No" hides the applied discount.
            bool isAllowed = true;

            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();
                string value = XmlConfigurationParser.GetDisplayAppliedDiscountValueAttributeValue();

                if (!string.IsNullOrWhiteSpace(value))
                {
                    switch (value)
                    {
                        case "Yes":
                            isAllowed = true;
                            break;
                        case "No":
                            isAllowed = false;
                            break;
                    }
                }
            });

            return isAllowed;
        }

        /// <summary>
        /// The formatter is used only when the list is first built. Later calls return the cached
        /// list with the labels from that first formatter.
        /// </summary>
        internal async Task<List<OrderItemFieldTypeWithLabel>> GetAvailableQuickEntryOrderItemFieldTypes(IOrderItemFieldLabelFormatter formatter)
        {
            await PrepareAvailableOrderItemQuickEntryFieldTypesIfNeededAsync(formatter);

            return _availableOrderItemQuickEntryFields;
        }

        /// <summary>
        /// Returns null for a type that is not among the prepared quick-entry fields, for a type
        /// that does not parse, and when building the field fails.
        /// </summary>
        internal async Task<FieldBase> GetQuickEntryOrderItemFieldAsync(OrderProductItemBase orderProductItem, OrderItemFieldType orderItemFieldType, IOrderItemFieldLabelFormatter formatter)
        {
            await PrepareAvailableOrderItemQuickEntryFieldTypesIfNeededAsync(formatter);

            FieldBase field = null;

            if (_availableOrderItemQuickEntryFields.Any(x => x.Type == orderItemFieldType))
            {
                try
                {
                    // The enum is turned back into its configuration string so the configuration
                    // field type can be parsed from it.
                    var type = ConfigurationOrderItemQuickEntryFieldType.Parse(OrderItemFieldsConverter.OrderItemFieldTypeToString(orderItemFieldType));
                    if (type != null)
                    {
                        field =  await type.GetFieldAsync(orderProductItem);
                    }
                }
                catch (Exception e)
                {
                    await ApplicationSessionContext.Instance.Logger.LogWarningAsync(e.ToString());
                }
            }

            return field;
        }

        /// <summary>
        /// Builds the quick-entry field list once. Unknown or duplicate types are skipped, and some
        /// types depend on draft or user settings. Quantity always ends up last. Merchandising
        /// placement caps the list at four fields and drops the order-item-type field.
        /// </summary>
        private async Task PrepareAvailableOrderItemQuickEntryFieldTypesIfNeededAsync(IOrderItemFieldLabelFormatter formatter)
        {
            if (_availableOrderItemQuickEntryFields.Count == 0)
            {
                bool isOrderModeMerchandisingPlacement = _editableOrderDraft.OrderMode.Mode == BusinessLayer.Configurations.OrderScreenMode.MerchandisingPlacement;
                // A limit of four applies only in merchandising placement; null means no limit.
                int? maxFieldsCount = isOrderModeMerchandisingPlacement ? 4 : (int?)null;

                List<OrderItemFieldTypeWithLabel> fields = new List<OrderItemFieldTypeWithLabel>();
                List<OrderFieldXmlData> rawFields = new List<OrderFieldXmlData>();

                await CustomTaskScheduler.Schedule(() =>
                {
                    InitXmlConfigurationParserIfNecessary();
                    rawFields = XmlConfigurationParser.GetOrderItemQuickEntryFieldsValues();
                });

                foreach (var rawField in rawFields)
                {
                    OrderItemFieldType? fieldType = OrderItemFieldsConverter.StringToOrderItemFieldType(rawField.Type);

                    // Unknown type strings give null, and a repeated type is ignored, so the first
                    // occurrence wins.
                    if (fieldType != null && fields.All(x => x.Type != fieldType.Value))
                    {
                        OrderItemFieldType? field = null;
                        string label = string.Empty;

                        switch (fieldType.Value)
                        {
                            case OrderItemFieldType.Quantity:
                                field = OrderItemFieldType.Quantity;
                                label = formatter.GetQuantityLabel();
                                break;
                            case OrderItemFieldType.DeliveryDate:
                                // Delivery date is offered only when the draft allows a delivery
                                // schedule.
                                if (_editableOrderDraft.IsAllowedDeliverySchedule)
                                {
                                    field = OrderItemFieldType.DeliveryDate;
                                    label = formatter.GetDeliveryDateLabel();
                                }
                                break;
                            case OrderItemFieldType.AbsolutePrice:
                                field = OrderItemFieldType.AbsolutePrice;
                                label = formatter.GetAbsolutePriceLabel();
                                break;
                            case OrderItemFieldType.ReservedDecimal:
                                field = OrderItemFieldType.ReservedDecimal;
                                // The label is read from the business-layer item on the scheduler.
                                await CustomTaskScheduler.Schedule(() =>
                                {
                                    label = BusinessLayer.Documents.Orders.EditableOrderItem.DecimalFieldLabel;
                                });
                                break;
                            case OrderItemFieldType.ReservedInteger:
                                field = OrderItemFieldType.ReservedInteger;
                                await CustomTaskScheduler.Schedule(() =>
                                {
                                    label = BusinessLayer.Documents.Orders.EditableOrderItem.IntegerFieldLabel;
                                });
                                break;
                            case OrderItemFieldType.InventoryQuantity:
                                // Inventory and manual-discount fields depend on the current
                                // user's configuration, which is checked asynchronously.
                                if (await ApplicationSessionContext.Instance.CurrentUser.Configuration.IsQuickOrderInventoryFieldAvailableAsync())
                                {
                                    field = OrderItemFieldType.InventoryQuantity;
                                    label = formatter.GetInventoryQuantityLabel();
                                }
                                break;
                            case OrderItemFieldType.PercentageDiscount:
                                if (await ApplicationSessionContext.Instance.CurrentUser.Configuration.IsQuickOrderManualDiscountFieldAvailableAsync())
                                {
                                    field = OrderItemFieldType.PercentageDiscount;
                                    label = formatter.GetPercentageDiscountLabel();
                                }
                                break;
                            // Order item type gets no label and keeps the empty string.
                            case OrderItemFieldType.OrderItemType:
                                field = OrderItemFieldType.OrderItemType;
                                break;
                        }

                        if (field != null)
                        {
                            OrderItemFieldTypeWithLabel readyField = new OrderItemFieldTypeWithLabel
                            {
                                Type = field.Value,
                                Label = label
                            };

                            fields.Add(readyField);
                        }
                    }
                }

                // Without a limit, Quantity is removed here so the step below can append it at the
                // end. Example: [Quantity, AbsolutePrice] becomes [AbsolutePrice, Quantity].
                if (maxFieldsCount == null)
                {
                    if (fields.Any(x => x.Type == OrderItemFieldType.Quantity))
                    {
                        // Delete "Quantity" field
                        fields.Remove(fields.First(x => x.Type == OrderItemFieldType.Quantity));
                    }
                }
                // With a limit, the order-item-type field is removed before truncating, so it
                // never takes one of the four places.
                if (maxFieldsCount != null)
                {
                    if (fields.Any(x => x.Type == OrderItemFieldType.OrderItemType))
                    {
                        // Delete "Type" field - OrderItemType
                        fields.Remove(fields.First(x => x.Type == OrderItemFieldType.OrderItemType));
                    }
                }

                // Cut off fields excess in case the limit is set
                fields = maxFieldsCount != null ? fields.Take(maxFieldsCount.Value).ToList() : fields;

                // Quantity is always present at the end. Example in merchandising placement:
                // DeliveryDate, AbsolutePrice, ReservedDecimal, ReservedInteger, Quantity is cut
                // to the first four, and ReservedInteger then gives its slot to Quantity.
                if (fields.All(x => x.Type != OrderItemFieldType.Quantity))
                {
                    // Now we should add its field anyway in the end
                    if (maxFieldsCount != null && fields.Count == maxFieldsCount.Value)
                    {
                        // When the capped list is full, the last field is dropped to make room for
                        // Quantity.
                        fields.RemoveAt(maxFieldsCount.Value - 1);
                    }

                    OrderItemFieldTypeWithLabel readyField = new OrderItemFieldTypeWithLabel
                    {
                        Type = OrderItemFieldType.Quantity,
                        Label = formatter.GetQuantityLabel()
                    };
                    fields.Add(readyField);
                }

                // The stored list always holds at least Quantity, so later calls reuse it instead
                // of rebuilding.
                _availableOrderItemQuickEntryFields = fields;
            }
        }
    }
}
