/*
 * Gathers fixed strings for store rating configuration: element and attribute names such as
 * KeyPerformanceIndicators, DefineLevel or SQLStatement, and the accepted values of some of them,
 * such as calculation modes, rating scales, score rules, exception types and built-in KPI names.
 * Several constants share a value (PerfectStore, Label, Type, ProductCategory), so either name
 * yields the same string. Being const, each value is compiled into the code that reads it, and a
 * change takes effect only after that code is rebuilt.
 */
using System;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
    /// <summary>
    /// Has no instance state; the internal constants are visible only within this assembly.
    /// </summary>
    internal class StoreRatingConfigurationConst
    {
        /// <summary>
        /// Same text as PerfectStore below.
        /// </summary>
        internal const string ConfigNamePerfectStore = "PerfectStore";
        /// <summary>
        /// The two values that follow, AllKpis and CalculatedKpisOnly, are the mode strings paired
        /// with this name.
        /// </summary>
        internal const string StoreRatingCalculationMode = "StoreRatingCalculationMode";
        internal const string AllKpis = "AllKpis";
        internal const string CalculatedKpisOnly = "CalculatedKpisOnly";
        internal const string PerfectStoreSettings = "PerfectStoreSettings";
        internal const string PerfectStore = "PerfectStore";
        internal const string KeyPerformanceIndicators = "KeyPerformanceIndicators";
        /// <summary>
        /// The built-in and custom names differ only in their first word;
        /// CustomKeyPerformanceIndicators further down adds a trailing s.
        /// </summary>
        internal const string BuiltInKeyPerformanceIndicator = "BuiltInKeyPerformanceIndicator";
        internal const string CustomKeyPerformanceIndicator = "CustomKeyPerformanceIndicator";
        /// <summary>
        /// AvailableMacros and Macro pair a container name with its entry name, as do Exceptions
        /// and Exception, Actions and TaskAction, DefineLevels and DefineLevel, and RequiredFacings
        /// and RequiredFacing.
        /// </summary>
        internal const string AvailableMacros = "AvailableMacros";
        internal const string Macro = "Macro";
        internal const string ProductCategoryAttribute = "ProductCategory";
        internal const string SqlStatement = "SQLStatement";
        internal const string CustomerProductGenInfo = "CustomerProductGenInfo";
        internal const string IdCustomerProductGenInfoAttribute = "Id";
        /// <summary>
        /// The two scale values, 0to10 and 0to100, differ only in their upper bound.
        /// </summary>
        internal const string StoreRatingScaleAttribute = "StoreRatingScale";
        internal const string StoreRatingScale0To10Value = "0to10";
        internal const string StoreRatingScale0To100Value = "0to100";
        /// <summary>
        /// Three score values follow: Lowest, Highest and SalesTeamSequence.
        /// </summary>
        internal const string StoreRatingScoreAttribute = "StoreRatingScore";
        internal const string StoreRatingScoreLowestValue = "Lowest";
        internal const string StoreRatingScoreHighestValue = "Highest";
        internal const string StoreRatingScoreSalesTeamSequenceValue = "SalesTeamSequence";
        internal const string Exceptions = "Exceptions";
        internal const string Exception = "Exception";
        internal const string Actions = "Actions";
        internal const string TaskAction = "TaskAction";
        internal const string CreationType = "CreationType";
        internal const string Priority = "Priority";
        internal const string Type = "Type";
        internal const string SQLTargetField = "SQLTargetField";
        /// <summary>
        /// Holds the same text as Type above, so both names resolve to Type. The six values after
        /// it name the exception kinds.
        /// </summary>
        internal const string ExceptionTypeAttribute = "Type";
        internal const string ExceptionTypeAttributeProductValue = "Product";
        internal const string ExceptionTypeAttributeLocationValue = "Location";
        internal const string ExceptionTypeAttributeOtherValue = "Other";
        internal const string ExceptionTypeAttributeProductWithValueValue = "ProductWithValue";
        internal const string ExceptionTypeAttributeGenInfoWithValueValue = "GenInfoWithValue";
        internal const string ExceptionTypeAttributeGenInfoValue = "GenInfo";
        /// <summary>
        /// Holds the same value as LabelAttribute further down.
        /// </summary>
        internal const string ExceptionLabel = "Label";
        internal const string ExceptionValueFieldMessage = "ValueFieldMessage";
        internal const string ExceptionSqlValueField = "SQLValueField";
        internal const string ExceptionTaskSubject = "TaskSubject";
        internal const string ExceptionTaskNote = "TaskNote";
        internal const string CustomKeyPerformanceIndicators = "CustomKeyPerformanceIndicators";
        internal const string SalesDriverAttribute = "SalesDriver";
        internal const string LabelAttribute = "Label";
        internal const string AchievementTypeAttribute = "AchievementType";
        internal const string NoteAttribute = "Note";
        internal const string OperatorAttribute = "Operator";
        internal const string TargetValueAttribute = "TargetValue";
        /// <summary>
        /// These two names differ only by Over before AchievementType.
        /// </summary>
        internal const string RecalculationKpiAchievementTypeAttribute = "RecalculationKpiAchievementType";
        internal const string RecalculationKpiOverAchievementTypeAttribute = "RecalculationKpiOverAchievementType";
        internal const string ImpactAttribute = "Impact";
        internal const string DefineLevels = "DefineLevels";
        internal const string DefineLevel = "DefineLevel";
        internal const string AchievementAttribute = "Achievement";
        internal const string RequiredFacings = "RequiredFacings";
        internal const string RequiredFacing = "RequiredFacing";
        internal const string ProductAttribute = "Product";
        internal const string FacingAttribute = "Facing";
        internal const string SqlFieldAttribute = "SQLField";
        internal const string CustomParameters = "CustomParameters";
        /// <summary>
        /// Holds the same value as ProductCategoryAttribute above.
        /// </summary>
        internal const string CustomParameterProductCategory = "ProductCategory";
        /// <summary>
        /// Six built-in KPI names run from here to Locations, and each value equals its constant's
        /// name.
        /// </summary>
        internal const string Distribution = "Distribution";
        internal const string OutOfStock = "OutOfStock";
        internal const string Facings = "Facings";
        internal const string ShareOfShelf = "ShareOfShelf";
        internal const string PowerProductsPresentOnShelf = "PowerProductsPresentOnShelf";
        internal const string Locations = "Locations";
        /// <summary>
        /// Unlike the other names, this value omits the Element suffix that appears in the
        /// constant's name.
        /// </summary>
        internal const string ExtendedDataSqlElement = "ExtendedDataSql";
    }
}
