/*
 * Reads, recalculates and stores the store rating of one activity for one sales team. The
 * constructor picks a data source: a historical repository when the store rating carries
 * historical XML data, otherwise a configuration repository. Most getters delegate to that source.
 * The team's sales drivers are loaded once, lazily, and shared by the rating calculation, the
 * getters and the XML builder. Save checks the calculation permission and recalculates from the
 * current configuration. It then serializes the achievement data to XML and inserts, updates or
 * deletes the StoreRatingHistory row keyed by activity and sales team.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
    internal class StoreRatingRepository
    {
        #region Constants

        /// <summary>
        /// Adds the single history row for an activity and sales team pair. Save runs it only after
        /// the existence query found no row and only when the recalculated rating is not null.
        /// </summary>
        private const string InsertStoreRatingHistoryStatement = @"
         insert into StoreRatingHistory(
            APP_ID, 
            ST_ID, 
            SRH_StoreRating, 
            SRH_AchievementData)
         values (
            @activityId, 
            @salesTeamId, 
            @StoreRating, 
            @AchievementData)";

        /// <summary>
        /// Overwrites rating and achievement XML for the same activity and sales team key. Save
        /// uses it when a row exists and the new rating is not null.
        /// </summary>
        private const string UpdateStoreRatingHistoryStatement = @"
         update StoreRatingHistory  
            set SRH_StoreRating = @StoreRating, 
                SRH_AchievementData = @AchievementData
          where APP_ID = @activityId 
            and ST_ID = @salesTeamId";

        /// <summary>
        /// Removes the history row when one exists but the recalculation yields no rating. A null
        /// rating is therefore never stored; the row disappears instead.
        /// </summary>
        private const string DeleteStoreRatingHistoryStatement = @"
         delete from StoreRatingHistory  
          where APP_ID = @activityId 
            and ST_ID = @salesTeamId";

        /// <summary>
        /// Selects a constant so that only the presence of a row matters; Save just checks whether
        /// a reader came back.
        /// </summary>
        private const string ExistsStoreRatingHistoryStatement = @"
         select 1
           from StoreRatingHistory
          where StoreRatingHistory.APP_ID = @activityId 
            and StoreRatingHistory.ST_ID = @salesTeamId";

        #endregion

        #region Private Variables

        /// <summary>
        /// Chosen once in the constructor and used by the public getters. Save does not use it; it
        /// builds its own configuration repository so that stored values come from the current
        /// configuration.
        /// </summary>
        private readonly StoreRatingDataRepository _storeRatingDataRepository;
        /// <summary>
        /// These converters turn enum values into the text written as attributes of each
        /// KeyPerformanceIndicator element in the achievement XML.
        /// </summary>
        private readonly RecalculationKpiAchievementTypeToDbValueConverter _recalculationKpiAchievementTypeToDbValueConverter;
        private readonly AchievementTypeToDbValueConverter _achievementTypeToDbValueConverter;
        private readonly TargetOperatorToDbValueConverter _targetOperatorToDbValueConverter;
        private readonly KeyPerformanceIndicatorTypeToDbValueConverter _keyPerformanceIndicatorTypeToDbValueConverter;

        /// <summary>
        /// Summed KPI impact per sales driver internal id, filled by GetImpactValue. Entries are
        /// never removed, so a sum stays fixed for the life of this instance.
        /// </summary>
        private readonly Dictionary<int, decimal> _impactValues;

        private readonly StoreRating _storeRating;
        private readonly IStoreRatingFormater _storeRatingFormater;

        /// <summary>
        /// Defers the codelist query until the first rating, getter or save needs the drivers, and
        /// then reuses the same list.
        /// </summary>
        private readonly Lazy<List<SalesDriver>> _allActualSalesDrivers;

        /// <summary>
        /// Starts as the rating passed in and is returned unchanged for historical data; Save
        /// replaces it with the freshly calculated value.
        /// </summary>
        private decimal? _rating;

        #endregion

        #region Constructors

        internal StoreRatingRepository(StoreRating storeRating, decimal? rating, IStoreRatingFormater storeRatingFormater)
        {
            _storeRating = storeRating;
            _rating = rating;
            _storeRatingFormater = storeRatingFormater;

            _impactValues = new Dictionary<int, decimal>();

            // The delegate is not run here, so constructing the repository does not touch the
            // codelist.
            _allActualSalesDrivers = new Lazy<List<SalesDriver>>(GetAllActualSalesDrivers);

            // With historical XML present, the data comes from that snapshot instead of the live
            // configuration.
            if (storeRating.HistoricalXmlData != null)
            {
                _storeRatingDataRepository = new StoreRatingHistoricalDataRepository(storeRating, _storeRatingFormater);
            }
            else
            {
                _storeRatingDataRepository = new StoreRatingConfigurationRepository(storeRating, _storeRatingFormater);
            }

            _recalculationKpiAchievementTypeToDbValueConverter = new RecalculationKpiAchievementTypeToDbValueConverter();
            _achievementTypeToDbValueConverter = new AchievementTypeToDbValueConverter();
            _targetOperatorToDbValueConverter = new TargetOperatorToDbValueConverter();
            _keyPerformanceIndicatorTypeToDbValueConverter = new KeyPerformanceIndicatorTypeToDbValueConverter();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns null when the store rating has no activity id. With historical data the stored
        /// rating is returned without recalculation; otherwise the constructor chose the
        /// configuration repository, so the rating is computed live from all of the team's sales
        /// drivers.
        /// </summary>
        internal decimal? GetStoreRatingRating()
        {
            if (_storeRating.ActivityInternalId != null)
            {
                if (_storeRating.HistoricalXmlData != null)
                {
                    return _rating;
                }
                if (_storeRatingDataRepository is StoreRatingConfigurationRepository)
                {
                    var storeRatingConfigurationRepo = (StoreRatingConfigurationRepository)_storeRatingDataRepository;
                    return storeRatingConfigurationRepo.GetStoreRatingRating(_allActualSalesDrivers.Value);
                }
            }

            return null;
        }

        internal string GetStoreRatingDescription()
        {
            return _storeRatingDataRepository.GetStoreRatingDescription();
        }

        internal string GetStoreRatingNote()
        {
            return _storeRatingDataRepository.GetStoreRatingNote();
        }

        internal bool GetIsDefaultConfiguration()
        {
            return _storeRatingDataRepository.GetIsDefaultConfiguration();
        }

        /// <summary>
        /// The data source receives the full list of the team's drivers and decides which of them
        /// to return.
        /// </summary>
        internal List<SalesDriver> GetSalesDrivers()
        {
            return _storeRatingDataRepository.GetSalesDrivers(_allActualSalesDrivers.Value);
        }

        internal List<KeyPerformanceIndicator> GetKeyPerformanceIndicators(SalesDriver salesDriver)
        {
            return _storeRatingDataRepository.GetKeyPerformanceIndicators(salesDriver);
        }

        internal decimal? GetKpiAchievement(SalesDriver salesDriver)
        {
            return _storeRatingDataRepository.GetKpiAchievement(salesDriver);
        }

        /// <summary>
        /// Adds up the ImpactValue of every KPI of the driver and caches the sum under the driver's
        /// internal id. Example: KPIs with impacts 0.25 and 0.5 give 0.75; a second call for the
        /// same driver returns 0.75 from the cache without reading the KPIs again. A driver with no
        /// KPIs yields and caches 0.
        /// </summary>
        internal decimal GetImpactValue(SalesDriver salesDriver)
        {
            var impactValue = default(decimal);

            if (_impactValues.ContainsKey(salesDriver.SalesDriverInternalId))
            {
                impactValue = _impactValues[salesDriver.SalesDriverInternalId];
            }
            else
            {
                foreach (var keyPerformanceIndicator in GetKeyPerformanceIndicators(salesDriver))
                {
                    impactValue += keyPerformanceIndicator.ImpactValue;
                }

                _impactValues.Add(salesDriver.SalesDriverInternalId, impactValue);
            }

            return impactValue;
        }

        /// <summary>
        /// Does nothing unless the user holds the StoreRatingCalculation permission with Allow.
        /// Outcomes: no row and a rating inserts; no row and no rating writes nothing; a row and a
        /// rating updates; a row and no rating deletes.
        /// </summary>
        internal void Save()
        {
            if (IsStoreRatingCalculationAccess())
            {
                // A new configuration repository is built even when this instance reads historical
                // data, so the saved rating and XML reflect the current configuration. Assigning
                // _rating also changes what GetStoreRatingRating later returns for historical
                // data.
                var storeRatingConfigurationRepository = new StoreRatingConfigurationRepository(_storeRating, _storeRatingFormater);
                _rating = storeRatingConfigurationRepository.GetStoreRatingRating(_allActualSalesDrivers.Value);

                var exists = false;

                // A null reader means no matching row. The using block disposes the reader when
                // one was returned.
                using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsStoreRatingHistoryStatement, false,
                     new DbIntParameter("activityId", _storeRating.ActivityInternalId),
                     new DbIntParameter("salesTeamId", _storeRating.SalesTeam.SalesTeamInternalId)))
                {
                    exists = reader != null;
                }

                if (!exists)
                {
                    if (_rating != null)
                    {
                        // The XML is built only when there is a rating to store, because it walks
                        // every sales driver and KPI.
                        var achievementData = GetAchievementData(storeRatingConfigurationRepository);

                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertStoreRatingHistoryStatement, false,
                            new DbIntParameter("activityId", _storeRating.ActivityInternalId),
                            new DbIntParameter("salesTeamId", _storeRating.SalesTeam.SalesTeamInternalId),

                            new DbDecimalParameter("StoreRating", _rating.Value),
                            new DbStringParameter("AchievementData", achievementData, true));
                    }
                }
                else
                {
                    if (_rating != null)
                    {
                        var achievementData = GetAchievementData(storeRatingConfigurationRepository);

                        DatabaseContext.Current.Database.ExecuteNonQuery(UpdateStoreRatingHistoryStatement, false,
                            new DbDecimalParameter("StoreRating", _rating.Value),
                            new DbStringParameter("AchievementData", achievementData, true),
                            new DbIntParameter("activityId", _storeRating.ActivityInternalId),
                            new DbIntParameter("salesTeamId", _storeRating.SalesTeam.SalesTeamInternalId));
                    }
                    else
                    {
                        DatabaseContext.Current.Database.ExecuteNonQuery(DeleteStoreRatingHistoryStatement, false,
                            new DbIntParameter("activityId", _storeRating.ActivityInternalId),
                            new DbIntParameter("salesTeamId", _storeRating.SalesTeam.SalesTeamInternalId));
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false when the user has no security role, when the role lacks the
        /// StoreRatingCalculation permission, or when that permission's access level is anything
        /// but Allow.
        /// </summary>
        private bool IsStoreRatingCalculationAccess()
        {
            var accessLevel = false;

            var securityRole = _storeRating.User.SecurityRole;
            if (securityRole != null)
            {
                var securityPermissionCollection = securityRole.SecurityPermissions;
                // The permission collection is loaded first so that the lookup below searches
                // populated items.
                securityPermissionCollection.LoadItems();

                var securityPermission = securityPermissionCollection.GetSecurityPermission(SecurityPermissionId.StoreRatingCalculation);
                accessLevel = securityPermission != null && securityPermission.AccessLevel.Equals(SecurityPermissionAccessLevel.Allow);
            }

            return accessLevel;
        }

        /// <summary>
        /// Builds the achievement snapshot for the history row. The nesting is PerfectStoreData
        /// with version 1.1, then PerfectStore carrying Name, Note and Default, then SalesDrivers.
        /// Each SalesDriver holds its KeyPerformanceIndicators, and each KPI element holds optional
        /// macros, extended data, product categories and exceptions. Every sales driver of the team
        /// is written, not only the ones GetSalesDrivers returns.
        /// </summary>
        private string GetAchievementData(StoreRatingConfigurationRepository storeRatingConfigurationRepository)
        {
            var document = new XDocument(new XDeclaration("1.0", "UTF-8", null));
            var rootPerfectStoreDataElement = new XElement("PerfectStoreData", new XAttribute("version", "1.1"));
            document.Add(rootPerfectStoreDataElement);

            var perfectStoreElement = new XElement("PerfectStore");
            rootPerfectStoreDataElement.Add(perfectStoreElement);

            var name = storeRatingConfigurationRepository.GetStoreRatingDescription();
            // Name and Note are skipped when null, because an XAttribute cannot be created with a
            // null value.
            if (name != null)
            {
                perfectStoreElement.Add(new XAttribute("Name", name));
            }

            var storeRatingNote = storeRatingConfigurationRepository.GetStoreRatingNote();
            if (storeRatingNote != null)
            {
                perfectStoreElement.Add(new XAttribute("Note", storeRatingNote));
            }

            // Default is written as lowercase "true" or "false" text rather than relying on the
            // default boolean formatting.
            perfectStoreElement.Add(new XAttribute("Default", storeRatingConfigurationRepository.GetIsDefaultConfiguration() ? "true" : "false"));

            var salesDriversElement = new XElement("SalesDrivers");
            perfectStoreElement.Add(salesDriversElement);

            foreach (var salesDriver in _allActualSalesDrivers.Value)
            {
                var kpiAchievement = storeRatingConfigurationRepository.GetKpiAchievement(salesDriver);

                var salesDriverElement = new XElement("SalesDriver",
                    new XAttribute("Id", salesDriver.SalesDriverInternalId),
                    new XAttribute("Description", salesDriver.Description));

                if (kpiAchievement != null)
                {
                    // Formatting with the invariant culture keeps a dot as decimal separator
                    // regardless of the server culture, with exactly four decimals.
                    salesDriverElement.Add(new XAttribute("KpiAchievement", kpiAchievement.Value.ToString("0.0000", CultureInfo.InvariantCulture)));
                }

                salesDriversElement.Add(salesDriverElement);

                var keyPerformanceIndicators = storeRatingConfigurationRepository.GetKeyPerformanceIndicators(salesDriver);
                // A driver without KPIs gets no KeyPerformanceIndicators child at all.
                if (keyPerformanceIndicators.Count > 0)
                {
                    var keyPerformanceIndicatorsElement = new XElement("KeyPerformanceIndicators");
                    salesDriverElement.Add(keyPerformanceIndicatorsElement);

                    foreach (var kpi in keyPerformanceIndicators)
                    {
                        XAttribute typeAttribute;
                        XAttribute valueAttribute;

                        // A custom KPI is identified by its CustomId in an Id attribute with Type
                        // "Custom". A built-in KPI stores its converted type in a Value attribute
                        // with Type "BuiltIn".
                        if (kpi.Type.Equals(KeyPerformanceIndicatorType.Custom))
                        {
                            typeAttribute = new XAttribute("Id", kpi.CustomId);
                            valueAttribute = new XAttribute("Type", "Custom");
                        }
                        else
                        {
                            typeAttribute = new XAttribute("Value", _keyPerformanceIndicatorTypeToDbValueConverter.Convert(kpi.Type));
                            valueAttribute = new XAttribute("Type", "BuiltIn");
                        }

                        // Mandatory attributes are written for every KPI. Decimal values go
                        // through RoundDecimalToString so they always carry four decimals.
                        var kpiElement = new XElement("KeyPerformanceIndicator",
                            valueAttribute,
                            typeAttribute,
                            new XAttribute("FullyAchieved", kpi.TargetIsFullyAchieved ? "true" : "false"),
                            new XAttribute("AchievementType", _achievementTypeToDbValueConverter.Convert(kpi.AchievementType)),
                            new XAttribute("ImpactValue", RoundDecimalToString(kpi.ImpactValue)),
                            new XAttribute("RecalculationKpiAchievementType", _recalculationKpiAchievementTypeToDbValueConverter.Convert(kpi.RecalculationKpiAchievementType)),
                            new XAttribute("Operator", _targetOperatorToDbValueConverter.Convert(kpi.TargetOperator)),
                            new XAttribute("TargetValue", RoundDecimalToString(kpi.TargetValue)),
                            new XAttribute("Label", kpi.Label));

                        // The optional attributes below are added only when their value is
                        // present, so readers must treat their absence as null.
                        if (kpi.ProductCategoryInternalId != null)
                        {
                            kpiElement.Add(new XAttribute("ProductCategoryId", kpi.ProductCategoryInternalId.Value));
                        }

                        if (kpi.Achievement != null)
                        {
                            kpiElement.Add(new XAttribute("Achievement", RoundDecimalToString(kpi.Achievement.Value)));
                        }

                        if (kpi.KpiAchievement != null)
                        {
                            kpiElement.Add(new XAttribute("KpiAchievement", RoundDecimalToString(kpi.KpiAchievement.Value)));
                        }

                        if (kpi.Note != null)
                        {
                            kpiElement.Add(new XAttribute("Note", kpi.Note));
                        }

                        // A non-null but empty macro dictionary still produces an empty
                        // AvailableMacros element. A macro with a null value keeps its Name and
                        // omits Value.
                        if (kpi.AvailableMacros != null)
                        {
                            var availableMacrosElement = new XElement("AvailableMacros");
                            foreach (var keyValuePair in kpi.AvailableMacros)
                            {
                                var availableMacroElement = new XElement("Macro");
                                availableMacroElement.Add(new XAttribute("Name", keyValuePair.Key));
                                if (keyValuePair.Value != null)
                                {
                                    availableMacroElement.Add(new XAttribute("Value", keyValuePair.Value));
                                }

                                availableMacrosElement.Add(availableMacroElement);
                            }

                            kpiElement.Add(availableMacrosElement);
                        }

                        // Each extended data row becomes a Row element whose attribute names are
                        // the dictionary keys. Keys must therefore be valid XML names, and null
                        // values are left out. No ExtendedData element is added when the
                        // calculation returns null or no rows.
                        if (kpi.CustomId != null)
                        {
                            var customKpis = storeRatingConfigurationRepository.CalculateExtendedData(kpi.CustomId)?.ToList();
                            if (customKpis != null && customKpis.Any())
                            {
                                var extendedDataElement = new XElement("ExtendedData");
                                foreach (Dictionary<string, string> customKpi in customKpis)
                                {
                                    var rowElement = new XElement("Row");
                                    foreach (KeyValuePair<string, string> keyValuePair in customKpi)
                                    {
                                        if (keyValuePair.Value != null)
                                        {
                                            var rowElementAttribute = new XAttribute(keyValuePair.Key, keyValuePair.Value);
                                            rowElement.Add(rowElementAttribute);
                                        }
                                    }

                                    extendedDataElement.Add(rowElement);
                                }

                                kpiElement.Add(extendedDataElement);
                            }
                        }

                        // Product categories are written only when recalculation per category is
                        // allowed. Categories without an achievement are skipped, but the
                        // ProductCategories element is still added if every category was skipped.
                        if (kpi.AllowedRecalculateProductCategories)
                        {
                            var productCategory = kpi.GetSubProductCategories();
                            if (productCategory != null && productCategory.Any())
                            {
                                var productCategoriesElement = new XElement("ProductCategories");

                                foreach (var productCategoryElement in productCategory)
                                {
                                    var achievementItem = productCategoryElement.GetAchievement();
                                    if (achievementItem != null)
                                    {
                                        var productCategoryNode = new XElement("ProductCategory");
                                        var productCategoryIdAttribute = new XAttribute("Id", productCategoryElement.ProductCategoryInternalId);
                                        var productCategoryAchievementAttribute = new XAttribute("Achievement", RoundDecimalToString(achievementItem.Value));

                                        productCategoryNode.Add(productCategoryIdAttribute);
                                        productCategoryNode.Add(productCategoryAchievementAttribute);

                                        productCategoriesElement.Add(productCategoryNode);
                                    }
                                }

                                kpiElement.Add(productCategoriesElement);
                            }
                        }

                        // Exceptions are written only when the KPI has exception data; its shape
                        // depends on the exception type.
                        var kpiException = kpi.GetKpiException();
                        if (kpiException != null)
                        {
                            var exceptionElement = CreateExceptionsElement(kpiException);
                            kpiElement.Add(exceptionElement);
                        }

                        keyPerformanceIndicatorsElement.Add(kpiElement);
                    }
                }
            }

            // XDocument.ToString omits the XML declaration, so it is prepended by hand and
            // separated from the body by a carriage return.
            return document.Declaration + "\r" + document;
        }

        /// <summary>
        /// Maps the exception data type to an ExceptionType attribute plus one Exception child per
        /// item. Custom variants reuse the built-in ExceptionType names Product, ProductWithValue
        /// and Location, and add a Label attribute. Each cast assumes ExceptionDataType matches the
        /// runtime class, otherwise it throws InvalidCastException. A type not listed yields an
        /// empty Exceptions element.
        /// </summary>
        private XElement CreateExceptionsElement(KpiExceptionData kpiException)
        {
            var exceptionElement = new XElement("Exceptions");

            switch (kpiException.ExceptionDataType)
            {
                case KpiExceptionDataType.ProductExceptionData:
                    var productException = (KpiProductException)kpiException;
                    exceptionElement.Add(new XAttribute("ExceptionType", "Product"));

                    foreach (var product in productException.Products)
                    {
                        var productElement = new XElement("Exception");
                        productElement.Add(new XAttribute("Id", product.ProductInternalId));

                        exceptionElement.Add(productElement);
                    }

                    break;

                case KpiExceptionDataType.ProductWithValueExceptionData:
                    var productWithValueException = (KpiProductWithValueException)kpiException;
                    exceptionElement.Add(new XAttribute("ExceptionType", "ProductWithValue"));

                    // Each Exception child carries the product id and the paired value from the
                    // tuple's second item.
                    foreach (var productWithValue in productWithValueException.ProductsWithValue)
                    {
                        var productElement = new XElement("Exception");
                        productElement.Add(new XAttribute("Id", productWithValue.Item1.ProductInternalId));
                        productElement.Add(new XAttribute("Value", productWithValue.Item2));

                        exceptionElement.Add(productElement);
                    }

                    break;

                case KpiExceptionDataType.LocationExceptionData:
                    var locationException = (KpiLocationsException)kpiException;
                    exceptionElement.Add(new XAttribute("ExceptionType", "Location"));

                    foreach (var location in locationException.Locations)
                    {
                        var locationElement = new XElement("Exception");
                        // Reading .Value on the nullable location id throws if a listed location
                        // has no internal id.
                        locationElement.Add(new XAttribute("Id", location.LocationInternalId.Value));

                        exceptionElement.Add(locationElement);
                    }

                    break;

                case KpiExceptionDataType.CustomProductExceptionData:

                    var customProductException = (CustomKpiProductException)kpiException;

                    exceptionElement.Add(new XAttribute("ExceptionType", "Product"));
                    exceptionElement.Add(new XAttribute("Label", customProductException.Label));

                    foreach (var product in customProductException.Products)
                    {
                        var productElement = new XElement("Exception");
                        productElement.Add(new XAttribute("Id", product.ProductInternalId));
                        
                        exceptionElement.Add(productElement);
                    }

                    break;

                case KpiExceptionDataType.CustomProductWithValueExceptionData:
                    var customproductWithValueException = (CustomKpiProductWithValueException)kpiException;

                    exceptionElement.Add(new XAttribute("ExceptionType", "ProductWithValue"));
                    exceptionElement.Add(new XAttribute("Label", customproductWithValueException.Label));

                    // Value and Target are omitted when null, empty or whitespace, while
                    // FormattedValue is always written.
                    foreach (var productWithValue in customproductWithValueException.Products)
                    {
                        var productElement = new XElement("Exception");
                        productElement.Add(new XAttribute("Id", productWithValue.Item1.ProductInternalId));

                        if (!string.IsNullOrWhiteSpace(productWithValue.Item2.OriginalValue))
                        {
                            productElement.Add(new XAttribute("Value", productWithValue.Item2.OriginalValue));
                        }

                        if (!string.IsNullOrWhiteSpace(productWithValue.Item2.TargetValue))
                        {
                            productElement.Add(new XAttribute("Target", productWithValue.Item2.TargetValue));
                        }

                        productElement.Add(new XAttribute("FormattedValue", productWithValue.Item2.Value));

                        exceptionElement.Add(productElement);
                    }

                    break;

                case KpiExceptionDataType.CustomLocationExceptionData:
                    var customlocationException = (CustomKpiLocationException)kpiException;
                    exceptionElement.Add(new XAttribute("ExceptionType", "Location"));
                    exceptionElement.Add(new XAttribute("Label", customlocationException.Label));

                    foreach (var location in customlocationException.Locations)
                    {
                        var locationElement = new XElement("Exception");
                        locationElement.Add(new XAttribute("Id", location.LocationInternalId.Value));

                        exceptionElement.Add(locationElement);
                    }

                    break;

                case KpiExceptionDataType.CustomOtherExceptionData:
                    var customOtherException = (CustomKpiOtherException)kpiException;
                    exceptionElement.Add(new XAttribute("ExceptionType", "Other"));
                    exceptionElement.Add(new XAttribute("Label", customOtherException.Label));

                    // Other items have no id, so each Exception child stores only the item's text
                    // as its Label.
                    foreach (var otherItem in customOtherException.OthersItems)
                    {
                        var otherElement = new XElement("Exception");
                        otherElement.Add(new XAttribute("Label", otherItem));

                        exceptionElement.Add(otherElement);
                    }

                    break;

                case KpiExceptionDataType.CustomGenInfoExceptionData:
                    var customGenInfoException = (CustomKpiGenInfoException)kpiException;
                    exceptionElement.Add(new XAttribute("ExceptionType", "GenInfo"));
                    exceptionElement.Add(new XAttribute("Label", customGenInfoException.Label));

                    foreach (var genInfo in customGenInfoException.GenInfos)
                    {
                        var genInfoElement = new XElement("Exception");
                        // General info exceptions are identified by name in a Type attribute
                        // rather than by an Id.
                        genInfoElement.Add(new XAttribute("Type", genInfo.Name));

                        exceptionElement.Add(genInfoElement);
                    }

                    break;

                case KpiExceptionDataType.CustomGenInfoWithValueExceptionData:
                    var customGenInfoWithValueException = (CustomKpiGenInfoWithValueException)kpiException;
                    exceptionElement.Add(new XAttribute("ExceptionType", "GenInfoWithValue"));
                    exceptionElement.Add(new XAttribute("Label", customGenInfoWithValueException.Label));

                    foreach (var genInfo in customGenInfoWithValueException.GenInfos)
                    {
                        var genInfoElement = new XElement("Exception");
                        genInfoElement.Add(new XAttribute("Type", genInfo.Item1.Name));
                        // Unlike the custom product case, only null is filtered here, so empty or
                        // whitespace values are still written.
                        if (genInfo.Item2.OriginalValue != null)
                        {
                            genInfoElement.Add(new XAttribute("Value", genInfo.Item2.OriginalValue));
                        }

                        if (genInfo.Item2.TargetValue != null)
                        {
                            genInfoElement.Add(new XAttribute("Target", genInfo.Item2.TargetValue));
                        }
                        genInfoElement.Add(new XAttribute("FormattedValue", genInfo.Item2.Value));

                        exceptionElement.Add(genInfoElement);
                    }

                    break;
            }

            return exceptionElement;
        }

        /// <summary>
        /// Rounds to four decimals with Math.Round's default banker's rounding, then pads to four
        /// digits. Example: 0.12345 becomes 0.1234 and 2.5 becomes "2.5000".
        /// </summary>
        private string RoundDecimalToString(decimal value)
        {
            return Math.Round(value, 4).ToString("0.0000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Loads the sales-driver codelist filtered to the store rating's sales team. Each item
        /// becomes a SalesDriver with the item's internal id and its Value as description, in the
        /// order the collection yields them. Runs only through the lazy field, so at most once per
        /// instance.
        /// </summary>
        private List<SalesDriver> GetAllActualSalesDrivers()
        {
            var salesDrivers = new List<SalesDriver>();

            var salesDriversCodelistItems = new CodelistItemCollection(CodelistItemId.SalesDriver);
            var collectionFilter = new CodelistItemCollectionFilterBuilder();
            collectionFilter.FilterCodelistItemForSalesTeams(new[] { _storeRating.SalesTeam });

            salesDriversCodelistItems.LoadItems(collectionFilter);
            foreach (CodelistItem codelistItem in salesDriversCodelistItems)
            {
                int salesDriversInternalId = codelistItem.CodelistItemInternalId;
                string description = codelistItem.Value;

                salesDrivers.Add(new SalesDriver(_storeRating, salesDriversInternalId, description));
            }

            return salesDrivers;
        }

        #endregion
    }
}
