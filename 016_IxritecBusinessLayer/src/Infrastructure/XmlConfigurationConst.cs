/*
 * Holds, as string constants, the names and literal values of the XML configuration format:
 * section names, attribute names and the allowed values for validation types and flags. Being
 * const, each value is compiled into the code that uses it.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
   internal class XmlConfigurationConst
   {
      internal const string Configuration = "Configuration";
      internal const string Customization = "Customization";
      internal const string SqlStatement = "SQLStatement";
      internal const string Localizations = "Localizations";
      internal const string Localization = "Localization";
      /// <summary>
      /// All lower-case, unlike the capitalised names around it.
      /// </summary>
      internal const string VersionName = "version";
      internal const string BuiltInValueName = "Value";
      internal const string CustomIdName = "Id";
      internal const string SqlField = "SQLField";
      internal const string Text = "Text";
      internal const string LanguageCultureName = "LanguageCultureName";
      /// <summary>
      /// The validation type has two pairs of values here: Warning and Error, and further down
      /// NotAllowed and AllowedWithWarning.
      /// </summary>
      internal const string ValidationTypeWarningValue = "Warning";
      internal const string ValidationTypeErrorValue = "Error";
      internal const string DocumentItemRelated = "DocumentItemRelated";
      /// <summary>
      /// Two boolean spellings exist: lower-case true and false here, and capitalised Yes and No
      /// below.
      /// </summary>
      internal const string TrueValue = "true";
      internal const string FalseValue = "false";
      internal const string ValidationTypeNotAllowedValue = "NotAllowed";
      internal const string ValidationTypeAllowedWithWarningValue = "AllowedWithWarning";
      internal const string YesValue = "Yes";
      internal const string NoValue = "No";
      internal const string Type = "Type";
   }
}
