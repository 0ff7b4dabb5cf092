/*
 * String constants for the XML element names, attribute names and fixed attribute values used for
 * store rating historical data, including the XML declaration settings and the names for
 * exceptions and extended data. Every member is an internal const, so its value is copied into
 * each use at compile time within the assembly. Some names share the same text, but each is a
 * separate constant.
 */
using System;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
    /// <summary>
    /// This class represents constant values (element names, attribute names, attribute values, etc.) related with generating the historical data
    /// </summary>
    class StoreRatingHistoricalDataConst
    {
        /// <summary>
        /// Name of the root data element.
        /// </summary>
        internal const String PerfectStoreData = "PerfectStoreData";
        internal const String AvailableMacrosElement = "AvailableMacros";
        internal const String ProductCategoryIdAttribute = "ProductCategoryId";
        internal const String MacroElement = "Macro";
        /// <summary>
        /// Same text as NameAttribute below, but a separate constant, so editing one leaves the
        /// other unchanged.
        /// </summary>
        internal const String MacroNameAttribute = "Name";
        /// <summary>
        /// Same text as ValueAttribute below, with a lowercase a in the member name.
        /// </summary>
        internal const String MacroValueattribute = "Value";
        internal const String ProductCategories = "ProductCategories";
        internal const String ProductCategory = "ProductCategory";
        internal const String PerfectStore = "PerfectStore";
        internal const String SalesDrivers = "SalesDrivers";
        internal const String SalesDriver = "SalesDriver";
        internal const String KeyPerformanceIndicators = "KeyPerformanceIndicators";
        internal const String KeyPerformanceIndicator = "KeyPerformanceIndicator";
        internal const String NameAttribute = "Name";
        internal const String NoteAttribute = "Note";
        internal const String IdAttribute = "Id";
        /// <summary>
        /// Same text as TypeAttribute below; each can change without the other.
        /// </summary>
        internal const String GenInfoTypeAttribute = "Type";
        internal const String DescriptionAttribute = "Description";
        internal const String KpiAchievementAttribute = "KpiAchievement";
        internal const String DefaultConfigurationAttribute = "Default";
        internal const String FullyAchievedAttribute = "FullyAchieved";
        internal const String AchievementAttribute = "Achievement";
        internal const String AchievementTypeAttribute = "AchievementType";
        internal const String ImpactValueAttribute = "ImpactValue";
        internal const String RecalculationKpiAchievementTypeAttribute = "RecalculationKpiAchievementType";
        internal const String RecalculationKpiOverAchievementTypeAttribute = "RecalculationKpiOverAchievementType";
        internal const String OperatorAttribute = "Operator";
        internal const String TargetValueAttribute = "TargetValue";
        internal const String TargetAttribute = "Target";
        internal const String LabelAttribute = "Label";
        internal const String TypeAttribute = "Type";
        internal const String ValueAttribute = "Value";
        internal const String FormattedValueAttribute = "FormattedValue";
        /// <summary>
        /// Lowercase, unlike bool.ToString(), which gives "True", so writers should use these
        /// constants and not format a bool.
        /// </summary>
        internal const String TrueValue = "true";
        internal const String FalseValue = "false";
        /// <summary>
        /// The built-in value, paired with CustomValue as the other choice.
        /// </summary>
        internal const String BuiltInValue = "BuiltIn";
        internal const String CustomValue = "Custom";

        /// <summary>
        /// Version and encoding for the XML declaration of the generated document.
        /// </summary>
        internal const String XmlVersion = "1.0";
        internal const String XmlEncoding = "UTF-8";

        /// <summary>
        /// Lowercase, unlike the PascalCase attribute names above.
        /// </summary>
        internal const String XmlVersionAttribute = "version";

        internal const String Exceptions = "Exceptions";
        internal const String Exception = "Exception";
        internal const String ExceptionTypeAttribute = "ExceptionType";
        /// <summary>
        /// The next six constants are the values that the ExceptionType attribute can take.
        /// </summary>
        internal const String ExceptionTypeAttributeProductValue = "Product";
        internal const String ExceptionTypeAttributeGenInfoValue = "GenInfo";
        internal const String ExceptionTypeAttributeProductWithValueValue = "ProductWithValue";
        internal const String ExceptionTypeAttributeGenInfoWithValueValue = "GenInfoWithValue";
        internal const String ExceptionTypeAttributeLocationValue = "Location";
        internal const String ExceptionTypeAttributeOtherValue = "Other";
        /// <summary>
        /// Same text as LabelAttribute, kept as a separate constant for exceptions.
        /// </summary>
        internal const String ExceptionLabel = "Label";

        /// <summary>
        /// Element name for extended data, with Row as the name for its row elements.
        /// </summary>
        internal const String ExtendedDataElement = "ExtendedData";
        internal const String ExtendedDataRow = "Row";
    }
}
