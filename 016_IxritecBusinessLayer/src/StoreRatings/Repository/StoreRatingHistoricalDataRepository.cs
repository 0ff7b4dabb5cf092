/*
 * Reads a store rating's stored historical XML snapshot and rebuilds from it the rating's name,
 * note, default flag, sales drivers, their KPI achievements and their key performance indicators.
 * Every public entry point first calls InitConfiguration, which parses
 * StoreRating.HistoricalXmlData once and caches both the document and its validation result. Each
 * call reads data only when that result is EverythingOk. Sales driver achievements and per-driver
 * KPI lists are cached in the base class dictionaries SalesDriverKpiAchievements and
 * KeyPerformanceIndicators. Each KPI is built from its XML element, and SubCategories and
 * AchievementFunc are handed to it as delegates so it can read per-category achievements from that
 * same element later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors;
using System;
using Customers = Ixritec.BusinessLayer.Customers;
using System.Globalization;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
  internal class StoreRatingHistoricalDataRepository : StoreRatingDataRepository
    {
        internal const string ActualVersion = "1.1";

        /// <summary>
        /// Separate configuration repository built from the same rating and formatter; it supplies
        /// allowed recalculation categories and customization parameters for each KPI.
        /// </summary>
        private readonly StoreRatingConfigurationRepository _storeRatingConfigurationRepository;
        private readonly KeyPerformanceIndicatorTypeToDbValueConverter _keyPerformanceIndicatorTypeToDbValueConverter;
        /// <summary>
        /// Null until the first InitConfiguration call; after that it holds the cached validation
        /// outcome, so the XML is parsed at most once per instance.
        /// </summary>
        private StoreRatingConfigurationAndCustomizationError? _storeRatingConfigurationAndCustomizationError;
        /// <summary>
        /// Filled through the out parameter in InitConfiguration; the lookup helpers read it and
        /// are only reached after that call returned EverythingOk.
        /// </summary>
        private XDocument _configurationDocument;

        internal StoreRatingHistoricalDataRepository(StoreRating storeRating, IStoreRatingFormater storeRatingFormater)
            : base(storeRating, storeRatingFormater)
        {
            _keyPerformanceIndicatorTypeToDbValueConverter = new KeyPerformanceIndicatorTypeToDbValueConverter();
            // The configuration repository gets the same rating and formatter as the base class,
            // so lookups for KPI ids refer to the same store rating.
            _storeRatingConfigurationRepository = new StoreRatingConfigurationRepository(storeRating, storeRatingFormater);
        }

        /// <summary>
        /// Returns the Name attribute of the first PerfectStore element, or null when the
        /// configuration is not valid or has no PerfectStore element.
        /// </summary>
        internal override string GetStoreRatingDescription()
        {
            string result = null;

            if (InitConfiguration().Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                var perfectStore = GetPerfectStoreElement();
                if (perfectStore != null)
                {
                    result = GetAttributeValue(perfectStore.Attribute("Name"));
                }
            }

            return result;
        }

        /// <summary>
        /// Same lookup as the description, but reads the Note attribute.
        /// </summary>
        internal override string GetStoreRatingNote()
        {
            string result = null;

            if (InitConfiguration().Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                var perfectStore = GetPerfectStoreElement();
                if (perfectStore != null)
                {
                    result = GetAttributeValue(perfectStore.Attribute("Note"));
                }
            }

            return result;
        }

        /// <summary>
        /// True only when the Default attribute is exactly "true"; the ordinal comparison means
        /// "True" or "1" yield false, as do an invalid configuration and a missing element.
        /// </summary>
        internal override bool GetIsDefaultConfiguration()
        {
            string result = null;

            if (InitConfiguration().Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                var perfectStore = GetPerfectStoreElement();
                if (perfectStore != null)
                {
                    result = GetAttributeValue(perfectStore.Attribute("Default"));
                }
            }

            return result != null && result.Equals("true");
        }

        /// <summary>
        /// Merges the XML sales drivers into the given list and returns that same list instance
        /// after changing it.
        /// </summary>
        internal override List<SalesDriver> GetSalesDrivers(List<SalesDriver> salesDrivers)
        {
            if (InitConfiguration().Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                foreach (var element in GetSalesDriverElements())
                {
                    var sdID = 0;
                    // SalesDriver elements whose Id is missing or not an integer are skipped
                    // entirely, so they neither reach the list nor get an achievement entry.
                    if (int.TryParse(GetAttributeValue(element.Attribute("Id")), out sdID))
                    {
                        var description = GetAttributeValue(element.Attribute("Description"));
                        var achievement = GetAttributeValue(element.Attribute("KpiAchievement"));

                        // A driver already in the list, matched by internal id, keeps its object
                        // and gets only its description replaced; otherwise a new driver is
                        // appended.
                        var sd = salesDrivers.FirstOrDefault(x => x.SalesDriverInternalId.Equals(sdID));
                        if (sd != null)
                        {
                            sd.Description = description;
                        }
                        else
                        {
                            sd =
                                new SalesDriver(StoreRating, sdID,
                                                description);
                            salesDrivers.Add(sd);
                        }

                        // Caches the driver's achievement for GetKpiAchievement; with invariant
                        // culture and NumberStyles.Any, "1,250.5" becomes 1250.5, and an
                        // unparseable or missing value is stored as null.
                        SalesDriverKpiAchievements.Add(sd.SalesDriverInternalId, decimal.TryParse(achievement, NumberStyles.Any, CultureInfo.InvariantCulture, out var tempResult) ? tempResult : default(decimal?));
                    }
                }
            }

            return salesDrivers;
        }

        /// <summary>
        /// Answers from the cache that GetSalesDrivers fills; without a cached entry it scans the
        /// XML for the first element with a matching Id, and that result is returned without being
        /// cached.
        /// </summary>
        internal override decimal? GetKpiAchievement(SalesDriver salesDriver)
        {
            decimal? result = null;

            if (SalesDriverKpiAchievements.ContainsKey(salesDriver.SalesDriverInternalId))
            {
                result = SalesDriverKpiAchievements[salesDriver.SalesDriverInternalId];
            }
            else if (InitConfiguration().Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                foreach (var element in GetSalesDriverElements())
                {
                    var salesDriverId = 0;
                    if (int.TryParse(GetAttributeValue(element.Attribute("Id")), out salesDriverId) &&
                        salesDriverId.Equals(salesDriver.SalesDriverInternalId))
                    {
                        // An unparseable KpiAchievement gives null here, the same value the cache
                        // would hold.
                        result = decimal.TryParse(GetAttributeValue(element.Attribute("KpiAchievement")), NumberStyles.Any, CultureInfo.InvariantCulture, out var tempResult) ? tempResult : default(decimal?);

                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds each driver's KPI list once and serves later calls from the
        /// KeyPerformanceIndicators cache.
        /// </summary>
        internal override List<KeyPerformanceIndicator> GetKeyPerformanceIndicators(SalesDriver salesDriver)
        {
            List<KeyPerformanceIndicator> kpis;

            if (KeyPerformanceIndicators.ContainsKey(salesDriver.SalesDriverInternalId))
            {
                kpis = KeyPerformanceIndicators[salesDriver.SalesDriverInternalId];
            }
            else
            {
                // The list is cached even when it stays empty (invalid configuration or no
                // matching driver), so later calls return the empty list without scanning again.
                kpis = new List<KeyPerformanceIndicator>();

                if (InitConfiguration().Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
                {
                    foreach (var element in GetSalesDriverElements())
                    {
                        var salesDriverId = 0;
                        if (int.TryParse(GetAttributeValue(element.Attribute("Id")), out salesDriverId) &&
                            salesDriverId.Equals(salesDriver.SalesDriverInternalId))
                        {
                            // Every KeyPerformanceIndicators element below this driver is
                            // searched, and KPI elements are collected through the shared
                            // repository helper.
                            var keysPerfomanceIndicators = element.Descendants("KeyPerformanceIndicators");
                            var keyPerformanceIndicatorsElements = GetAllElements(keysPerfomanceIndicators, "KeyPerformanceIndicator");

                            foreach (var keyPerformanceIndicatorsElement in keyPerformanceIndicatorsElements)
                            {
                                var kpi = GetKeyPerformanceIndicator(keyPerformanceIndicatorsElement);

                                kpis.Add(kpi);
                            }

                            // Only the first SalesDriver element with a matching Id contributes
                            // KPIs.
                            break;
                        }
                    }
                }

                KeyPerformanceIndicators.Add(salesDriver.SalesDriverInternalId, kpis);
            }

            return kpis;
        }

        /// <summary>
        /// Turns one KPI XML element into a KeyPerformanceIndicator by filling a
        /// KeyPerformanceIndicatorData from its attributes.
        /// </summary>
        private KeyPerformanceIndicator GetKeyPerformanceIndicator(XElement keyPerformanceIndicatorsElement)
        {
            var kpiData = new KeyPerformanceIndicatorData();
            var targetFullyAchievedStr = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("FullyAchieved"));
            var kpiAchievementStr = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("KpiAchievement"));
            var achievementStr = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("Achievement"));
            var achievementType = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("AchievementType"));
            var impactValueStr = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("ImpactValue"));
            var recalculationKpiAchievementType = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("RecalculationKpiAchievementType"));
            var recalculationKpiOverAchievementType = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("RecalculationKpiOverAchievementType"));
            var targetOperator = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("Operator"));
            var targetValueStr = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("TargetValue"));

            kpiData.Label = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("Label"));
            kpiData.Note = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("Note"));

            // "BuiltIn" KPIs take their type from the Value attribute; every other Type value,
            // including a missing one, makes the KPI Custom and identifies it by its Id attribute.
            if (GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("Type")) == "BuiltIn")
            {
                var value = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("Value"));
                // A Value the converter cannot map falls back to the enum's default member through
                // GetValueOrDefault.
                kpiData.KeyPerformanceIndicatorType = _keyPerformanceIndicatorTypeToDbValueConverter.Convert(value).GetValueOrDefault();
                kpiData.AllowedRecalculateProductCategories = _storeRatingConfigurationRepository.GetAllowedRecalculateProductCategoriesForBuildIn(value);
            }
            else
            {
                kpiData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.Custom;
                var kpiId = GetAttributeValue(keyPerformanceIndicatorsElement.Attribute("Id"));
                kpiData.CustomId = kpiId;
                kpiData.AllowedRecalculateProductCategories = _storeRatingConfigurationRepository.GetAllowedRecalculateProductCategoriesForHistorical(kpiId);
            }

            kpiData.AvailableMacros = GetMacrosFromKpi(keyPerformanceIndicatorsElement);
            kpiData.ProductCategoryInternalId = GetProductCategoryInternalIdFromKpi(keyPerformanceIndicatorsElement);
            // The category object is looked up only when a parseable ProductCategoryId attribute
            // exists.
            if (kpiData.ProductCategoryInternalId != null)
            {
                kpiData.ProductCategory = GetProductCategoryFromKpi(kpiData.ProductCategoryInternalId.Value);
            }

            // Each enum attribute that the converters cannot map falls back to its type's default
            // value.
            kpiData.RecalculationKpiAchievementType = RecalculationKpiAchievementTypeToDbValueConverter.Convert(recalculationKpiAchievementType).GetValueOrDefault();
            kpiData.RecalculationKpiOverAchievementType = RecalculationKpiOverAchievementTypeToDbValueConverter.Convert(recalculationKpiOverAchievementType).GetValueOrDefault();
            kpiData.AchievementType = AchievementTypeToDbValueConverter.Convert(achievementType).GetValueOrDefault();
            kpiData.TargetOperator = TargetOperatorToDbValueConverter.Convert(targetOperator).GetValueOrDefault();
            kpiData.TargetIsFullyAchieved = targetFullyAchievedStr.Equals("true");
            // Missing or unparseable KpiAchievement and Achievement become null, whereas
            // ImpactValue and TargetValue fall back to zero.
            kpiData.KpiAchievement = decimal.TryParse(kpiAchievementStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var kpiAchievement) ? kpiAchievement : default(decimal?);
            kpiData.Achievement = decimal.TryParse(achievementStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var achievement) ? achievement : default(decimal?);
            kpiData.ImpactValue = decimal.TryParse(impactValueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var impactValue) ? impactValue : decimal.Zero;
            kpiData.TargetValue = decimal.TryParse(targetValueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var targetValue) ? targetValue : decimal.Zero;
            // Only the first Exceptions element below the KPI is used; it is null when the KPI has
            // none.
            var exceptionsElement = keyPerformanceIndicatorsElement.Descendants("Exceptions").FirstOrDefault();

            kpiData.KpiExceptionCollector = GetCorrectKpiExceptionCollector(exceptionsElement, kpiData.KeyPerformanceIndicatorType, kpiData.CustomId);

            // The XML element and both delegates travel with the KPI, so per-category achievements
            // can be read later from the same snapshot.
            return new KeyPerformanceIndicator(kpiData, StoreRatingFormater, keyPerformanceIndicatorsElement, SubCategories, AchievementFunc);
        }

        /// <summary>
        /// Chooses the historical exception collector for a KPI type; built-in types are keyed on
        /// the type, custom KPIs on the ExceptionType attribute of their Exceptions element.
        /// </summary>
        private KpiExceptionCollector GetCorrectKpiExceptionCollector(XElement exceptionsElement, KeyPerformanceIndicatorType type, string customId)
        {
            KpiExceptionCollector result = null;
            switch (type)
            {
                case KeyPerformanceIndicatorType.DistributionOfProducts:
                case KeyPerformanceIndicatorType.OutOfStock:
                case KeyPerformanceIndicatorType.ShareOfShelf:
                case KeyPerformanceIndicatorType.DistributionOfPowerProducts:
                    // For built-in types the exceptions element is passed on as is, even when it
                    // is null.
                    result = new HistoricalProductKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository);
                    break;
                case KeyPerformanceIndicatorType.ProductFacings:
                    result = new HistoricalProductWithValueKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository);
                    break;
                case KeyPerformanceIndicatorType.SecondaryLocations:
                    result = new HistoricalLocationKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository, StoreRating.Customer, StoreRating.CustomerActivity);
                    break;
                case KeyPerformanceIndicatorType.Custom:
                    // A custom KPI without an Exceptions element, or with an ExceptionType not
                    // listed below, ends up with a null collector; KPI types not listed in the
                    // outer switch also yield null.
                    if (exceptionsElement != null)
                    {
                        var exceptionType = GetAttributeValue(exceptionsElement.Attribute("ExceptionType"));
                        switch (exceptionType)
                        {
                            case "Product":
                            {
                                // Custom collectors also receive the customization parameters
                                // stored for this KPI's custom id.
                                result = new HistoricalCustomProductKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository, _storeRatingConfigurationRepository.GetCustomizationParametersForHistorical(customId));
                                break;
                            }
                            case "ProductWithValue":
                            {
                                result = new HistoricalCustomProductWithValueKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository, _storeRatingConfigurationRepository.GetCustomizationParametersForHistorical(customId));
                                break;
                            }
                            case "Location":
                            {
                                result = new HistoricalCustomLocationKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository, _storeRatingConfigurationRepository.GetCustomizationParametersForHistorical(customId), StoreRating.Customer, StoreRating.CustomerActivity);
                                break;
                            }
                            case "Other":
                            {
                                result = new HistoricalCustomOtherKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository, _storeRatingConfigurationRepository.GetCustomizationParametersForHistorical(customId));
                                break;
                            }
                            case "GenInfoWithValue":
                            {
                                result = new HistoricalCustomGenInfoWithValueKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository, _storeRatingConfigurationRepository.GetCustomizationParametersForHistorical(customId));
                                break;
                            }
                            case "GenInfo":
                            {
                                result = new HistoricalCustomGenInfoKpiExceptionCollector(exceptionsElement, XmlConfigurationRepository, _storeRatingConfigurationRepository.GetCustomizationParametersForHistorical(customId));
                                break;
                            }
                        }
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Delegate given to each KPI: returns the Achievement of the first ProductCategory whose
        /// Id text equals the requested id. Because the match is on text, Id="7" matches 7 but
        /// Id="07" does not; no match or an unparseable value gives null.
        /// </summary>
        private decimal? AchievementFunc(int productCategoryId, KeyPerformanceIndicator keyPerformanceIndicator)
        {
            decimal? result = null;

            // Element looks only at direct children, while the ProductCategory search below
            // reaches any depth.
            var productCategoriesElement = keyPerformanceIndicator.HistoricalKeyPerformanceIndicatorsElement.Element("ProductCategories");
            if (productCategoriesElement != null)
            {
                var productCategoryElement = productCategoriesElement.Descendants("ProductCategory").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == productCategoryId.ToString());
                if (productCategoryElement != null)
                {
                    var achievementStr = GetAttributeValue(productCategoryElement.Attribute("Achievement"));
                    if (decimal.TryParse(achievementStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var achievement))
                    {
                        result = achievement;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Delegate given to each KPI: lists every ProductCategory below its ProductCategories
        /// child as an id and achievement pair.
        /// </summary>
        private List<KpiProductCategory> SubCategories(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            var productCategories = new List<KpiProductCategory>();

            var productCategoriesElement = keyPerformanceIndicator.HistoricalKeyPerformanceIndicatorsElement.Element("ProductCategories");
            if (productCategoriesElement != null)
            {
                foreach (var productCategoryElement in productCategoriesElement.Descendants("ProductCategory"))
                {
                    var productCategoryIdStr = GetAttributeValue(productCategoryElement.Attribute("Id"));
                    var achievementStr = GetAttributeValue(productCategoryElement.Attribute("Achievement"));

                    // An entry is kept only when both values parse; for example Id="12" with
                    // Achievement="n/a" is dropped rather than added with a null value.
                    if (int.TryParse(productCategoryIdStr, out var productCategoryId) && decimal.TryParse(achievementStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var achievement))
                    {
                        productCategories.Add(new KpiProductCategory(productCategoryId, achievement));
                    }
                }
            }

            return productCategories;
        }

        /// <summary>
        /// Returns null when the KPI has no AvailableMacros child, and an empty dictionary when the
        /// child exists but holds no Macro elements.
        /// </summary>
        private Dictionary<string, string> GetMacrosFromKpi(XElement kpiElement)
        {
            Dictionary<string, string> result = null;

            var availableMacrosElement = kpiElement.Element("AvailableMacros");
            if (availableMacrosElement != null)
            {
                result = new Dictionary<string, string>();

                foreach (var macroElement in availableMacrosElement.Descendants("Macro"))
                {
                    result.Add(
                        GetAttributeValue(macroElement.Attribute("Name")),
                        GetAttributeValue(macroElement.Attribute("Value")));
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the attribute directly; a missing or non-integer ProductCategoryId gives null.
        /// </summary>
        private int? GetProductCategoryInternalIdFromKpi(XElement kpiElement)
        {
            int? result = null;
            var productCategoryIdAtt = kpiElement.Attribute("ProductCategoryId");
            if (productCategoryIdAtt != null && int.TryParse(productCategoryIdAtt.Value, out var productCategoryId))
            {
                result = productCategoryId;
            }

            return result;
        }

        /// <summary>
        /// Builds the category only when CheckIfExists confirms it; otherwise null is returned
        /// while the KPI still keeps the internal id.
        /// </summary>
        private ProductCategory GetProductCategoryFromKpi(int productCategoryInternalId)
        {
            ProductCategory result = null;

            if (ProductCategory.CheckIfExists(productCategoryInternalId))
            {
                result = new ProductCategory(productCategoryInternalId);
            }

            return result;
        }

        /// <summary>
        /// Takes the first PerfectStoreData element anywhere in the document and the first
        /// PerfectStore below it; requires _configurationDocument to be set by InitConfiguration.
        /// </summary>
        private XElement GetPerfectStoreElement()
        {
            XElement result = null;

            var perfectStoreDataElement = _configurationDocument.Descendants("PerfectStoreData").FirstOrDefault();
            if (perfectStoreDataElement != null)
            {
                result = perfectStoreDataElement.Descendants("PerfectStore").FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Starts from an empty list so callers can loop over the result even when no PerfectStore
        /// element exists.
        /// </summary>
        private IEnumerable<XElement> GetSalesDriverElements()
        {
            IEnumerable<XElement> result = new List<XElement>();

            var perfectStoreElement = GetPerfectStoreElement();
            if (perfectStoreElement != null)
            {
                result = GetAllElements(perfectStoreElement.Descendants("SalesDrivers"), "SalesDriver");
            }

            return result;
        }

        /// <summary>
        /// Parses the historical XML on the first call only; the nullable field marks whether
        /// validation has already run.
        /// </summary>
        private StoreRatingConfigurationAndCustomizationError InitConfiguration()
        {
            if (_storeRatingConfigurationAndCustomizationError == null)
            {
                // InitXmlDocument returning false is treated as a corrupted configuration or
                // customization.
                var hasConfigurationExceptions = !XmlConfigurationRepository.InitXmlDocument(StoreRating.HistoricalXmlData, out _configurationDocument);

                // The check runs after the out parameter has set _configurationDocument, so a
                // missing document can be detected.
                _storeRatingConfigurationAndCustomizationError = CheckConfigurationAndCustomizationValidation(hasConfigurationExceptions);
            }

            return _storeRatingConfigurationAndCustomizationError.Value;
        }

        /// <summary>
        /// Maps the parse outcome to an error code: a failed parse gives
        /// CorruptedConfigurationOrCustomization, a successful parse that left no document gives
        /// MissingConfiguration, and anything else gives EverythingOk.
        /// </summary>
        private StoreRatingConfigurationAndCustomizationError CheckConfigurationAndCustomizationValidation(bool corruptedConfigurationOrCustomization)
        {
            var result = StoreRatingConfigurationAndCustomizationError.EverythingOk;
            if (corruptedConfigurationOrCustomization)
            {
                result = StoreRatingConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }

            // A corruption result is never replaced by MissingConfiguration, because this check
            // only runs while the result is still EverythingOk.
            if (result == StoreRatingConfigurationAndCustomizationError.EverythingOk && _configurationDocument == null)
            {
                result = StoreRatingConfigurationAndCustomizationError.MissingConfiguration;
            }

            return result;
        }

        /// <summary>
        /// Passes element collection to the shared XML configuration repository so every lookup in
        /// this class uses the same rules.
        /// </summary>
        private IEnumerable<XElement> GetAllElements(IEnumerable<XElement> xElements, string nameElement)
        {
            return XmlConfigurationRepository.GetAllElements(xElements, nameElement);
        }

        /// <summary>
        /// All attribute reads except ProductCategoryId go through the shared repository's value
        /// extraction.
        /// </summary>
        private string GetAttributeValue(XAttribute attribute)
        {
            return XmlConfigurationRepository.GetAttributeValue(attribute);
        }
    }
}
