/*
 * Mutable record that carries the values of one KPI into the KeyPerformanceIndicator constructor,
 * whose InitData copies them into read-only properties.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors;

namespace Ixritec.BusinessLayer.StoreRatings
{
    internal class KeyPerformanceIndicatorData
    {
        internal KeyPerformanceIndicatorType KeyPerformanceIndicatorType { get; set; }
        internal string Label { get; set; }
        internal RecalculationKpiAchievementType RecalculationKpiAchievementType { get; set; }
        /// <summary>
        /// KeyPerformanceIndicator.InitData does not read this value or TargetLevelValues, so they
        /// live only on this record.
        /// </summary>
        internal RecalculationKpiOverAchievementType RecalculationKpiOverAchievementType { get; set; }
        internal AchievementType AchievementType { get; set; }
        internal bool TargetIsFullyAchieved { get; set; }
        internal decimal TargetValue { get; set; }
        internal Dictionary<decimal, decimal> TargetLevelValues { get; set; }
        internal decimal? KpiAchievement { get; set; }
        internal decimal? Achievement { get; set; }
        internal decimal ImpactValue { get; set; }
        internal string Note { get; set; }
        internal TargetOperator TargetOperator { get; set; }
        internal bool AllowedRecalculateProductCategories { get; set; }
        internal ProductCategory ProductCategory { get; set; }
        /// <summary>
        /// May be set while ProductCategory stays null; KeyPerformanceIndicator then reports the
        /// category as invalid and shows the unknown-category label.
        /// </summary>
        internal int? ProductCategoryInternalId { get; set; }
        internal Dictionary<int, int> RequiredFacings { get; set; }
        /// <summary>
        /// Keys are given without percent signs, since Description wraps each in them; a null value
        /// is shown as the unknown-macro label.
        /// </summary>
        internal Dictionary<string, string> AvailableMacros { get; set; }
        internal string CustomId { get; set; }
        internal XmlConfigurationSqlParameters? CustomXmlConfigurationSqlParameters { get; set; }
        internal KpiExceptionCollector KpiExceptionCollector { get; set; }
        public List<DbParameter> AdditionalParameters { get; set; }
    }
}
