/*
 * Reads the perfect-store settings XML, the rating definition stored on the matching store group
 * and the customization XML, pairs their KPI elements, and turns each pair into a
 * KeyPerformanceIndicator whose achievement feeds per-sales-driver scores and an overall store
 * rating. InitConfiguration runs once per instance before either configuration document is read,
 * and swaps in two embedded default documents when configuration is missing or corrupted. Built-in
 * KPIs are measured by CalculateKeyPerformaceIndicatorRepository, while custom KPIs run SQL from
 * the customization document, whose failures are only logged. KPI lists, driver achievements and
 * the rating are cached per instance, and required facings sit in a static cache until ClearCache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;
using Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors;
using Ixritec.BusinessLayer.StoreRatings.Repository;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
    /// <summary>
    /// Bound to one StoreRating. StoreRating, StoreRatingFormater and the KeyPerformanceIndicators
    /// and SalesDriverKpiAchievements dictionaries, both keyed by SalesDriverInternalId, are
    /// inherited. The class passes itself to the custom exception collectors it creates.
    /// </summary>
    internal class StoreRatingConfigurationRepository : StoreRatingDataRepository
    {
        #region private

        #region Events

        #region AchievementFuncs

        /// <summary>
        /// Adapts the custom-KPI SQL to the achievementFunc shape passed to the
        /// KeyPerformanceIndicator constructor. The product category id comes from the caller,
        /// while the SQL parameters and extra parameters come from the KPI itself. It returns null
        /// when the KPI has no SQL, there is no activity, or the query fails.
        /// </summary>
        private decimal? CustomAchievementFunc(int productCategoryId, KeyPerformanceIndicator keyPerformanceIndicator)
        {
            return CalculateCustomAchievement(productCategoryId, keyPerformanceIndicator.CustomXmlConfigurationSqlParameters, keyPerformanceIndicator.AdditionalParameters);
        }

        #endregion

        #region SubCategories

        /// <summary>
        /// Each of these SubCategories methods is handed to KeyPerformanceIndicator as its
        /// subCategories delegate and forwards to the matching category query of the calculator.
        /// Locations and custom KPIs get no such delegate.
        /// </summary>
        private List<KpiProductCategory> DistributionSubCategories(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            return _calculateKeyPerformaceIndicatorRepository.GetDistributionCategories(keyPerformanceIndicator);
        }

        private List<KpiProductCategory> OutOfStockSubCategories(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            return _calculateKeyPerformaceIndicatorRepository.GetOutOfStockCategories(keyPerformanceIndicator);
        }

        private List<KpiProductCategory> ShareOfShelfSubCategories(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            return _calculateKeyPerformaceIndicatorRepository.GetShareOfShelfCategories(keyPerformanceIndicator);
        }

        private List<KpiProductCategory> PowerProductsPresentOnShelfSubCategories(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            return _calculateKeyPerformaceIndicatorRepository.GetPowerProductsPresentOnShelfCategories(keyPerformanceIndicator);
        }

        private List<KpiProductCategory> FacingsOnShelfSubCategories(KeyPerformanceIndicator keyPerformanceIndicator)
        {
            return _calculateKeyPerformaceIndicatorRepository.GetFacingsCategories(keyPerformanceIndicator);
        }

        #endregion

        #endregion

        #region Public methods

        #region GenInfo Custom Methods

        /// <summary>
        /// Builds the macro values for a custom KPI. For each Macro under the KPI's AvailableMacros
        /// element, it runs that macro's SQL, with the AvailableMacros default statement as
        /// fallback, and stores the first row's SqlField value under the field name. It returns
        /// null when the KPI id or AvailableMacros is absent, and an empty dictionary when there
        /// are no Macro elements.
        /// </summary>
        private Dictionary<string, string> InitializeCustomKpiParameters(string customId, int? productCategoryInternalId)
        {
            Dictionary<string, string> kpiParameters = null;
            XElement xCustomKeyPerformanceIndicatorElement = GetCustomKeyPerformanceIndicatorElement(customId);
            if (xCustomKeyPerformanceIndicatorElement != null)
            {
                // SingleOrDefault throws InvalidOperationException if the KPI element contains
                // more than one AvailableMacros descendant.
                XElement xAvailableMacros = xCustomKeyPerformanceIndicatorElement.Descendants("AvailableMacros").SingleOrDefault();
                if (xAvailableMacros != null)
                {
                    kpiParameters = new Dictionary<string, string>();
                    string defaultSqlStatement = GetDefaultSqlStatement(xAvailableMacros);
                    foreach (XElement x in xAvailableMacros.Descendants("Macro"))
                    {
                        if (x != null)
                        {
                            // When no SQL parameters come back for a Macro, that macro is skipped
                            // instead of being added with a null value.
                            var exceptionConfigurationSqlParameters = GetCustomConfigurationSqlParameters(x, defaultSqlStatement);
                            if (exceptionConfigurationSqlParameters != null)
                            {
                                string value = null;
                                // additionalParameters is null here, so macro SQL sees only
                                // @ActivityInternalId, @SalesTeamInternalId and
                                // @ProductCategoryInternalId. A failed query yields null, and the
                                // macro is then stored with a null value.
                                using (var dbDataReaderRow = GetResultCustomSqlStatementAsDbDataReaderRow(exceptionConfigurationSqlParameters.Value.SqlStatement, productCategoryInternalId, null))
                                {
                                    if (dbDataReaderRow != null)
                                    {
                                        value = dbDataReaderRow.GetStringValue(exceptionConfigurationSqlParameters.Value.SqlField);
                                    }
                                }
                                // Add throws ArgumentException if two macros share the same
                                // SqlField, and nothing here catches it.
                                kpiParameters.Add(exceptionConfigurationSqlParameters.Value.SqlField, value);
                            }
                        }
                    }
                }
            }
            return kpiParameters;
        }

        #endregion

        #region SpecificK.P.I.(CustomKpi)

        /// <summary>
        /// Fills the custom-specific part of keyPerformanceIndicatorData from the
        /// CustomKeyPerformanceIndicator element whose Id equals customId, and returns whether that
        /// element exists. SetCustomData passes this result back so GetKeyPerformanceIndicator can
        /// drop the KPI. AdditionalParameters must already be set, because the value-based
        /// exception collectors receive it.
        /// </summary>
        private bool GetCustomXmlData(string customId, KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            // Reset first, so a missing custom element leaves the flag false instead of any
            // earlier value.
            keyPerformanceIndicatorData.AllowedRecalculateProductCategories = false;
            bool result = false;
            // The document-level default for CustomKeyPerformanceIndicators is passed as the
            // fallback statement to GetCustomConfigurationSqlParameters. It is null when no
            // customization document is loaded.
            string defaultSqlStatement = GetDefaultSqlStatement("CustomKeyPerformanceIndicators");
            XElement xCustomKeyPerformanceIndicatorElement = GetCustomKeyPerformanceIndicatorElement(customId);
            if (xCustomKeyPerformanceIndicatorElement != null)
            {
                keyPerformanceIndicatorData.AllowedRecalculateProductCategories = GetAllowedRecalculateProductCategories(xCustomKeyPerformanceIndicatorElement);
                // Stored on the data so that CustomAchievementFunc can rerun the same SQL later
                // with a different product category id.
                keyPerformanceIndicatorData.CustomXmlConfigurationSqlParameters = GetCustomConfigurationSqlParameters(xCustomKeyPerformanceIndicatorElement, defaultSqlStatement);
                string achievementType = GetAttributeValue(xCustomKeyPerformanceIndicatorElement.Attribute("AchievementType"));
                string targetOperator = GetAttributeValue(xCustomKeyPerformanceIndicatorElement.Attribute("Operator"));
                // When a converter yields null, the KPI defaults to Absolute achievement and the
                // GreaterThan operator.
                keyPerformanceIndicatorData.AchievementType = AchievementTypeToDbValueConverter.Convert(achievementType) ?? AchievementType.Absolute;
                keyPerformanceIndicatorData.TargetOperator = TargetOperatorToDbValueConverter.Convert(targetOperator) ?? TargetOperator.GreaterThan;
                XmlCustomizationExceptionParameters? exceptionParameters = GetXmlCustomizationExceptionParameters(xCustomKeyPerformanceIndicatorElement);
                if (exceptionParameters != null)
                {
                    KpiExceptionCollector kpiExceptionCollector = null;
                    // Only the first Exception element reaches this point. The Type text picks the
                    // collector. An unlisted Type leaves the collector null, and Location also
                    // yields null when the StoreRating has no CustomerActivity.
                    switch (exceptionParameters.Value.Type)
                    {
                        case "Product":
                            kpiExceptionCollector = new CustomProductKpiExceptionCollector(this, exceptionParameters.Value);
                            break;
                        case "ProductWithValue":
                            kpiExceptionCollector = new CustomProductWithValueKpiExceptionCollector(this, exceptionParameters.Value, keyPerformanceIndicatorData.AdditionalParameters);
                            break;
                        case "GenInfo":
                            kpiExceptionCollector = new CustomGenInfoKpiExceptionCollector(this, exceptionParameters.Value);
                            break;
                        case "GenInfoWithValue":
                            kpiExceptionCollector = new CustomGenInfoWithValueKpiExceptionCollector(this, exceptionParameters.Value, keyPerformanceIndicatorData.AdditionalParameters);
                            break;
                        case "Location":
                            if (StoreRating.CustomerActivity != null)
                            {
                                kpiExceptionCollector = new CustomLocationKpiExceptionCollector(this, exceptionParameters.Value, StoreRating.Customer, StoreRating.CustomerActivity);
                            }
                            break;
                        case "Other":
                            kpiExceptionCollector = new CustomOtherKpiExceptionCollector(this, exceptionParameters.Value);
                            break;
                    }
                    // Assigned even when null, so a custom KPI with an unmatched exception type
                    // ends up with no collector.
                    keyPerformanceIndicatorData.KpiExceptionCollector = kpiExceptionCollector;
                }
                // The result depends only on the custom element existing. A missing SQL or
                // exception section does not make the KPI invalid.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// True when the first CustomParameters descendant contains at least one ProductCategory
        /// descendant. Any further CustomParameters elements are not examined.
        /// </summary>
        private static bool GetAllowedRecalculateProductCategories(XElement customKeyPerformanceIndicatorElement)
        {
            bool result = false;
            XElement xCustomParameters = customKeyPerformanceIndicatorElement.Descendants("CustomParameters").FirstOrDefault();
            if (xCustomParameters != null)
            {
                result = xCustomParameters.Descendants("ProductCategory").FirstOrDefault() != null;
            }
            return result;
        }

        /// <summary>
        /// Reads the first Exception under the first Exceptions element into an
        /// XmlCustomizationExceptionParameters value, or returns null when either element is
        /// missing. Task actions come from Actions/TaskAction. Without an Actions element, a single
        /// Manual action is built from the TaskSubject and TaskNote found anywhere under the
        /// Exception.
        /// </summary>
        private XmlCustomizationExceptionParameters? GetXmlCustomizationExceptionParameters(XElement customKeyPerformanceIndicatorElement)
        {
            XmlCustomizationExceptionParameters? result = null;
            XElement xExceptions = customKeyPerformanceIndicatorElement.Descendants("Exceptions").FirstOrDefault();
            if (xExceptions != null)
            {
                XElement xException = xExceptions.Descendants("Exception").FirstOrDefault();
                if (xException != null)
                {
                    List<CustomKpiExceptionAction> customKpiExceptionActions = new List<CustomKpiExceptionAction>();
                    XmlCustomizationExceptionParameters xmlExceptionParameters = new XmlCustomizationExceptionParameters();
                    xmlExceptionParameters.Type = GetAttributeValue(xException.Attribute("Type"));
                    xmlExceptionParameters.SqlTargetField = GetAttributeValue(xException.Attribute("SQLTargetField"));
                    XElement xLabel = xException.Descendants("Label").FirstOrDefault();
                    if (xLabel != null)
                    {
                        xmlExceptionParameters.Label = XmlConfigurationRepository.GetLocalization(xLabel);
                    }
                    XElement xActions = xException.Descendants("Actions").FirstOrDefault();
                    if (xActions != null)
                    {
                        foreach (XElement x in xActions.Descendants("TaskAction"))
                        {
                            // CreationType, Priority and Type are read through .Value directly, so
                            // every TaskAction must carry all three attributes; a missing one
                            // throws NullReferenceException.
                            string creationType = x.Attribute("CreationType").Value;
                            string priority = x.Attribute("Priority").Value;
                            string type = x.Attribute("Type").Value;
                            string subject = null;
                            string note = null;
                            XElement xSubject = x.Descendants("TaskSubject").FirstOrDefault();
                            if (xSubject != null)
                            {
                                subject = XmlConfigurationRepository.GetLocalization(xSubject);
                            }
                            XElement xNote = x.Descendants("TaskNote").FirstOrDefault();
                            if (xNote != null)
                            {
                                note = XmlConfigurationRepository.GetLocalization(xNote);
                            }
                            // Any CreationType other than the exact text "Manual" becomes Automatic.
                            CustomKpiExceptionAction taskAction = new CustomKpiExceptionAction(creationType == CustomKpiExceptionActionCreationType.Manual.ToString() ? CustomKpiExceptionActionCreationType.Manual : CustomKpiExceptionActionCreationType.Automatic);
                            taskAction.Note = note;
                            taskAction.Subject = subject;
                            // Priority and Type must be integer text for Convert.ToInt32. Type is
                            // looked up as an item of the TaskType codelist, and Priority is cast
                            // straight to TaskPriority, so any integer is accepted.
                            taskAction.Priority = (TaskPriority?)Convert.ToInt32(priority);
                            taskAction.Type = CodelistItemCollection.GetCodelistItem(CodelistItemId.TaskType, Convert.ToInt32(type));
                            customKpiExceptionActions.Add(taskAction);
                        }
                    }
                    else
                    {
                        // Used when there is no Actions element: one Manual action whose Priority
                        // and Type stay unset.
                        CustomKpiExceptionAction taskAction = new CustomKpiExceptionAction(CustomKpiExceptionActionCreationType.Manual);
                        XElement xSubject = xException.Descendants("TaskSubject").FirstOrDefault();
                        if (xSubject != null)
                        {
                            taskAction.Subject = XmlConfigurationRepository.GetLocalization(xSubject);
                        }
                        XElement xNote = xException.Descendants("TaskNote").FirstOrDefault();
                        if (xNote != null)
                        {
                            taskAction.Note = XmlConfigurationRepository.GetLocalization(xNote);
                        }
                        customKpiExceptionActions.Add(taskAction);
                    }
                    xmlExceptionParameters.Actions = customKpiExceptionActions;
                    // No default statement is passed here, unlike for the KPI itself. When no
                    // parameters come back, SqlStatement and SqlField stay unset.
                    var exceptionConfigurationSqlParameters = GetCustomConfigurationSqlParameters(xException, null);
                    if (exceptionConfigurationSqlParameters != null)
                    {
                        xmlExceptionParameters.SqlStatement = exceptionConfigurationSqlParameters.Value.SqlStatement;
                        xmlExceptionParameters.SqlField = exceptionConfigurationSqlParameters.Value.SqlField;
                    }
                    // SQLValueField and ValueFieldMessage are read whether or not SQL parameters
                    // were found.
                    xmlExceptionParameters.SqlValueField = GetAttributeValue(xException.Attribute("SQLValueField"));
                    XElement xValueFieldMessage = xException.Descendants("ValueFieldMessage").FirstOrDefault();
                    if (xValueFieldMessage != null)
                    {
                        xmlExceptionParameters.ValueFieldMessage = XmlConfigurationRepository.GetLocalization(xValueFieldMessage);
                    }
                    result = xmlExceptionParameters;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the custom SQL and reads its first row's SqlField as a decimal. It returns null
        /// without touching the database when there are no SQL parameters or the StoreRating has no
        /// ActivityInternalId, and also returns null when the query helper gives back null.
        /// </summary>
        private decimal? CalculateCustomAchievement(int? productCategoryInternalId, XmlConfigurationSqlParameters? customConfigurationSqlParameters, List<DbParameter> additionalParameters)
        {
            decimal? achievement = null;
            if (customConfigurationSqlParameters != null)
            {
                if (StoreRating.ActivityInternalId != null)
                {
                    using (var dbDataReaderRow = GetResultCustomSqlStatementAsDbDataReaderRow(customConfigurationSqlParameters.Value.SqlStatement, productCategoryInternalId, additionalParameters))
                    {
                        if (dbDataReaderRow != null)
                        {
                            achievement = dbDataReaderRow.GetDecimalValue(customConfigurationSqlParameters.Value.SqlField);
                        }
                    }
                }
            }
            return achievement;
        }

        #endregion

        #region Result from extendical sql

        /// <summary>
        /// Runs sqlStatement and returns only its first row, or null when anything inside the try
        /// block throws. The three default parameters are bound first, and additionalParameters are
        /// appended after them. The caller disposes the returned row; both callers in this class do
        /// so with using.
        /// </summary>
        internal DbDataReaderRow GetResultCustomSqlStatementAsDbDataReaderRow(string sqlStatement, int? productCategoryInternalId, List<DbParameter> additionalParameters)
        {
            DbDataReaderRow dbDataReaderRow = null;
            try
            {
                // ListedProducts.InsertListedProducts and
                // RestrictedProducts.InsertRestrictedProducts run for the current customer and
                // sales team before every custom query. They sit inside the try, so a failure
                // there is logged like a SQL failure and the query is not run.
                ListedProducts.InsertListedProducts(StoreRating.Customer.CustomerInternalId, StoreRating.SalesTeam.SalesTeamInternalId);
                RestrictedProducts.InsertRestrictedProducts(StoreRating.Customer.CustomerInternalId, StoreRating.SalesTeam.SalesTeamInternalId);
                List<DbParameter> dbParameters = GetDefaultCustomDbParameters(productCategoryInternalId);
                if (additionalParameters != null)
                {
                    dbParameters.AddRange(additionalParameters);
                }
                dbDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(sqlStatement, true, dbParameters.ToArray());
            }
            catch (Exception ex)
            {
                // ignore exception from this particular sql, as it may be corrupted in different ways
                LogSqlWarning(ex);
            }
            return dbDataReaderRow;
        }
        /// <summary>
        /// Same preparation and error handling as the row variant, but it returns the whole reader.
        /// The caller must dispose it and must handle a null result after a logged failure.
        /// </summary>
        internal DbDataReader GetResultCustomSqlStatementAsDbDataReader(string sqlStatement, int? productCategoryInternalId, List<DbParameter> additionalParameters)
        {
            DbDataReader dbDataReader = null;
            try
            {
                ListedProducts.InsertListedProducts(StoreRating.Customer.CustomerInternalId, StoreRating.SalesTeam.SalesTeamInternalId);
                RestrictedProducts.InsertRestrictedProducts(StoreRating.Customer.CustomerInternalId, StoreRating.SalesTeam.SalesTeamInternalId);
                List<DbParameter> dbParameters = GetDefaultCustomDbParameters(productCategoryInternalId);
                if (additionalParameters != null)
                {
                    dbParameters.AddRange(additionalParameters);
                }
                dbDataReader = DatabaseContext.Current.Database.ExecuteQuery(sqlStatement, true, dbParameters.ToArray());
            }
            catch (Exception ex)
            {
                // ignore exception from this particular sql, as it may be corrupted in different ways
                LogSqlWarning(ex);
            }
            return dbDataReader;
        }

        #endregion

        #region Extended data from extendical sql

        /// <summary>
        /// Runs the custom KPI's ExtendedDataSql and returns each row as a column-name-to-string
        /// map. It returns null when the KPI or its ExtendedDataSql element is absent or the
        /// StoreRating has no ActivityInternalId, and an empty list when the query yields no rows.
        /// </summary>
        internal IEnumerable<Dictionary<string, string>> CalculateExtendedData(string customId)
        {
            // SingleOrDefault throws if the KPI element has more than one ExtendedDataSql
            // descendant. The ?. chain turns a missing customization document or KPI into null.
            string extendedSql = GetCustomKeyPerformanceIndicatorElement(customId)?.Descendants("ExtendedDataSql").SingleOrDefault()?.Value;
            if (extendedSql != null && StoreRating.ActivityInternalId != null)
            {
                List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
                // Unlike GetResultCustomSqlStatementAsDbDataReader, this path skips the listed and
                // restricted product inserts, binds a null product category, and lets query
                // exceptions reach the caller.
                using (var dbDataReader = GetExtendedDataSqlStatementAsDbDataReader(extendedSql))
                {
                    foreach (var row in dbDataReader)
                    {
                        Dictionary<string, string> result = new Dictionary<string, string>();
                        foreach (string columnName in row.GetAllColumnNames())
                        {
                            // Indexer assignment means a repeated column name keeps its last value
                            // instead of throwing.
                            result[columnName] = row.GetStringValue(columnName);
                        }
                        results.Add(result);
                    }
                }
                return results;
            }
            return null;
        }
        
        #endregion

        #region Configuration

        /// <summary>
        /// Computes the overall store rating once per instance as an impact-weighted average of KPI
        /// achievements over all given sales drivers. The average is scaled by 100, capped at 100,
        /// then divided by 10 and rounded to four decimals. Later calls return the cached value
        /// whatever drivers they pass.
        /// </summary>
        internal decimal? GetStoreRatingRating(IEnumerable<SalesDriver> salesDrivers)
        {
            int rateTo100 = 100;
            // Example: one KPI with impact 60 and achievement 80 and another with impact 40 and
            // achievement 50 give 0.6*80 + 0.4*50 = 68 over a denominator of 100. That yields
            // 68/100*100 = 68, which stays under the cap, then 68/10 = 6.8.
            int totalResultDecimalNumberValue = 10;

            if (!_ratingLoaded)
            {
                InitConfiguration();
                StoreRatingCalculationMode calculationMode = _storeRatingGlobalConfigurationRepository.GetStoreRatingCalculationMode();
                decimal denominator = 0;
                foreach (var salesDriver in salesDrivers)
                {
                    // Uses the per-driver KPI cache, so KPIs already built for a driver are reused
                    // instead of being rebuilt.
                    foreach (var keyPerformanceIndicator in GetKeyPerformanceIndicators(salesDriver))
                    {
                        // CalculatedKpisOnly leaves KPIs without an achievement out of both the
                        // sum and the denominator. AllKpis counts them as 0 but keeps their impact
                        // in the denominator, which lowers the rating. Any other mode adds
                        // nothing, leaving _rating null.
                        if (calculationMode == StoreRatingCalculationMode.CalculatedKpisOnly && keyPerformanceIndicator.KpiAchievement != null)
                        {
                            // Each term is impact/100 times achievement. Dividing by the summed
                            // impact and multiplying by 100 afterwards cancels the /100, so the
                            // result is a true weighted average.
                            _rating = (_rating ?? 0) + (keyPerformanceIndicator.ImpactValue / 100 * keyPerformanceIndicator.KpiAchievement);
                            denominator += keyPerformanceIndicator.ImpactValue;
                        }
                        else if (calculationMode == StoreRatingCalculationMode.AllKpis)
                        {
                            _rating = (_rating ?? 0) + (keyPerformanceIndicator.ImpactValue / 100 * (keyPerformanceIndicator.KpiAchievement ?? 0));
                            denominator += keyPerformanceIndicator.ImpactValue;
                        }
                    }
                }
                if (_rating != null)
                {
                    // Decimal division by a zero denominator throws DivideByZeroException. It is
                    // swallowed, which leaves the undivided, uncapped sum in _rating before the
                    // /10 and rounding; with all impacts zero that sum is 0.
                    try
                    {
                        _rating = _rating / denominator * rateTo100;
                        _rating = Math.Min(_rating.Value, 100);
                    }
                    catch (DivideByZeroException) { }
                    _rating = _rating / totalResultDecimalNumberValue;
                    // The /10 happens after the cap, so a capped rating of 100 ends up as 10.
                    _rating = Math.Round(_rating ?? 0, 4);
                }
                // Set even when _rating stays null, so a null rating is cached as well.
                _ratingLoaded = true;
            }
            return _rating;
        }

        #region Localization

        /// <summary>
        /// Name and note are filled by InitConfiguration from the store-group row, or reset to null
        /// when the embedded defaults are swapped in.
        /// </summary>
        internal override string GetStoreRatingDescription()
        {
            InitConfiguration();
            return _storeRatingName;
        }

        internal override string GetStoreRatingNote()
        {
            InitConfiguration();
            return _storeRatingNote;
        }

        /// <summary>
        /// True either when the matched store group is the GenericCustomers group or when
        /// InitConfiguration fell back to the embedded defaults.
        /// </summary>
        internal override bool GetIsDefaultConfiguration()
        {
            InitConfiguration();
            return _isDefaultConfiguration;
        }

        #endregion

        #region Results

        /// <summary>
        /// Returns the impact-weighted achievement of one sales driver and caches it by
        /// SalesDriverInternalId, including a null result. It follows the same mode rules as
        /// GetStoreRatingRating but neither caps at 100 nor divides by 10. Example: impacts 30 and
        /// 20 with achievements 100 and 50 give 30 + 10 = 40 over 50, so 40/50*100 = 80.
        /// </summary>
        internal override decimal? GetKpiAchievement(SalesDriver salesDriver)
        {
            int rateTo100 = 100;
            decimal? kpiAchievement = null;
            if (SalesDriverKpiAchievements.ContainsKey(salesDriver.SalesDriverInternalId))
            {
                kpiAchievement = SalesDriverKpiAchievements[salesDriver.SalesDriverInternalId];
            }
            else
            {
                decimal denominator = 0;
                InitConfiguration();
                StoreRatingCalculationMode calculationMode = _storeRatingGlobalConfigurationRepository.GetStoreRatingCalculationMode();
                foreach (var keyPerformanceIndicator in GetKeyPerformanceIndicators(salesDriver))
                {
                    if (calculationMode == StoreRatingCalculationMode.CalculatedKpisOnly && keyPerformanceIndicator.KpiAchievement != null)
                    {
                        kpiAchievement = (kpiAchievement ?? 0) + (keyPerformanceIndicator.ImpactValue / 100 * keyPerformanceIndicator.KpiAchievement);
                        denominator += keyPerformanceIndicator.ImpactValue;
                    }
                    else if (calculationMode == StoreRatingCalculationMode.AllKpis)
                    {
                        kpiAchievement = (kpiAchievement ?? 0) + (keyPerformanceIndicator.ImpactValue / 100 * (keyPerformanceIndicator.KpiAchievement ?? 0));
                        denominator += keyPerformanceIndicator.ImpactValue;
                    }
                }
                // A zero denominator, such as all impacts 0, leaves the raw weighted sum instead
                // of dividing.
                if (kpiAchievement != null && denominator != 0)
                {
                    kpiAchievement = kpiAchievement / denominator * rateTo100;
                }
                // The ContainsKey check above guarantees this key is new, so Add does not throw
                // here.
                SalesDriverKpiAchievements.Add(salesDriver.SalesDriverInternalId, kpiAchievement);
            }
            return kpiAchievement;
        }

        /// <summary>
        /// Builds and caches the KPIs belonging to one sales driver. Each paired
        /// settings/configuration element whose SalesDriver attribute parses to this driver's id
        /// becomes a KeyPerformanceIndicator, and pairs that yield null are dropped. The list is
        /// cached even when empty.
        /// </summary>
        internal override List<KeyPerformanceIndicator> GetKeyPerformanceIndicators(SalesDriver salesDriver)
        {
            List<KeyPerformanceIndicator> keyPerformanceIndicators;
            if (KeyPerformanceIndicators.ContainsKey(salesDriver.SalesDriverInternalId))
            {
                keyPerformanceIndicators = KeyPerformanceIndicators[salesDriver.SalesDriverInternalId];
            }
            else
            {
                keyPerformanceIndicators = new List<KeyPerformanceIndicator>();
                InitConfiguration();
                // The pairs come from GetAllKeyPerformanceIndicatorElements, which reads both
                // configuration documents, so InitConfiguration must run first.
                foreach (var keyPerformanceIndicatorElements in GetAllKeyPerformanceIndicatorElements())
                {
                    int salesDriverElementInternalId;
                    // The SalesDriver attribute is read from Item1, the settings element. Pairs
                    // with a missing or non-integer value match no driver.
                    if (Int32.TryParse(GetAttributeValue(keyPerformanceIndicatorElements.Item1.Attribute("SalesDriver")), out salesDriverElementInternalId) && salesDriverElementInternalId == salesDriver.SalesDriverInternalId)
                    {
                        // Building a KPI runs its achievement calculation immediately when an
                        // activity is set, so the first request for a driver does that work for
                        // every matching pair.
                        KeyPerformanceIndicator keyPerformanceIndicator = GetKeyPerformanceIndicator(keyPerformanceIndicatorElements.Item1, keyPerformanceIndicatorElements.Item2);
                        if (keyPerformanceIndicator != null)
                        {
                            keyPerformanceIndicators.Add(keyPerformanceIndicator);
                        }
                    }
                }
                KeyPerformanceIndicators.Add(salesDriver.SalesDriverInternalId, keyPerformanceIndicators);
            }
            return keyPerformanceIndicators;
        }

        #endregion

        #region Detail

        /// <summary>
        /// Reads exception parameters for a custom KPI with only the customization document loaded,
        /// without the store-group query. It returns default(XmlCustomizationExceptionParameters)
        /// when the KPI or its Exception element is missing.
        /// </summary>
        internal XmlCustomizationExceptionParameters GetCustomizationParametersForHistorical(string customId)
        {
            XmlCustomizationExceptionParameters exceptionParameters = default(XmlCustomizationExceptionParameters);
            // InitOnlyCustomization does not load the configuration documents; only the
            // customization document is read here.
            InitOnlyCustomization();
            XElement xCustomKeyPerformanceIndicatorElement = GetCustomKeyPerformanceIndicatorElement(customId);
            if (xCustomKeyPerformanceIndicatorElement != null)
            {
                XmlCustomizationExceptionParameters? customizationParameters = GetXmlCustomizationExceptionParameters(xCustomKeyPerformanceIndicatorElement);
                if (customizationParameters != null)
                {
                    exceptionParameters = customizationParameters.Value;
                }
            }
            return exceptionParameters;
        }

        /// <summary>
        /// Returns the given list unchanged; this repository does no filtering of sales drivers.
        /// </summary>
        internal override List<SalesDriver> GetSalesDrivers(List<SalesDriver> salesDrivers)
        {
            return salesDrivers;
        }

        /// <summary>
        /// Customization-only counterpart of the check in GetCustomXmlData. It returns false when
        /// the custom KPI id is not found.
        /// </summary>
        internal bool GetAllowedRecalculateProductCategoriesForHistorical(string customId)
        {
            bool allowedRecalculateProductCategories = false;
            InitOnlyCustomization();
            XElement xCustomKeyPerformanceIndicatorElement = GetCustomKeyPerformanceIndicatorElement(customId);
            if (xCustomKeyPerformanceIndicatorElement != null)
            {
                allowedRecalculateProductCategories = GetAllowedRecalculateProductCategories(xCustomKeyPerformanceIndicatorElement);
            }
            return allowedRecalculateProductCategories;
        }
        /// <summary>
        /// True for exactly the five built-in values that GetKeyPerformanceIndicator gives
        /// sub-category delegates to. Locations and any unknown value give false, so this list and
        /// that switch must change together.
        /// </summary>
        internal bool GetAllowedRecalculateProductCategoriesForBuildIn(string builtInAtributeValue)
        {
            bool allowedRecalculateProductCategories = false;
            switch (builtInAtributeValue)
            {
                // this moment this real drivers for multi category
                case "Distribution":
                case "OutOfStock":
                case "ShareOfShelf":
                case "PowerProductsPresentOnShelf":
                case "Facings":
                    allowedRecalculateProductCategories = true;
                    break;
                case "Locations":
                default:
                    allowedRecalculateProductCategories = false;
                    break;
            }
            return allowedRecalculateProductCategories;
        }
        #endregion

        #endregion

        #region Repository

        /// <summary>
        /// Only builds helpers here, with no document or database access. The two embedded defaults
        /// are wrapped in Lazy, so they load only if InitConfiguration needs the fallback, and then
        /// at most once per instance.
        /// </summary>
        internal StoreRatingConfigurationRepository(StoreRating storeRating, IStoreRatingFormater storeRatingFormater) : base(storeRating, storeRatingFormater)
        {
            _calculateKeyPerformaceIndicatorRepository = new CalculateKeyPerformaceIndicatorRepository(StoreRating);
            _defaultConfigurationDocument = new Lazy<XDocument>(() => { return XmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.StoreRatings.CommonHFEConfiguration.PerfectStoreCustomerKpiConfiguration.xml"); });
            _defaultRatingConfigurationDocument = new Lazy<XDocument>(() => { return XmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.StoreRatings.CommonHFEConfiguration.PerfectStoreDefConfiguration.xml"); });
            _storeRatingGlobalConfigurationRepository = new StoreRatingGlobalConfigurationRepository();
        }
        #endregion

        #region Cache

        /// <summary>
        /// Empties the static required-facings cache shared by every instance. Until this runs,
        /// facing requirements read earlier for a customer, sales team and category keep being
        /// returned.
        /// </summary>
        public static void ClearCache()
        {
            _genInfoFacingRequirementsCache.Clear();
        }

        #endregion

        #endregion

        #region Get methods

        #region Key Performance Indicators

        /// <summary>
        /// Static and keyed by customer, sales team and optional category, so it outlives each
        /// repository instance and is shared by all of them.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<int, int>> _genInfoFacingRequirementsCache = new Dictionary<string, Dictionary<int, int>>();

        /// <summary>
        /// Builds one KPI from a settings element (BuiltIn or Custom) and its matching
        /// configuration element. The KPI is null unless RecalculationKpiAchievementType converts,
        /// TargetValue parses as an invariant-culture decimal, the custom id resolves and Impact
        /// parses. The Set*Data calls run before the Impact check.
        /// </summary>
        private KeyPerformanceIndicator GetKeyPerformanceIndicator(XElement keySettingsPerformanceIndicatorElement, XElement keyPerformanceIndicatorElement)
        {
            KeyPerformanceIndicator keyPerformanceIndicator = null;
            KeyPerformanceIndicatorData keyPerformanceIndicatorData = new KeyPerformanceIndicatorData();
            bool customValid = true;
            Func<KeyPerformanceIndicator, List<KpiProductCategory>> subCategories = null;
            Func<int, KeyPerformanceIndicator, decimal?> achievementFunc = null;

            // The configuration element's Label wins; the settings element's Label is used when
            // that one is empty or whitespace. Note always comes from the settings element.
            string label = GetAttributeValue(keyPerformanceIndicatorElement.Attribute("Label"));
            if (string.IsNullOrWhiteSpace(label))
            {
                label = GetAttributeValue(keySettingsPerformanceIndicatorElement.Attribute("Label"));
            }
            keyPerformanceIndicatorData.Label = label;
            keyPerformanceIndicatorData.Note = GetAttributeValue(keySettingsPerformanceIndicatorElement.Attribute("Note"));
            string recalulationTargetAchievementType = GetAttributeValue(keyPerformanceIndicatorElement.Attribute("RecalculationKpiAchievementType"));
            string recalulationTargetOverAchievementType = GetAttributeValue(keyPerformanceIndicatorElement.Attribute("RecalculationKpiOverAchievementType"));
            string impact = GetAttributeValue(keyPerformanceIndicatorElement.Attribute("Impact"));
            string targetValue = GetAttributeValue(keyPerformanceIndicatorElement.Attribute("TargetValue"));
            RecalculationKpiAchievementType? recalculationKpiAchievementType = RecalculationKpiAchievementTypeToDbValueConverter.Convert(recalulationTargetAchievementType);
            RecalculationKpiOverAchievementType? recalulationKpiOverAchievementType = RecalculationKpiOverAchievementTypeToDbValueConverter.Convert(recalulationTargetOverAchievementType);
            decimal decimalTargetValue;
            if (recalculationKpiAchievementType != null && decimal.TryParse(targetValue, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalTargetValue))
            {
                keyPerformanceIndicatorData.RecalculationKpiAchievementType = recalculationKpiAchievementType.Value;
                // A missing over-achievement type becomes the enum's default value and does not
                // drop the KPI.
                keyPerformanceIndicatorData.RecalculationKpiOverAchievementType = recalulationKpiOverAchievementType.GetValueOrDefault();
                keyPerformanceIndicatorData.TargetValue = decimalTargetValue;
                // The levels come from the configuration element and are passed to every
                // calculator call.
                keyPerformanceIndicatorData.TargetLevelValues = GetTargetValues(keyPerformanceIndicatorElement);
                string productCategoryAttributeValue = GetAttributeValue(keyPerformanceIndicatorElement.Attribute("ProductCategory"));
                if (!String.IsNullOrWhiteSpace(productCategoryAttributeValue))
                {
                    // Int32.Parse throws on non-integer text, so a non-blank ProductCategory must
                    // be a valid integer. The id is set before the switch because the setters pass
                    // it to the calculator.
                    keyPerformanceIndicatorData.ProductCategoryInternalId = Int32.Parse(productCategoryAttributeValue);
                }
                // The settings element's name selects the kind. Any other name leaves the data
                // without a type, achievement function or sub-categories, while customValid stays
                // true.
                switch (keySettingsPerformanceIndicatorElement.Name.ToString())
                {
                    case "BuiltInKeyPerformanceIndicator":
                        // Value picks both the setter and the delegates. An unrecognised value
                        // falls through with none of them set.
                        var value = GetAttributeValue(keySettingsPerformanceIndicatorElement.Attribute("Value"));
                        switch (value)
                        {
                            case "Distribution":
                                SetDistributionData(keyPerformanceIndicatorData);
                                subCategories = DistributionSubCategories;
                                achievementFunc = _calculateKeyPerformaceIndicatorRepository.GetDistributionAchievement;
                                break;
                            case "OutOfStock":
                                SetOutOfStockData(keyPerformanceIndicatorData);
                                subCategories = OutOfStockSubCategories;
                                achievementFunc = _calculateKeyPerformaceIndicatorRepository.GetOutOfStockAchievement;
                                break;
                            case "ShareOfShelf":
                                SetShareOfShelfData(keyPerformanceIndicatorData);
                                subCategories = ShareOfShelfSubCategories;
                                achievementFunc = _calculateKeyPerformaceIndicatorRepository.GetShareOfShelfAchievement;
                                break;
                            case "PowerProductsPresentOnShelf":
                                SetPowerProductsPresentOnShelfData(keyPerformanceIndicatorData);
                                subCategories = PowerProductsPresentOnShelfSubCategories;
                                achievementFunc = _calculateKeyPerformaceIndicatorRepository.GetPowerProductsPresentOnShelfAchievement;
                                break;
                            // Locations sets no sub-category or achievement delegate, so
                            // KeyPerformanceIndicator receives null for both.
                            case "Locations":
                                SetLocationsData(keyPerformanceIndicatorData);
                                break;
                            case "Facings":
                                // RequiredFacings must be filled before SetFacingsData, which
                                // passes it to the calculator and to the facings exception
                                // collector.
                                keyPerformanceIndicatorData.RequiredFacings = GetRequiredFacingsElements(keyPerformanceIndicatorElement, keyPerformanceIndicatorData.ProductCategoryInternalId);
                                SetFacingsData(keyPerformanceIndicatorData);
                                subCategories = FacingsOnShelfSubCategories;
                                achievementFunc = _calculateKeyPerformaceIndicatorRepository.GetFacingsAchievement;
                                break;
                        }
                        // Computed from the Value text itself, so an unknown built-in value still
                        // produces a KPI with recalculation disabled.
                        keyPerformanceIndicatorData.AllowedRecalculateProductCategories = GetAllowedRecalculateProductCategoriesForBuildIn(value);
                        break;
                    case "CustomKeyPerformanceIndicator":
                        // CustomId and AdditionalParameters must be set before SetCustomData,
                        // which looks up the element by CustomId and uses AdditionalParameters for
                        // the achievement SQL and the value-based collectors.
                        keyPerformanceIndicatorData.CustomId = GetAttributeValue(keySettingsPerformanceIndicatorElement.Attribute("Id"));
                        keyPerformanceIndicatorData.AdditionalParameters = GetAdditionalParameters(keyPerformanceIndicatorElement);
                        customValid = SetCustomData(keyPerformanceIndicatorData);
                        // Custom KPIs get no sub-category delegate. Their achievement function
                        // reruns the KPI's SQL for a given category id.
                        achievementFunc = CustomAchievementFunc;
                        break;
                }
                if (keyPerformanceIndicatorData.ProductCategoryInternalId != null)
                {
                    // Becomes null when ProductCategory.CheckIfExists reports no such category,
                    // while ProductCategoryInternalId keeps the id.
                    keyPerformanceIndicatorData.ProductCategory = GetProductCategoryFromKpi((int)keyPerformanceIndicatorData.ProductCategoryInternalId);
                }
                decimal decimalImpactValue;
                // For built-in KPIs customValid is always true, so only a non-numeric Impact drops
                // them at this point.
                if (customValid && decimal.TryParse(impact, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalImpactValue))
                {
                    keyPerformanceIndicatorData.ImpactValue = decimalImpactValue;
                    keyPerformanceIndicator = new KeyPerformanceIndicator(keyPerformanceIndicatorData, StoreRatingFormater, null, subCategories, achievementFunc);
                }
            }
            return keyPerformanceIndicator;
        }

        /// <summary>
        /// Without an ActivityInternalId nothing is calculated, and KpiAchievement, Achievement and
        /// TargetIsFullyAchieved stay at their initial values. The display settings and the
        /// exception collector are set either way; the other built-in setters follow the same
        /// pattern.
        /// </summary>
        private void SetDistributionData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            if (StoreRating.ActivityInternalId != null)
            {
                keyPerformanceIndicatorData.TargetIsFullyAchieved = _calculateKeyPerformaceIndicatorRepository.GetDistribution(
                    keyPerformanceIndicatorData.RecalculationKpiAchievementType,
                    keyPerformanceIndicatorData.RecalculationKpiOverAchievementType,
                    keyPerformanceIndicatorData.TargetValue,
                    keyPerformanceIndicatorData.TargetLevelValues,
                    keyPerformanceIndicatorData.ProductCategoryInternalId,
                    out decimal? kpiAchievement,
                    out decimal? achievement);
                keyPerformanceIndicatorData.KpiAchievement = kpiAchievement;
                keyPerformanceIndicatorData.Achievement = achievement;
            }
            // These values are set even without an activity, so the KPI still carries its type,
            // operator and achievement kind.
            keyPerformanceIndicatorData.AchievementType = AchievementType.Percentage;
            keyPerformanceIndicatorData.TargetOperator = TargetOperator.GreaterThanOrEqual;
            keyPerformanceIndicatorData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.DistributionOfProducts;
            keyPerformanceIndicatorData.KpiExceptionCollector = new BuiltInDistributionKpiExceptionCollector(StoreRating);
        }

        private void SetOutOfStockData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            if (StoreRating.ActivityInternalId != null)
            {
                keyPerformanceIndicatorData.TargetIsFullyAchieved = _calculateKeyPerformaceIndicatorRepository.GetOutOfStock(
                    keyPerformanceIndicatorData.RecalculationKpiAchievementType,
                    keyPerformanceIndicatorData.RecalculationKpiOverAchievementType,
                    keyPerformanceIndicatorData.TargetValue,
                    keyPerformanceIndicatorData.TargetLevelValues,
                    keyPerformanceIndicatorData.ProductCategoryInternalId,
                    out decimal? kpiAchievement,
                    out decimal? achievement);
                keyPerformanceIndicatorData.KpiAchievement = kpiAchievement;
                keyPerformanceIndicatorData.Achievement = achievement;
            }
            keyPerformanceIndicatorData.AchievementType = AchievementType.Percentage;
            // Out of stock is the only built-in setter here that uses LessThanOrEqual.
            keyPerformanceIndicatorData.TargetOperator = TargetOperator.LessThanOrEqual;
            keyPerformanceIndicatorData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.OutOfStock;
            keyPerformanceIndicatorData.KpiExceptionCollector = new BuiltInOutOfStockKpiExceptionCollector(StoreRating);
        }

        private void SetShareOfShelfData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            if (StoreRating.ActivityInternalId != null)
            {
                keyPerformanceIndicatorData.TargetIsFullyAchieved = _calculateKeyPerformaceIndicatorRepository.GetShareOfShelf(
                    keyPerformanceIndicatorData.RecalculationKpiAchievementType,
                    keyPerformanceIndicatorData.RecalculationKpiOverAchievementType,
                    keyPerformanceIndicatorData.TargetValue,
                    keyPerformanceIndicatorData.TargetLevelValues,
                    keyPerformanceIndicatorData.ProductCategoryInternalId,
                    out decimal? kpiAchievement,
                    out decimal? achievement);
                keyPerformanceIndicatorData.KpiAchievement = kpiAchievement;
                keyPerformanceIndicatorData.Achievement = achievement;
            }
            keyPerformanceIndicatorData.AchievementType = AchievementType.Percentage;
            keyPerformanceIndicatorData.TargetOperator = TargetOperator.GreaterThanOrEqual;
            // No exception collector is assigned for share of shelf, so KpiExceptionCollector
            // keeps its initial value.
            keyPerformanceIndicatorData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.ShareOfShelf;
        }

        private void SetPowerProductsPresentOnShelfData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            if (StoreRating.ActivityInternalId != null)
            {
                keyPerformanceIndicatorData.TargetIsFullyAchieved = _calculateKeyPerformaceIndicatorRepository.GetPowerProductsPresentOnShelf(
                    keyPerformanceIndicatorData.RecalculationKpiAchievementType,
                    keyPerformanceIndicatorData.RecalculationKpiOverAchievementType,
                    keyPerformanceIndicatorData.TargetValue,
                    keyPerformanceIndicatorData.TargetLevelValues,
                    keyPerformanceIndicatorData.ProductCategoryInternalId,
                    out decimal? kpiAchievement,
                    out decimal? achievement);
                keyPerformanceIndicatorData.KpiAchievement = kpiAchievement;
                keyPerformanceIndicatorData.Achievement = achievement;
            }
            keyPerformanceIndicatorData.AchievementType = AchievementType.Percentage;
            keyPerformanceIndicatorData.TargetOperator = TargetOperator.GreaterThanOrEqual;
            keyPerformanceIndicatorData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.DistributionOfPowerProducts;
            keyPerformanceIndicatorData.KpiExceptionCollector = new BuiltInDistributionOfPowerProductsKpiExceptionCollector(StoreRating);
        }

        /// <summary>
        /// The locations calculation takes no product category, and its achievement type is
        /// Absolute rather than Percentage.
        /// </summary>
        private void SetLocationsData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            if (StoreRating.ActivityInternalId != null)
            {
                keyPerformanceIndicatorData.TargetIsFullyAchieved = _calculateKeyPerformaceIndicatorRepository.GetLocations(
                    keyPerformanceIndicatorData.RecalculationKpiAchievementType,
                    keyPerformanceIndicatorData.RecalculationKpiOverAchievementType,                        
                    keyPerformanceIndicatorData.TargetValue,
                    keyPerformanceIndicatorData.TargetLevelValues,
                    out decimal? kpiAchievement,
                    out decimal? achievement);
                keyPerformanceIndicatorData.KpiAchievement = kpiAchievement;
                keyPerformanceIndicatorData.Achievement = achievement;
            }
            keyPerformanceIndicatorData.AchievementType = AchievementType.Absolute;
            keyPerformanceIndicatorData.TargetOperator = TargetOperator.GreaterThanOrEqual;
            keyPerformanceIndicatorData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.SecondaryLocations;
            keyPerformanceIndicatorData.KpiExceptionCollector = new BuiltInLocationsKpiExceptionCollector(StoreRating);
        }

        private void SetFacingsData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            if (StoreRating.ActivityInternalId != null)
            {
                keyPerformanceIndicatorData.TargetIsFullyAchieved = _calculateKeyPerformaceIndicatorRepository.GetFacings(
                    keyPerformanceIndicatorData.RecalculationKpiAchievementType,
                    keyPerformanceIndicatorData.RecalculationKpiOverAchievementType,
                    keyPerformanceIndicatorData.TargetValue,
                    keyPerformanceIndicatorData.TargetLevelValues,
                    keyPerformanceIndicatorData.RequiredFacings,
                    keyPerformanceIndicatorData.ProductCategoryInternalId,
                    out decimal? kpiAchievement,
                    out decimal? achievement);
                keyPerformanceIndicatorData.KpiAchievement = kpiAchievement;
                keyPerformanceIndicatorData.Achievement = achievement;
            }
            keyPerformanceIndicatorData.AchievementType = AchievementType.Percentage;
            keyPerformanceIndicatorData.TargetOperator = TargetOperator.GreaterThanOrEqual;
            keyPerformanceIndicatorData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.ProductFacings;
            // The collector gets the same dictionary instance as the calculator, which is also the
            // instance held in the static facings cache.
            keyPerformanceIndicatorData.KpiExceptionCollector = new BuiltInProductFacingsKpiExceptionCollector(StoreRating, keyPerformanceIndicatorData.RequiredFacings);
        }

        /// <summary>
        /// The order of steps matters: GetCustomXmlData sets AchievementType, TargetOperator and
        /// the SQL parameters that CalculateCustomAchievement and GetCustom read next. The raw SQL
        /// value goes with operator, target and levels into GetCustom, which yields KpiAchievement
        /// and TargetIsFullyAchieved. It returns whether the custom element was found.
        /// </summary>
        private bool SetCustomData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            bool customValid = GetCustomXmlData(keyPerformanceIndicatorData.CustomId, keyPerformanceIndicatorData);
            // Achievement is null whenever there is no activity, because
            // CalculateCustomAchievement checks ActivityInternalId itself.
            keyPerformanceIndicatorData.Achievement = CalculateCustomAchievement(keyPerformanceIndicatorData.ProductCategoryInternalId, keyPerformanceIndicatorData.CustomXmlConfigurationSqlParameters, keyPerformanceIndicatorData.AdditionalParameters);
            if (StoreRating.ActivityInternalId != null)
            {
                keyPerformanceIndicatorData.TargetIsFullyAchieved = _calculateKeyPerformaceIndicatorRepository.GetCustom(
                    keyPerformanceIndicatorData.RecalculationKpiAchievementType,
                    keyPerformanceIndicatorData.RecalculationKpiOverAchievementType,
                    keyPerformanceIndicatorData.Achievement,
                    keyPerformanceIndicatorData.TargetOperator,
                    keyPerformanceIndicatorData.TargetValue,
                    keyPerformanceIndicatorData.TargetLevelValues,
                    keyPerformanceIndicatorData.AchievementType,
                    out decimal? kpiAchievement);
                keyPerformanceIndicatorData.KpiAchievement = kpiAchievement;
            }
            // Macro values are fetched apart from the achievement, with one query per Macro
            // element.
            keyPerformanceIndicatorData.AvailableMacros = InitializeCustomKpiParameters(keyPerformanceIndicatorData.CustomId, keyPerformanceIndicatorData.ProductCategoryInternalId);
            keyPerformanceIndicatorData.KeyPerformanceIndicatorType = KeyPerformanceIndicatorType.Custom;
            return customValid;
        }

        #endregion

        /// <summary>
        /// Returns null for an unknown id instead of constructing a ProductCategory for it.
        /// </summary>
        private ProductCategory GetProductCategoryFromKpi(int productCategoryInternalId)
        {
            ProductCategory productCategory = null;
            if (ProductCategory.CheckIfExists(productCategoryInternalId))
            {
                productCategory = new ProductCategory(productCategoryInternalId);
            }
            return productCategory;
        }

        /// <summary>
        /// Every custom statement can reference these three parameters. ActivityInternalId and
        /// productCategoryInternalId may be null and are passed through as null.
        /// </summary>
        private List<DbParameter> GetDefaultCustomDbParameters(int? productCategoryInternalId)
        {
            return new List<DbParameter>
            {
                new DbIntParameter(CustomizationParameterActivityInternalId, StoreRating.ActivityInternalId),
                new DbIntParameter(CustomizationParameterSalesTeamInternalId, StoreRating.SalesTeam.SalesTeamInternalId),
                new DbIntParameter(CustomizationParameterProductCategoryInternalId, productCategoryInternalId)
            };
        }

        private List<DbParameter> GetAdditionalParameters(XElement keyPerformanceIndicatorElement)
        {
            List<DbParameter> additionalParameters = new List<DbParameter>();
            string customerProductGenInfo = null;
            XElement xProductsFacings = keyPerformanceIndicatorElement.Elements("RequiredFacings").FirstOrDefault();
            if (xProductsFacings != null)
            {
                customerProductGenInfo = GetAttributeValue(xProductsFacings.Attribute("CustomerProductGenInfo"));
            }
            additionalParameters.Add(new DbStringParameter(CustomizationParameterCustomerProductGenInfoType, customerProductGenInfo, true));
            return additionalParameters;
        }

        /// <summary>
        /// Returns a map from product id to required facing count, computed once per cache key.
        /// With a CustomerProductGenInfo attribute, it loads decimal gen-info answers of that type
        /// for products at this customer, filtered by category when one is given. Otherwise it
        /// reads literal RequiredFacing Product/Facing pairs.
        /// </summary>
        private Dictionary<int, int> GetRequiredFacingsElements(XElement keyPerformanceIndicatorElement, int? productCategoryInternalId)
        {
            Dictionary<int, int> xRequiredFacings = new Dictionary<int, int>();
            // Key for _genInfoFacingRequirementsCache dictionary
            string cacheKey = productCategoryInternalId.HasValue ? $"{StoreRating.Customer.CustomerInternalId}_{StoreRating.SalesTeam.SalesTeamInternalId}_{productCategoryInternalId.Value}" : $"{StoreRating.Customer.CustomerInternalId}_{StoreRating.SalesTeam.SalesTeamInternalId}";
            if (!_genInfoFacingRequirementsCache.ContainsKey(cacheKey))
            {
                XElement xRequiredFacingsElements = keyPerformanceIndicatorElement.Elements("RequiredFacings").FirstOrDefault();
                if (xRequiredFacingsElements != null)
                {
                    XAttribute xCustomerProductGenInfo = xRequiredFacingsElements.Attribute("CustomerProductGenInfo");
                    if (xCustomerProductGenInfo != null)
                    {
                        var compositeGenInfoCollection = new CompositeGenInfoCollection(GenInfoReference.ProductAtCustomer, StoreRating.Customer.CustomerInternalId.ToString(), StoreRating.SalesTeam.SalesTeamInternalId, true);
                        var filterBuilder = new GenInfoCollectionFilterBuilder();
                        filterBuilder.FilterOnlyGenInfoWithType(xCustomerProductGenInfo.Value);
                        if (productCategoryInternalId != null)
                        {
                            filterBuilder.FilterOnlyGenInfoProductCategory((int)productCategoryInternalId);
                        }
                        compositeGenInfoCollection.LoadItems(filterBuilder);
                        foreach (GenInfo genInfo in compositeGenInfoCollection)
                        {
                            // Only decimal gen info with an answer counts. The answer is rounded
                            // up, so 2.3 requires 3 facings, and RefId2 is taken as the product
                            // id.
                            if (genInfo.Type == GenInfoType.Decimal)
                            {
                                var decimalGenInfo = (GenInfoOfTypeDecimal)genInfo;
                                if (decimalGenInfo.Answer != null)
                                {
                                    // Add throws if two gen-info entries share the same RefId2.
                                    xRequiredFacings.Add(Convert.ToInt32(decimalGenInfo.RefId2), Convert.ToInt32(Math.Ceiling(decimalGenInfo.Answer.Value)));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Pairs with a non-integer Product or Facing are skipped, and a repeated
                        // Product makes Add throw.
                        foreach (XElement x in GetAllElements(new XElement[] { xRequiredFacingsElements }, "RequiredFacing").ToList())
                        {
                            string product = GetAttributeValue(x.Attribute("Product"));
                            string facing = GetAttributeValue(x.Attribute("Facing"));
                            int productInternalId;
                            int facingInternalId;
                            if (Int32.TryParse(product, out productInternalId) && Int32.TryParse(facing, out facingInternalId))
                            {
                                xRequiredFacings.Add(productInternalId, facingInternalId);
                            }
                        }
                    }
                }
                // An empty dictionary is cached too, so a missing RequiredFacings element is not
                // re-read for the same key.
                _genInfoFacingRequirementsCache.Add(cacheKey, xRequiredFacings);
            }
            // Returns the cached instance itself, so any change the caller makes is seen by later
            // lookups with this key.
            return _genInfoFacingRequirementsCache[cacheKey];
        }

        /// <summary>
        /// Maps each DefineLevel's TargetValue to its Achievement and skips entries where either
        /// value fails an invariant-culture decimal parse. A repeated TargetValue makes Add throw.
        /// </summary>
        private Dictionary<decimal, decimal> GetTargetValues(XElement keyPerformanceIndicatorElement)
        {
            Dictionary<decimal, decimal> dictionary = new Dictionary<decimal, decimal>();
            foreach (XElement x in GetAllElements(keyPerformanceIndicatorElement.Descendants("DefineLevels"), "DefineLevel"))
            {
                string targetValue = GetAttributeValue(x.Attribute("TargetValue"));
                string achievement = GetAttributeValue(x.Attribute("Achievement"));
                decimal decimalTargetValue;
                decimal decimalAchievement;
                if (Decimal.TryParse(targetValue, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalTargetValue) && Decimal.TryParse(achievement, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalAchievement))
                {
                    dictionary.Add(decimalTargetValue, decimalAchievement);
                }
            }
            return dictionary;
        }

        #endregion

        #region XmlConfig

        /// <summary>
        /// Pairs each configuration KPI element with the first settings element of the same kind:
        /// built-in elements match on Value, custom ones on Id, and only the configuration
        /// element's name is checked. The list holds (settings, configuration) tuples, is built
        /// once per instance, and stays empty when either KPI section is missing.
        /// </summary>
        private List<Tuple<XElement, XElement>> GetAllKeyPerformanceIndicatorElements()
        {
            if (_keyPerformanceIndicatorElements == null)
            {
                _keyPerformanceIndicatorElements = new List<Tuple<XElement, XElement>>();
                List<XElement> configKeyPerformanceIndicatorElements = null;
                List<XElement> settingsKeyPerformanceIndicatorElements = null;
                var configurationKeyPerformanceIndicatorsElement = GetKeyPerformanceIndicators();
                if (configurationKeyPerformanceIndicatorsElement != null)
                {
                    configKeyPerformanceIndicatorElements = configurationKeyPerformanceIndicatorsElement.Elements().ToList();
                }
                configurationKeyPerformanceIndicatorsElement = GetSettingsKeyPerformanceIndicators();
                if (configurationKeyPerformanceIndicatorsElement != null)
                {
                    settingsKeyPerformanceIndicatorElements = configurationKeyPerformanceIndicatorsElement.Elements().ToList();
                }
                if (configKeyPerformanceIndicatorElements != null && settingsKeyPerformanceIndicatorElements != null)
                {
                    foreach (var keyPerformanceIndicatorConfigurationElement in configKeyPerformanceIndicatorElements)
                    {
                        foreach (var keyPerformanceIndicatorSettingsElement in settingsKeyPerformanceIndicatorElements)
                        {
                            bool equal = false;
                            switch (keyPerformanceIndicatorConfigurationElement.Name.ToString())
                            {
                                case "BuiltInKeyPerformanceIndicator":
                                    equal = GetAttributeValue(keyPerformanceIndicatorConfigurationElement.Attribute("Value")) == GetAttributeValue(keyPerformanceIndicatorSettingsElement.Attribute("Value"));
                                    break;
                                case "CustomKeyPerformanceIndicator":
                                    equal = GetAttributeValue(keyPerformanceIndicatorConfigurationElement.Attribute("Id")) == GetAttributeValue(keyPerformanceIndicatorSettingsElement.Attribute("Id"));
                                    break;
                            }
                            if (equal)
                            {
                                _keyPerformanceIndicatorElements.Add(new Tuple<XElement, XElement>(keyPerformanceIndicatorSettingsElement, keyPerformanceIndicatorConfigurationElement));
                                // Only the first matching settings element is paired, even when
                                // more would match.
                                break;
                            }
                        }
                    }
                }
            }
            return _keyPerformanceIndicatorElements;
        }

        /// <summary>
        /// Returns null for a null statement. Otherwise it runs the statement with the default
        /// parameters and a null product category, and does no error handling.
        /// </summary>
        private DbDataReader GetExtendedDataSqlStatementAsDbDataReader(string sqlStatement)
        {
            if (sqlStatement == null)
            {
                return null;
            }
            List<DbParameter> dbParameters = GetDefaultCustomDbParameters(null);
            return DatabaseContext.Current.Database.ExecuteQuery(sqlStatement, true, dbParameters.ToArray());
        }

        /// <summary>
        /// Reads from the rating definition document, which holds the store group's ConfigValue or
        /// the embedded default, so InitConfiguration must have run.
        /// </summary>
        private XElement GetKeyPerformanceIndicators()
        {
            XElement keyPerformanceIndicators = null;
            XElement xPerfectStore = _ratingConfigurationDocument.Descendants("Configuration").Descendants("PerfectStore").FirstOrDefault();
            if (xPerfectStore != null)
            {
                keyPerformanceIndicators = xPerfectStore.Descendants("KeyPerformanceIndicators").FirstOrDefault();
            }
            return keyPerformanceIndicators;
        }

        /// <summary>
        /// Reads from the settings document loaded through
        /// XmlConfigurationRepository.InitXmlString, or from its embedded default.
        /// </summary>
        private XElement GetSettingsKeyPerformanceIndicators()
        {
            XElement keyPerformanceIndicators = null;
            XElement xPerfectStore = _configurationDocument.Descendants("Configuration").Descendants("PerfectStoreSettings").FirstOrDefault();
            if (xPerfectStore != null)
            {
                keyPerformanceIndicators = xPerfectStore.Descendants("KeyPerformanceIndicators").FirstOrDefault();
            }
            return keyPerformanceIndicators;
        }

        /// <summary>
        /// Null when no customization document was loaded, which makes every custom KPI lookup
        /// return null.
        /// </summary>
        private XElement GetCustomKeyPerformanceIndicators()
        {
            XElement keyPerformanceIndicators = null;
            if (_customizationDocument != null)
            {
                keyPerformanceIndicators = _customizationDocument.Descendants("Customization").Descendants("CustomKeyPerformanceIndicators").FirstOrDefault();
            }
            return keyPerformanceIndicators;
        }

        /// <summary>
        /// Both overloads return null without a customization document. This one looks up the
        /// default statement for a named section of the document; the XElement overload passes the
        /// given element.
        /// </summary>
        private string GetDefaultSqlStatement(string customElement)
        {
            if (_customizationDocument == null)
            {
                return null;
            }
            return XmlConfigurationRepository.GetDefaultSqlStatement(_customizationDocument, customElement);
        }

        private string GetDefaultSqlStatement(XElement element)
        {
            if (_customizationDocument == null)
            {
                return null;
            }
            return XmlConfigurationRepository.GetDefaultSqlStatement(element);
        }

        /// <summary>
        /// Returns the first CustomKeyPerformanceIndicator under the customization section whose Id
        /// equals extensionId by ordinal string comparison; later duplicates are ignored.
        /// </summary>
        private XElement GetCustomKeyPerformanceIndicatorElement(string extensionId)
        {
            XElement xCustomKeyPerformanceIndicatorElement = null;
            XElement xKeyPerformanceIndicators = GetCustomKeyPerformanceIndicators();
            if (xKeyPerformanceIndicators != null)
            {
                xCustomKeyPerformanceIndicatorElement = xKeyPerformanceIndicators.Descendants("CustomKeyPerformanceIndicator").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
            }
            return xCustomKeyPerformanceIndicatorElement;
        }

        private XmlConfigurationSqlParameters? GetCustomConfigurationSqlParameters(XElement element, string defaultSqlStatement)
        {
            return XmlConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(element, defaultSqlStatement);
        }

        /// <summary>
        /// Loads everything once per instance: first the settings and customization XML, then the
        /// top-ranked store-group row for this sales team, user, customer and date, then it parses
        /// and validates the three documents. The error field serves as the run-once flag, since it
        /// is never null afterwards.
        /// </summary>
        private void InitConfiguration()
        {
            if (_storeRatingConfigurationAndCustomizationError == null)
            {
                XmlConfigurationRepository.InitXmlString("PerfectStore", out _configurationDocumentXml, out _customizationDocumentXml);
                // @date falls back to the current time when the StoreRating has no Date, and
                // @IntIDGenericCustomers is bound to the GenericCustomers text.
                using (var result = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    ConfigurationPerfectStoreSqlStatement, true,
                    new DbIntParameter("@salesTeamId", StoreRating.SalesTeam.SalesTeamInternalId),
                    new DbIntParameter("@customerId", StoreRating.Customer.CustomerInternalId),
                    new DbIntParameter("@userId", StoreRating.User.UserInternalId),
                    new DbStringParameter("@IntIDGenericCustomers", GenericCustomers),
                    new DbDateParameter("@date", StoreRating.Date != null ? StoreRating.Date : CurrentDateTime.Instance.Get())))
                {
                    // With no matching store group, name, note and the default flag keep their
                    // previous values, and _ratingConfigurationDocumentXml stays null.
                    if (result != null)
                    {
                        _storeRatingName = result.GetStringValue("Name");
                        _storeRatingNote = result.GetStringValue("Note");
                        // GetBoolValue returns a nullable, and .Value throws if the
                        // DefaultConfiguration column comes back null.
                        _isDefaultConfiguration = result.GetBoolValue("DefaultConfiguration").Value;
                        _ratingConfigurationDocumentXml = result.GetStringValue("ConfigValue");
                    }
                }
                // A false result from InitXmlDocument counts as failure: the results are ANDed and
                // negated before validation. Configuration is thus flagged as corrupted if either
                // configuration document fails, and customization is flagged if any of the three
                // fails. Because validation checks configuration first, CorruptedCustomization is
                // reported only when both configuration documents loaded.
                bool corruptedConfiguration = XmlConfigurationRepository.InitXmlDocument(_configurationDocumentXml, out _configurationDocument);
                corruptedConfiguration = XmlConfigurationRepository.InitXmlDocument(_ratingConfigurationDocumentXml, out _ratingConfigurationDocument) && corruptedConfiguration;
                bool corruptedCustomization = XmlConfigurationRepository.InitXmlDocument(_customizationDocumentXml, out _customizationDocument) && corruptedConfiguration;
                _storeRatingConfigurationAndCustomizationError = CheckConfigurationAndCustomizationValidation(!corruptedConfiguration, !corruptedCustomization);
                // Only MissingConfiguration and CorruptedConfigurationOrCustomization swap in the
                // embedded defaults. CorruptedCustomization and
                // ConfigurationVersionHigherThanExpected keep the loaded documents, and the
                // customization document is never replaced.
                if (_storeRatingConfigurationAndCustomizationError.Equals(StoreRatingConfigurationAndCustomizationError.MissingConfiguration) || _storeRatingConfigurationAndCustomizationError.Equals(StoreRatingConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization))
                {
                    _configurationDocument = _defaultConfigurationDocument.Value;
                    _ratingConfigurationDocument = _defaultRatingConfigurationDocument.Value;
                    _storeRatingName = null;
                    _storeRatingNote = null;
                    _isDefaultConfiguration = true;
                }
                // Marks customization as loaded so InitOnlyCustomization does not reload it.
                _isCustomizationLoaded = true;
            }
        }

        /// <summary>
        /// Loads only the customization document for the historical lookups and skips the
        /// store-group query. It leaves the error field null, so a later InitConfiguration still
        /// does the full load and re-reads the customization.
        /// </summary>
        private void InitOnlyCustomization()
        {
            if (!_isCustomizationLoaded && _storeRatingConfigurationAndCustomizationError == null)
            {
                XmlConfigurationRepository.InitXmlString("PerfectStore", out _configurationDocumentXml, out _customizationDocumentXml);
                XmlConfigurationRepository.InitXmlDocument(_customizationDocumentXml, out _customizationDocument);
                _isCustomizationLoaded = true;
            }
        }

        /// <summary>
        /// Returns the first problem found, in this order: corrupted configuration, missing
        /// settings document, either document lacking a Configuration version, corrupted
        /// customization, then a version newer than PerfectStoreSettingsActualVersion or
        /// PerfectStoreActualVersion. The parameters arrive already negated from InitConfiguration,
        /// so true means that part failed to load.
        /// </summary>
        private StoreRatingConfigurationAndCustomizationError CheckConfigurationAndCustomizationValidation(bool corruptedConfiguration, bool corruptedCustomization)
        {
            StoreRatingConfigurationAndCustomizationError xmlError = StoreRatingConfigurationAndCustomizationError.EverythingOk;
            string configurationVersion = _configurationDocument != null ? XmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration") : null;
            string ratingConfigurationVersion = _ratingConfigurationDocument != null ? XmlConfigurationRepository.GetConfigurationVersion(_ratingConfigurationDocument, "Configuration") : null;
            if (corruptedConfiguration)
            {
                xmlError = StoreRatingConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }
            if (xmlError == StoreRatingConfigurationAndCustomizationError.EverythingOk && _configurationDocument == null)
            {
                xmlError = StoreRatingConfigurationAndCustomizationError.MissingConfiguration;
            }
            if (xmlError == StoreRatingConfigurationAndCustomizationError.EverythingOk)
            {
                if (configurationVersion == null || ratingConfigurationVersion == null)
                {
                    xmlError = StoreRatingConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
                }
            }
            if (xmlError == StoreRatingConfigurationAndCustomizationError.EverythingOk && corruptedCustomization)
            {
                xmlError = StoreRatingConfigurationAndCustomizationError.CorruptedCustomization;
            }
            if (xmlError == StoreRatingConfigurationAndCustomizationError.EverythingOk)
            {
                // A newer version is reported, but unlike corruption it does not trigger the
                // default fallback in InitConfiguration.
                if (XmlConfigurationRepository.IsConfigurationVersionHigher(configurationVersion, PerfectStoreSettingsActualVersion) || XmlConfigurationRepository.IsConfigurationVersionHigher(ratingConfigurationVersion, PerfectStoreActualVersion))
                {
                    xmlError = StoreRatingConfigurationAndCustomizationError.ConfigurationVersionHigherThanExpected;
                }
            }
            return xmlError;
        }

        private IEnumerable<XElement> GetAllElements(IEnumerable<XElement> xElements, string nameElement)
        {
            return XmlConfigurationRepository.GetAllElements(xElements, nameElement);
        }

        private string GetAttributeValue(XAttribute attribute)
        {
            return XmlConfigurationRepository.GetAttributeValue(attribute);
        }

        internal const string StoreRatingAverageStatement =
            @"
            select PerfectStoreDef.PSD_AverageRating  
            from PerfectStoreDef
               join StoreGroup
                 on StoreGroup.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroup.ST_ID = @salesTeamId
               join User_tab
                 on User_tab.SR_ID = PerfectStoreDef.SR_ID
                and User_tab.USR_ID = @userId
               left outer join StoreGroupCustomer
                 on StoreGroupCustomer.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroupCustomer.CUS_ID = @customerId
               left outer join CusGroup
                 on CusGroup.GRP_ID = StoreGroup.GRP_IDCus
                and CusGroup.CUS_ID = @customerId
               left outer join GroupDefinition
                 on GroupDefinition.GRP_ID = CusGroup.GRP_ID
            where (StoreGroup.SG_IntID = @IntIDGenericCustomers
                  or StoreGroupCustomer.CUS_ID is not null
                  or (CusGroup.CUS_ID is not null
                     and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                     and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)))
            order by case when StoreGroup.SG_SequenceNumber is null then 0 else 1 end desc, StoreGroup.SG_SequenceNumber asc
            LIMIT 1";

        internal const string GenericCustomers = "GenericCustomers";

        private const string ConfigurationPerfectStoreSqlStatement =
            @"
            select StoreGroup.SG_Name as Name,
                StoreGroup.SG_Note as Note,
                (StoreGroup.SG_IntID is @IntIDGenericCustomers) as DefaultConfiguration,
                PerfectStoreDef.PSD_KPIDefinition as ConfigValue  
            from PerfectStoreDef
               join StoreGroup
                 on StoreGroup.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroup.ST_ID = @salesTeamId
               join User_tab
                 on User_tab.SR_ID = PerfectStoreDef.SR_ID
                and User_tab.USR_ID = @userId
               left outer join StoreGroupCustomer
                 on StoreGroupCustomer.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroupCustomer.CUS_ID = @customerId
               left outer join CusGroup
                 on CusGroup.GRP_ID = StoreGroup.GRP_IDCus
                and CusGroup.CUS_ID = @customerId
               left outer join GroupDefinition
                 on GroupDefinition.GRP_ID = CusGroup.GRP_ID
            where (StoreGroup.SG_IntID = @IntIDGenericCustomers
                  or StoreGroupCustomer.CUS_ID is not null
                  or (CusGroup.CUS_ID is not null
                     and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                     and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)))
            order by case when StoreGroup.SG_SequenceNumber is null then 0 else 1 end desc, StoreGroup.SG_SequenceNumber asc
            LIMIT 1";

        /// <summary>
        /// Together with PerfectStoreFromPartSqlStatement, this select list forms the same query as
        /// ConfigurationPerfectStoreSqlStatement. StoreRatingAverageFieldPartSqlStatement combines
        /// with the same from part to match StoreRatingAverageStatement.
        /// </summary>
        private const string ConfigurationPerfectStoreFieldPartSqlStatement =
            @"
            select StoreGroup.SG_Name as Name,
                StoreGroup.SG_Note as Note,
                (StoreGroup.SG_IntID is @IntIDGenericCustomers) as DefaultConfiguration,
                PerfectStoreDef.PSD_KPIDefinition as ConfigValue";

        private const string StoreRatingAverageFieldPartSqlStatement =
        @"
            select PerfectStoreDef.PSD_AverageRating";

        private const string PerfectStoreFromPartSqlStatement =
        @"  
            from PerfectStoreDef
               join StoreGroup
                 on StoreGroup.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroup.ST_ID = @salesTeamId
               join User_tab
                 on User_tab.SR_ID = PerfectStoreDef.SR_ID
                and User_tab.USR_ID = @userId
               left outer join StoreGroupCustomer
                 on StoreGroupCustomer.SG_ID = PerfectStoreDef.SG_ID
                and StoreGroupCustomer.CUS_ID = @customerId
               left outer join CusGroup
                 on CusGroup.GRP_ID = StoreGroup.GRP_IDCus
                and CusGroup.CUS_ID = @customerId
               left outer join GroupDefinition
                 on GroupDefinition.GRP_ID = CusGroup.GRP_ID
            where (StoreGroup.SG_IntID = @IntIDGenericCustomers
                  or StoreGroupCustomer.CUS_ID is not null
                  or (CusGroup.CUS_ID is not null
                     and Coalesce(date(GroupDefinition.GRP_From), date(@date)) <= date(@date) 
                     and Coalesce(date(GroupDefinition.GRP_Till), date(@date)) >= date(@date)))
            order by case when StoreGroup.SG_SequenceNumber is null then 0 else 1 end desc, StoreGroup.SG_SequenceNumber asc
            LIMIT 1";
        #endregion

        #region Private properties

        /// <summary>
        /// Parameter names custom SQL can refer to. GetDefaultCustomDbParameters binds the first
        /// three; the fourth is added only for custom KPIs, through GetAdditionalParameters.
        /// </summary>
        private const string CustomizationParameterActivityInternalId = "@ActivityInternalId";
        private const string CustomizationParameterSalesTeamInternalId = "@SalesTeamInternalId";
        private const string CustomizationParameterProductCategoryInternalId = "@ProductCategoryInternalId";
        private const string CustomizationParameterCustomerProductGenInfoType = "@CustomerProductGenInfo";
        #endregion

        #region Internal properties

        /// <summary>
        /// Highest versions accepted for the settings and rating documents. Higher ones produce
        /// ConfigurationVersionHigherThanExpected.
        /// </summary>
        internal const string PerfectStoreSettingsActualVersion = "1.4";
        private const string PerfectStoreActualVersion = "1.2";

        #endregion

        #region Private fields

        /// <summary>
        /// Embedded fallback documents, loaded only when InitConfiguration needs them.
        /// </summary>
        private readonly Lazy<XDocument> _defaultConfigurationDocument;
        private readonly Lazy<XDocument> _defaultRatingConfigurationDocument;
        private readonly CalculateKeyPerformaceIndicatorRepository _calculateKeyPerformaceIndicatorRepository;
        /// <summary>
        /// Raw XML from XmlConfigurationRepository.InitXmlString (settings and customization) and
        /// from the store-group query (rating); the XDocument fields below hold the parsed forms.
        /// </summary>
        private string _configurationDocumentXml;
        private string _customizationDocumentXml;
        private string _ratingConfigurationDocumentXml;
        private XDocument _configurationDocument;
        private XDocument _customizationDocument;
        private XDocument _ratingConfigurationDocument;
        private string _storeRatingName;
        private string _storeRatingNote;
        private bool _isDefaultConfiguration;
        /// <summary>
        /// Null until InitConfiguration runs, and used as its run-once flag.
        /// </summary>
        private StoreRatingConfigurationAndCustomizationError? _storeRatingConfigurationAndCustomizationError;
        /// <summary>
        /// Paired (settings, configuration) KPI elements, built on first use by
        /// GetAllKeyPerformanceIndicatorElements.
        /// </summary>
        private List<Tuple<XElement, XElement>> _keyPerformanceIndicatorElements;
        /// <summary>
        /// Cached result of GetStoreRatingRating; _ratingLoaded tells a cached null apart from a
        /// rating not yet computed.
        /// </summary>
        private decimal? _rating;
        private bool _ratingLoaded;
        /// <summary>
        /// Set by InitConfiguration or InitOnlyCustomization, and stops InitOnlyCustomization from
        /// reloading.
        /// </summary>
        private bool _isCustomizationLoaded;
        private StoreRatingGlobalConfigurationRepository _storeRatingGlobalConfigurationRepository;
        #endregion

        #region Logging

        /// <summary>
        /// The ?. keeps a null exception from throwing; the message then carries only the prefix.
        /// </summary>
        private void LogSqlWarning(Exception exception)
        {
            BusinessLayerStateInternal.Instance.LogWarning("StoreRatingConfiguration sql exception : " + exception?.ToString());
        }
        #endregion

        #endregion
    }
}
