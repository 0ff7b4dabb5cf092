/*
 * Holds one key performance indicator of a store rating, copied from a KeyPerformanceIndicatorData
 * record by InitData when the constructor runs, and exposes its values read-only. Description
 * turns the stored label template into display text by replacing macros through the injected
 * IStoreRatingFormater. Achievement and sub-category lookups are not computed here but passed
 * through to delegates supplied by the creator, and the achievement delegate is also handed on to
 * each KpiProductCategory built for a Custom indicator. Exception details come from the
 * KpiExceptionCollector taken from the record and are returned only when an achievement value
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa reprezentuje wskaźnik KPI ze sprawdzianu.
    /// </summary>
    public class KeyPerformanceIndicator
    {
        /// <summary>
        /// Placeholder in Label replaced by the formatted TargetValue; it is substituted before the
        /// category and custom macros.
        /// </summary>
        private const string MacroTargetValue = "%target_value%";
        /// <summary>
        /// Placeholder in Label replaced by the category name or by the formatter's
        /// unknown-category or all-categories label.
        /// </summary>
        private const string ProductCategoryMacro = "%product_category%";
        /// <summary>
        /// When null, Description returns null instead of a partly substituted label.
        /// </summary>
        private readonly IStoreRatingFormater _storeRatingFormater;
        /// <summary>
        /// Called by GetSubProductCategories for the five built-in indicator types without a null
        /// check, so it must be set whenever Type is one of them.
        /// </summary>
        private readonly Func<KeyPerformanceIndicator, List<KpiProductCategory>> _getKpiProductCategories;
        /// <summary>
        /// Takes a category internal id and this indicator and returns that category's achievement
        /// or null; GetAchievementForProductCategory tolerates a null delegate, and the Custom
        /// branch of GetSubProductCategories passes it on to each KpiProductCategory.
        /// </summary>
        private readonly Func<int, KeyPerformanceIndicator, decimal?> _getAchievementForProductCategory;
        private string _categoryLabel;
        /// <summary>
        /// keyPerformanceIndicatorData must not be null, since InitData reads it directly; InitData
        /// runs first so every data-derived property is set before the collaborators are stored.
        /// </summary>
        internal KeyPerformanceIndicator(KeyPerformanceIndicatorData keyPerformanceIndicatorData,
            IStoreRatingFormater storeRatingFormater, XElement historicalKeyPerformanceIndicatorsElement,
            Func<KeyPerformanceIndicator, List<KpiProductCategory>> getKpiProductCategories,
            Func<int, KeyPerformanceIndicator, decimal?> getAchievementForProductCategory)
        {
            InitData(keyPerformanceIndicatorData);
            _storeRatingFormater = storeRatingFormater;
            _getKpiProductCategories = getKpiProductCategories;
            HistoricalKeyPerformanceIndicatorsElement = historicalKeyPerformanceIndicatorsElement;
            _getAchievementForProductCategory = getAchievementForProductCategory;
        }

        /// <summary>
        /// Identyfikator wskaźnika.
        /// </summary>
        public string KeyPerformanceIndicatorInternalId
        {
            get
            {
                // Joins type, category id and custom id with underscores, writing NULL for a
                // missing part; for example type OutOfStock, category id 12 and no custom id give
                // "OutOfStock_12_NULL".
                return this.Type + "_" + (ProductCategoryInternalId.HasValue ? ProductCategoryInternalId.ToString() : "NULL") + "_" + (CustomId ?? "NULL");
            }
        }

        /// <summary>
        /// Typ wskaźnika KPI.
        /// </summary>
        public KeyPerformanceIndicatorType Type { get; private set; }

        /// <summary>
        /// Opis.
        /// </summary>
        public string Description
        {
            get
            {
                // The target value is formatted as a percentage or as an absolute number depending
                // on AchievementType, then replaces every %target_value% in Label; Label must not
                // be null when a formatter is set.
                var result = _storeRatingFormater != null
                    ? this.AchievementType.Equals(AchievementType.Percentage)
                        ? this.Label.Replace(MacroTargetValue, this._storeRatingFormater.GetValueForPercentageTargetValue(this.TargetValue))
                        : this.Label.Replace(MacroTargetValue, this._storeRatingFormater.GetValueForAbsoluteTargetValue(this.TargetValue))
                    : null;

                if (result != null)
                {
                    // Three cases: a loaded category gives its name; an id with no loaded category
                    // (ProductCategoryIsValid false) gives the unknown-category label; no category
                    // id at all gives the all-categories label.
                    result = result.Replace(ProductCategoryMacro,
                        ProductCategory != null && ProductCategoryIsValid
                            ? ProductCategory.Name
                            : (ProductCategory == null && ProductCategoryIsValid == false
                                ? _storeRatingFormater.GetLabelForUnknownCategory()
                                : _storeRatingFormater.GetLabelForAllCategories()));

                    // Each key is wrapped in percent signs, so key "store" replaces "%store%", and
                    // a null value shows as the formatter's unknown-macro label. Because these run
                    // last, a key equal to target_value or product_category finds nothing left to
                    // replace.
                    if (AvailableMacros != null)
                    {
                        foreach (var dictionaryRecord in AvailableMacros)
                        {
                            result = result.Replace(String.Format("%{0}%", dictionaryRecord.Key),
                                dictionaryRecord.Value ?? _storeRatingFormater.GetLabelForUnknownMacro());
                        }
                    }
                }

                return result;
            }            
        }

        /// <summary>
        /// Typ przeliczania osiągnięcia wskaźnika KPI.
        /// </summary>
        public RecalculationKpiAchievementType RecalculationKpiAchievementType { get; private set; }

        /// <summary>
        /// Sposób osiągnięcia. 
        /// </summary>
        public AchievementType AchievementType { get; private set; }

        /// <summary>
        /// Czy wartość docelowa została osiągnięta na 100%.
        /// </summary>
        public bool TargetIsFullyAchieved { get; private set; }
        
        /// <summary>
        /// Osiągnięcie KPI z doliczonym współczynnikiem wpłwyu.
        /// </summary>
        public decimal? KpiAchievement { get; private set; }

        /// <summary>
        /// Osiągnięcie 
        /// </summary>
        public decimal? Achievement { get; private set; }

        /// <summary>
        /// Czy wskaźnik KPI zawiera prawidłową kategorię produktową.
        /// </summary>
        public bool ProductCategoryIsValid
        {
            // Valid when no category id is set, or when the category object was loaded; for
            // example id 5 with ProductCategory null is invalid.
            get { return !ProductCategoryInternalId.HasValue || ProductCategory != null; }
        }

        /// <summary>
        /// Ważność KPI.
        /// </summary>
        public decimal ImpactValue { get; private set; }
        /// <summary>
        /// Notatka do KPI.
        /// </summary>
        public string Note { get; private set; }

        /// <summary>
        /// Wartość docelowa.
        /// </summary>
        public decimal TargetValue { get; private set; }
        /// <summary>
        /// Identyfikator do przechowania wyników dla wskaźnika zdefiniowanego przez klienta.
        /// </summary>
        public string CustomId { get; private set; }
        /// <summary>
        /// Kategoria produktowa.
        /// </summary>
        public ProductCategory ProductCategory { get; private set; }

        /// <summary>
        /// Operator docelowy.
        /// </summary>
        public TargetOperator TargetOperator { get; private set; }

        /// <summary>
        /// Raw description template that may contain %target_value%, %product_category% and the
        /// keys of AvailableMacros wrapped in percent signs.
        /// </summary>
        internal string Label { get; private set; }
        /// <summary>
        /// Czy pozwolono na przeliczanie kategorii podległych.
        /// </summary>
        public bool AllowedRecalculateProductCategories { get; private set; }
        /// <summary>
        /// A null id is treated as valid and shown as all categories in Description; a set id
        /// without a ProductCategory marks the category invalid.
        /// </summary>
        internal int? ProductCategoryInternalId { get; private set; }

        internal XmlConfigurationSqlParameters? CustomXmlConfigurationSqlParameters { get; private set; }

        /// <summary>
        /// Macro name to replacement text, read only by Description; when null, no custom macros
        /// are replaced.
        /// </summary>
        internal Dictionary<string, string> AvailableMacros { get; private set; }
        internal XElement HistoricalKeyPerformanceIndicatorsElement { get; private set; }
        internal Dictionary<int, int> RequiredFacings { get; private set; }
        /// <summary>
        /// Wyjątki, które doprowadziły do wygenerowania wskaźnika KPI.
        /// </summary>
        internal KpiExceptionCollector KpiExceptionCollector { get; private set; }

        internal List<DbParameter> AdditionalParameters { get; private set; }

        /// <summary>
        /// Pobiera osiągniecie kategorii potomnej dla bieżącego kontekstu wskaźnika KPI.
        /// </summary>
        /// <param name="productCategory">Kategoria produktowa.</param>
        /// <returns>Wartość osiągnięcia lub null.</returns>
        public decimal? GetAchievementForProductCategory(ProductCategory productCategory)
        {
            // Without a delegate no achievement can be computed, so null is returned rather than
            // throwing.
            if (_getAchievementForProductCategory is null)
            {
                return null;
            }
            // productCategory must not be null, because its internal id is read to call the
            // delegate.
            return _getAchievementForProductCategory(productCategory.ProductCategoryInternalId, this);
        }

        /// <summary>
        /// Formatuje wyjątki wygenerowane na podstawie parametrów wejściowych wskaźnika KPI.
        /// </summary>
        /// <remarks>
        /// Metoda zazwyczaj używana do pobrania szczegółów wyjątków dla wskaźników nie wymagających dodatkowych parametrów. W pozostałych przypadkach
        /// metoda GetKpiExceptionForProductCategory.
        /// </remarks>
        /// <returns>Sformatowane wyjątki wskaźnika KPI lub null.</returns>
        public KpiExceptionData GetKpiException()
        {
            return GetKpiException(this.ProductCategoryInternalId);
        }

        /// <summary>
        /// Formatuje wyjątki wygenerowane na podstawie parametrów wejściowych wskaźnika KPI powiązanych z kategorią produktową potomną.
        /// </summary>
        /// <param name="productCategory">Kategoria produktowa potomna.</param>
        /// <returns>Sformatowane wyjątki wskaźnika KPI lub null.</returns>
        public KpiExceptionData GetKpiExceptionForProductCategory(ProductCategory productCategory)
        {
            // Null is returned without consulting the collector when there is none or when it is
            // one of the two historical custom collectors; otherwise the child category's id is
            // passed on, and GetKpiException still returns null when Achievement has no value.
            return (KpiExceptionCollector == null || KpiExceptionCollector is HistoricalCustomLocationKpiExceptionCollector ||
               KpiExceptionCollector is HistoricalCustomOtherKpiExceptionCollector) ? null
                : GetKpiException(productCategory.ProductCategoryInternalId);
        }

        internal List<KpiProductCategory> GetSubProductCategories()
        {
            List<KpiProductCategory> kpiProductCategories = null;
            // Result depends on Type: the five built-in types use the injected delegate, Custom
            // builds the list from its category tree, SecondaryLocations gives an empty list, and
            // any other type leaves the result null.
            switch (this.Type)
            {
                case KeyPerformanceIndicatorType.DistributionOfProducts:
                case KeyPerformanceIndicatorType.OutOfStock:
                case KeyPerformanceIndicatorType.ProductFacings:
                case KeyPerformanceIndicatorType.ShareOfShelf:
                case KeyPerformanceIndicatorType.DistributionOfPowerProducts:
                    {
                        kpiProductCategories = this._getKpiProductCategories(this);
                        break;
                    }
                case KeyPerformanceIndicatorType.Custom:
                    {
                        // With no category, a fresh ProductCategoryCollection is used instead of
                        // the category's AllChildren; either one is loaded with LoadItems before
                        // it is enumerated.
                        var productCategoryCollection = this.ProductCategory is null ? new ProductCategoryCollection(false, false) : this.ProductCategory.AllChildren;
                        productCategoryCollection.LoadItems();
                        // Each child is wrapped in a KpiProductCategory that keeps this indicator
                        // and the achievement delegate, so its achievement is fetched only when
                        // GetAchievement is called.
                        kpiProductCategories = new List<KpiProductCategory>(productCategoryCollection.Select(x=>new KpiProductCategory(x.ProductCategoryInternalId, this, this._getAchievementForProductCategory)));
                        break;
                    }
                case KeyPerformanceIndicatorType.SecondaryLocations:
                    {
                        // Secondary location indicators get an empty list, not null.
                        kpiProductCategories = new List<KpiProductCategory>();
                        break;
                    }
            }
            return kpiProductCategories;
        }

        private KpiExceptionData GetKpiException(int? productCategoryInternalId)
        {
           KpiExceptionData kpiExceptionData = null;
           // Both an achievement value and a collector are required; either missing gives null.
           // The id may be null, as when GetKpiException passes the indicator's own unset category
           // id.
           if (this.Achievement.HasValue && this.KpiExceptionCollector != null)
           {
               kpiExceptionData = this.KpiExceptionCollector.CollectKpiException(productCategoryInternalId);
           }
           return kpiExceptionData;
        }

        /// <summary>
        /// Copies the record's values into this object's properties; dictionaries, lists and the
        /// collector are reference types, so they are shared with the record rather than copied.
        /// </summary>
        private void InitData(KeyPerformanceIndicatorData keyPerformanceIndicatorData)
        {
            Type = keyPerformanceIndicatorData.KeyPerformanceIndicatorType;
            RecalculationKpiAchievementType = keyPerformanceIndicatorData.RecalculationKpiAchievementType;
            AchievementType = keyPerformanceIndicatorData.AchievementType;
            TargetIsFullyAchieved = keyPerformanceIndicatorData.TargetIsFullyAchieved;            
            KpiAchievement = keyPerformanceIndicatorData.KpiAchievement;
            Achievement = keyPerformanceIndicatorData.Achievement;
            ImpactValue = keyPerformanceIndicatorData.ImpactValue;
            Note = keyPerformanceIndicatorData.Note;
            Label = keyPerformanceIndicatorData.Label;
            TargetValue = keyPerformanceIndicatorData.TargetValue;
            RequiredFacings = keyPerformanceIndicatorData.RequiredFacings;
            AdditionalParameters = keyPerformanceIndicatorData.AdditionalParameters;
            AllowedRecalculateProductCategories = keyPerformanceIndicatorData.AllowedRecalculateProductCategories;
            ProductCategory = keyPerformanceIndicatorData.ProductCategory;
            ProductCategoryInternalId = keyPerformanceIndicatorData.ProductCategoryInternalId;
            TargetOperator = keyPerformanceIndicatorData.TargetOperator;
            AvailableMacros = keyPerformanceIndicatorData.AvailableMacros;
            CustomId = keyPerformanceIndicatorData.CustomId;
            CustomXmlConfigurationSqlParameters = keyPerformanceIndicatorData.CustomXmlConfigurationSqlParameters;
            KpiExceptionCollector = keyPerformanceIndicatorData.KpiExceptionCollector;
        }
    }
}
