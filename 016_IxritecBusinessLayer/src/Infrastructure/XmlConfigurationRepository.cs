/*
 * Reads and writes XML configuration and customization documents kept in the Config and
 * DocumentTypeConfiguration tables, and offers helpers that pull values out of those documents.
 * The Init methods run one-row queries through DatabaseContext.Current.Database and pass each row
 * to a private GetDocument that parses the text. They report XML parse failures through their bool
 * result rather than by throwing. Customization is looked up only after a configuration document
 * was found, except in InitXmlString, which returns both raw strings. The XML helpers read
 * version, validation type, SQL statement, SQL field and localized text from elements the callers
 * pass in, and the ReplaceMacro overloads fill %Column% tokens from a data row.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Infrastructure
{
    internal class XmlConfigurationRepository
    {
        /// <summary>
        /// Coalesce returns the first non-null of the three data columns. There is no ORDER BY and
        /// no USR_ID filter, so when several rows share name and kind, SQL does not define which
        /// one LIMIT 1 returns.
        /// </summary>
        internal const string ConfigurationSqlStatement = @"
         select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
         LIMIT 1";

        /// <summary>
        /// One row per codelist id and key holds both documents side by side, so
        /// InitConfiguration(int, int, ...) reads configuration and customization from the same
        /// row.
        /// </summary>
        private const string ConfigurationCodelistSqlStatement = @"
         select DTC_Configuration as ConfigValue,
                DTC_Customization as CustomValue
           from DocumentTypeConfiguration
           where CL_ID = @clId
            and CL_KEY = @clKey";

        /// <summary>
        /// Unlike ConfigurationSqlStatement, this ranks candidates: rows whose CFG_DbVer is null
        /// come first, then rows ordered highest first by a number built from the leading part of
        /// CFG_DbVer times 10000, plus the part after its first dot, plus 100.
        /// </summary>
        internal const string CustomizationSqlStatement = @"
         select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
          order by (case when Config.CFG_DbVer is null then 1 else 0 end) desc, cast(substr(Config.CFG_DbVer, 0, instr(Config.CFG_DbVer, '.'))*10000 + substr(Config.CFG_DbVer, instr(Config.CFG_DbVer, '.')+1)+100 as decimal) desc
         LIMIT 1   ";

        /// <summary>
        /// Same as ConfigurationSqlStatement but restricted to one user's row via USR_ID.
        /// </summary>
        internal const string ConfigurationPerUserSqlStatement = @"
         select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
            and Config.USR_ID = @userId
         LIMIT 1";

        /// <summary>
        /// Selects a constant, so only the presence of a row matters, not its content.
        /// </summary>
        private const string CheckIfConfigurationExistsForUserSqlStatement = @"
         select 1
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
            and Config.USR_ID = @userId
         LIMIT 1";

        /// <summary>
        /// Writes the XML into CFG_DataSD only; CFG_Sync2FE is always set to 1 on insert.
        /// </summary>
        private const string InsertConfigurationForUserSqlStatement = @"
         insert
           into Config(
               CFG_ID,
               CFG_Sync2FE,
               CFG_Name,
               CFG_Kind,
               USR_ID,
               CFG_DataSD)
           values(
               @newId,
               1,
               @cfgName,
               @cfgKind,
               @userId,
               @cfgXml)";

        /// <summary>
        /// Overwrites only CFG_DataSD, the column the insert writes, for every row matching name,
        /// kind and user.
        /// </summary>
        private const string UpdateConfigurationForUserSqlStatement = @"
         update Config
          set CFG_DataSD = @newConfig
          where CFG_Name = @cfgName
            and CFG_Kind = @cfgKind
            and USR_ID = @userId";

        /// <summary>
        /// Value stored in CFG_Kind for configuration rows; CustomizationDesc below marks
        /// customization rows.
        /// </summary>
        internal static string ConfigurationDesc { get { return "Configuration"; } }

        internal static string CustomizationDesc { get { return "Customization"; } }

        /// <summary>
        /// Loads an XML document from a resource embedded in this assembly; filePath is the
        /// manifest resource name, not a disk path. A missing resource yields a null stream, which
        /// makes the StreamReader constructor throw ArgumentNullException.
        /// </summary>
        internal XDocument GetDocumentXml(string filePath)
        {
            var body = string.Empty;

            using (var inputStream = new StreamReader(typeof(XmlConfigurationRepository).GetTypeInfo().Assembly.GetManifestResourceStream(filePath)))
            {
                body = inputStream.ReadToEnd();
            }

            // Trimming drops leading whitespace, which would otherwise make XDocument.Parse reject
            // an XML declaration that is not at the very start.
            return XDocument.Parse(body.Trim());
        }

        /// <summary>
        /// True when any row matches name and kind, even if all three data columns of that row are
        /// null.
        /// </summary>
        internal bool ExistsConfig(string configurationName)
        {
            bool configurationFound;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ConfigurationSqlStatement, true, 
                new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", ConfigurationDesc)))
            {
                configurationFound = configReaderRow != null;
            }

            return configurationFound;
        }

        /// <summary>
        /// Reads both documents from one DocumentTypeConfiguration row. Returns false only if
        /// either stored text fails to parse; a missing row or a blank column gives true with a
        /// null document.
        /// </summary>
        internal bool InitConfiguration(int codelistInternalId, int documentTypeInternalId, out XDocument configurationDocument, out XDocument customizationDocument)
        {
            customizationDocument = null;
            bool documentIsValid;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ConfigurationCodelistSqlStatement, true,
                new DbIntParameter("@clId", codelistInternalId), new DbIntParameter("@clKey", documentTypeInternalId)))
            {
                documentIsValid = GetDocument(configReaderRow, "ConfigValue", out configurationDocument);

                // Customization is parsed only when a configuration document exists; otherwise
                // customizationDocument stays null from the assignment at the top.
                if (configurationDocument != null)
                {
                    // The result is true only when both parses succeeded; for example, a valid
                    // configuration plus a malformed customization gives false with
                    // customizationDocument null.
                    documentIsValid = GetDocument(configReaderRow, "CustomValue", out customizationDocument) & documentIsValid;
                }
            }

            return documentIsValid;
        }

        /// <summary>
        /// Configuration comes from the Config row of kind Configuration, and customization from
        /// the highest-ranked row of kind Customization with the same name, via the ordered
        /// CustomizationSqlStatement.
        /// </summary>
        internal bool InitConfiguration(string configurationName, out XDocument configurationDocument, out XDocument customizationDocument)
        {
            customizationDocument = null;
            bool documentIsValid;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ConfigurationSqlStatement, true, 
                new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", ConfigurationDesc)))
            {
                documentIsValid = GetDocument(configReaderRow, "ConfigValue", out configurationDocument);
            }

            // The second query runs only when a configuration document was parsed, so a missing or
            // invalid configuration also leaves customizationDocument null.
            if (configurationDocument != null)
            {
                using (var customReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CustomizationSqlStatement, true, 
                    new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", CustomizationDesc)))
                {
                    documentIsValid = GetDocument(customReaderRow, "ConfigValue", out customizationDocument) & documentIsValid;
                }
            }

            return documentIsValid;
        }

        /// <summary>
        /// Configuration only, with the same return rule as the other overloads: false just for
        /// unparsable text.
        /// </summary>
        internal bool InitConfiguration(string configurationName, out XDocument configurationDocument)
        {
            bool documentIsValid;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ConfigurationSqlStatement, true, 
                new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", ConfigurationDesc)))
            {
                documentIsValid = GetDocument(configReaderRow, "ConfigValue", out configurationDocument);
            }

            return documentIsValid;
        }

        /// <summary>
        /// Reads the user's own row. A user without one gets true and a null document, so callers
        /// must check the document, not just the result.
        /// </summary>
        internal bool InitConfigurationForUser(string configurationName, int userInternalId, out XDocument configurationDocument)
        {
            bool documentIsValid;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ConfigurationPerUserSqlStatement, true,
                            new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", ConfigurationDesc), new DbIntParameter("@userId", userInternalId)))
            {
                documentIsValid = GetDocument(configReaderRow, "ConfigValue", out configurationDocument);
            }

            return documentIsValid;
        }

        /// <summary>
        /// Returns the raw texts without parsing. Unlike InitConfiguration, the customization query
        /// runs even when no configuration row exists; an absent row leaves its out value null.
        /// </summary>
        internal void InitXmlString(string configurationName, out string configurationDocumentXml, out string customizationDocumentXml)
        {
            configurationDocumentXml = null;
            customizationDocumentXml = null;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ConfigurationSqlStatement, true,
                new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", ConfigurationDesc)))
            {
                if (configReaderRow != null)
                {
                    configurationDocumentXml = configReaderRow.GetStringValue("ConfigValue");
                }
            }

            using (var customReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CustomizationSqlStatement, true,
                new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", CustomizationDesc)))
            {
                if (customReaderRow != null)
                {
                    customizationDocumentXml = customReaderRow.GetStringValue("ConfigValue");
                }
            }
        }

        /// <summary>
        /// Raw configuration text, or null when no row matches name and kind.
        /// </summary>
        internal string GetConfigurationXmlString(string configurationName)
        {
            string configValue = null;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ConfigurationSqlStatement, true,
                new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", ConfigurationDesc)))
            {
                if (configReaderRow != null)
                {
                    configValue = configReaderRow.GetStringValue("ConfigValue");
                }
            }
            
            return configValue;
        }

        /// <summary>
        /// Gives callers access to the private string parser: blank or null text gives true and
        /// null, and malformed XML gives false and null.
        /// </summary>
        internal bool InitXmlDocument(string configurationDocumentXml, out XDocument xmlDocument)
        {
            return GetDocument(configurationDocumentXml, out xmlDocument);
        }

        /// <summary>
        /// Returns the version attribute of the single element named configurationElementName. It
        /// returns null when the document, element or attribute is missing, or when the value does
        /// not parse as an invariant-culture decimal; for example, "2.5" is returned and "2.5.1"
        /// gives null.
        /// </summary>
        internal string GetConfigurationVersion(XDocument configurationDoscument, string configurationElementName = "Configuration")
        {
            string configurationVersion = null;

            if (configurationDoscument != null)
            {
                // SingleOrDefault throws InvalidOperationException if the document has more than
                // one such element at any depth.
                var configurationElement = configurationDoscument.Descendants(configurationElementName).SingleOrDefault();

                if (configurationElement != null)
                {
                    configurationVersion = GetAttributeValue(configurationElement.Attribute("version"));

                    // The parsed number is discarded; the original string is returned so callers
                    // can split it into major and minor parts.
                    configurationVersion = decimal.TryParse(configurationVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out var numberValue) ?
                        configurationVersion : null;

                }
            }

            return configurationVersion;
        }

        /// <summary>
        /// Compares "major.minor" strings part by part as integers and returns true only when
        /// configurationVersion is strictly higher; both arguments must be non-null. If either
        /// lacks a dot or a part is not an integer, the result is false; for example, "3.1.2" has
        /// the minor part "1.2".
        /// </summary>
        internal bool IsConfigurationVersionHigher(string configurationVersion, string actualVersion)
        {
            bool higher = false;
            int zConfigMajorVersion;
            int zConfigMinorVersion;
            int configMajorVersion;
            int configMinorVersion;

            int zIndex = configurationVersion.IndexOf('.');
            int index = actualVersion.IndexOf('.');

            if (zIndex > -1 && index > -1 && 
                int.TryParse(configurationVersion.Substring(0, zIndex), NumberStyles.Any, CultureInfo.InvariantCulture, out zConfigMajorVersion) &&
                int.TryParse(configurationVersion.Substring(zIndex+1), NumberStyles.Any, CultureInfo.InvariantCulture, out zConfigMinorVersion) &&
                int.TryParse(actualVersion.Substring(0, index), NumberStyles.Any, CultureInfo.InvariantCulture, out configMajorVersion) &&
                int.TryParse(actualVersion.Substring(index+1), NumberStyles.Any, CultureInfo.InvariantCulture, out configMinorVersion))
            {
                // Integer comparison matters: "3.10" against "3.9" gives equal majors 3 and minors
                // 10 > 9, so true, whereas comparing them as decimals would put 3.10 below 3.9.
                if (zConfigMajorVersion > configMajorVersion)
                {
                    higher = true;
                }
                else if (zConfigMajorVersion == configMajorVersion && zConfigMinorVersion > configMinorVersion)
                {
                    higher = true;
                }
            }
            
            return higher;
        }

        /// <summary>
        /// Replaces every %ColumnName% token with that column's value from readerRow, or with "n/a"
        /// when the value is null, empty or whitespace; for example, "Order %NO%" with NO = "42"
        /// becomes "Order 42". Tokens are matched case-sensitively, and tokens without a matching
        /// column stay as they are.
        /// </summary>
        internal string ReplaceMacro(string msgText, DbDataReaderRow readerRow)
        {
            var retVal = msgText;

            if (!string.IsNullOrWhiteSpace(msgText))
            {
                // Aggregate threads the text through one Replace per column, so each column is
                // applied to the result of the previous ones.
                retVal = readerRow.GetAllColumnNames().Aggregate(msgText,
                                    (current, columnName) => current.Replace(string.Format("%{0}%", columnName), 
                                        string.IsNullOrWhiteSpace(readerRow.GetStringValue(columnName)) ? "n/a" : readerRow.GetStringValue(columnName)));
            }

            return retVal;
        }

        /// <summary>
        /// Like the overload above, but a value that parses as a decimal with NumberStyles.Any in
        /// the invariant culture is passed to getValueForNumberParameter and replaced with its
        /// result. For example, "1234.5" is handed over as 1234.5m, while "ABC" is inserted
        /// unchanged.
        /// </summary>
        internal string ReplaceMacro(string msgText, DbDataReaderRow readerRow, Func<decimal, string> getValueForNumberParameter)
        {
            var retVal = msgText;

            if (!string.IsNullOrWhiteSpace(msgText))
            {
                retVal = readerRow.GetAllColumnNames().Aggregate(msgText,
                                    (current, columnName) => current.Replace(string.Format("%{0}%", columnName),
                                        string.IsNullOrWhiteSpace(readerRow.GetStringValue(columnName)) ? "n/a" :
                                            decimal.TryParse(readerRow.GetStringValue(columnName), NumberStyles.Any, CultureInfo.InvariantCulture, out var numberValue)
                                            ? getValueForNumberParameter(numberValue) : readerRow.GetStringValue(columnName)));
            }

            return retVal;
        }

        /// <summary>
        /// Maps the attribute text case-sensitively: Warning or AllowedWithWarning become Warning,
        /// and Error or NotAllowed become Error; a missing attribute or any other text gives null.
        /// </summary>
        internal ValidationResultType? GetValidationResultType(XAttribute xAttribute)
        {
            ValidationResultType? validationResultType = null;
            switch (GetAttributeValue(xAttribute))
            {
                case "Warning":
                case "AllowedWithWarning":
                    validationResultType = ValidationResultType.Warning;
                    break;
                case "Error":
                case "NotAllowed":
                    validationResultType = ValidationResultType.Error;
                    break;
            }

            return validationResultType;
        }

        /// <summary>
        /// Builds SQL parameters from an element: the SQLField attribute, the statement from the
        /// first SQLStatement descendant, and text localized for the current culture. Returns null
        /// unless both SQLField and a statement are available.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomConfigurationSqlParameters(XElement xElement, string defaultSqlStatement)
        {
            XmlConfigurationSqlParameters? customConfiguration = null;

            var sqlField = GetAttributeValue(xElement.Attribute("SQLField"));
            string text = null;
            string statement;

            var sqlElement = xElement.Descendants("SQLStatement").FirstOrDefault();
            // Uses the SQLStatement's first child node if it is text (CDATA counts, as XCData
            // derives from XText). An empty or non-text first child, or no SQLStatement at all,
            // falls back to defaultSqlStatement.
            statement = sqlElement != null ? ((sqlElement.FirstNode as XText)?.Value ?? defaultSqlStatement) : defaultSqlStatement;

            var localizations = GetAllElements(xElement.Descendants("Localizations"), "Localization");
            // Lower-casing both sides makes the LanguageCultureName match case-insensitive, so
            // "EN-us" matches the current culture "en-US"; the first match wins.
            var localizationElement = localizations.FirstOrDefault(x => GetAttributeValue(x.Attribute("LanguageCultureName")).ToLower() == CurrentCulture.Instance.Get().Name.ToLower());
            if (localizationElement != null)
            {
                text = GetAttributeValue(localizationElement.Attribute("Text"));
            }

            // Falls back to the element's own Text attribute when no localization matched or the
            // match has no Text attribute.
            if (text == null)
            {
                text = GetAttributeValue(xElement.Attribute("Text"));
            }

            if (sqlField != null && statement != null)
            {
                customConfiguration = new XmlConfigurationSqlParameters
                {
                    SqlStatement = statement,
                    SqlField = sqlField,
                    Text = text
                };
            }

            return customConfiguration;
        }

        /// <summary>
        /// Uses the same statement lookup as above but needs no SQLField; returns null only when
        /// neither SQLStatement text nor defaultSqlStatement is available.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomConfigurationSqlParametersWithoutSqlField(XElement xElement, string defaultSqlStatement)
        {
            XmlConfigurationSqlParameters? customConfiguration = null;
            string text;

            var sqlElement = xElement.Descendants("SQLStatement").FirstOrDefault();
            string statement = sqlElement != null ? ((sqlElement.FirstNode as XText)?.Value ?? defaultSqlStatement) : defaultSqlStatement;

            text = GetLocalization(xElement);


            if (statement != null)
            {
                customConfiguration = new XmlConfigurationSqlParameters
                {
                    SqlStatement = statement,
                    Text = text
                };
            }

            return customConfiguration;
        }

        /// <summary>
        /// Returns the Text of the first Localization descendant whose LanguageCultureName equals
        /// the current culture name, ignoring case. Otherwise it returns the element's own Text
        /// attribute, else null.
        /// </summary>
        internal string GetLocalization(XElement xElement)
        {
            string text = null;
            var localizations = GetAllElements(xElement.Descendants("Localizations"), "Localization");
            if (localizations != null)
            {
                var localizationElement = localizations.FirstOrDefault(x => GetAttributeValue(x.Attribute("LanguageCultureName")).ToLower() == CurrentCulture.Instance.Get().Name.ToLower());
                if (localizationElement != null)
                {
                    text = GetAttributeValue(localizationElement.Attribute("Text"));
                }
            }

            if (text == null)
            {
                text = GetAttributeValue(xElement.Attribute("Text"));
            }

            return text;
        }

        /// <summary>
        /// Needs SQLField and a statement like GetCustomConfigurationSqlParameters, but skips
        /// localization and sets Text to an empty string. It also carries the Type attribute, which
        /// may be null.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomConfigurationSqlParametersWithoutLocalization(XElement xElement, string defaultSqlStatement)
        {
            XmlConfigurationSqlParameters? customConfiguration = null;

            var sqlField = GetAttributeValue(xElement.Attribute("SQLField"));
            var type = GetAttributeValue(xElement.Attribute("Type"));
            var sqlElement = xElement.Descendants("SQLStatement").FirstOrDefault();
            string statement = sqlElement != null ? ((sqlElement.FirstNode as XText)?.Value ?? defaultSqlStatement) : defaultSqlStatement;

            if (sqlField != null && statement != null)
            {
                customConfiguration = new XmlConfigurationSqlParameters
                {
                    SqlStatement = statement,
                    SqlField = sqlField,
                    Text = string.Empty,
                    Type = type
                };
            }

            return customConfiguration;
        }

        /// <summary>
        /// Finds the customElement element under any Customization element and returns the text of
        /// its direct SQLStatement child, or null. SingleOrDefault throws if more than one such
        /// element exists.
        /// </summary>
        internal string GetDefaultSqlStatement(XDocument customizationDocument, string customElement)
        {
            var customOrderStatistics = customizationDocument.Descendants("Customization").Descendants(customElement).SingleOrDefault();

            return GetDefaultSqlStatementCommand(customElement, customOrderStatistics);
        }

        /// <summary>
        /// Variant for an element already in hand: its local name serves as the parent name to
        /// match.
        /// </summary>
        internal string GetDefaultSqlStatement(XElement parentCustomizationElement)
        {
            return GetDefaultSqlStatementCommand(parentCustomizationElement.Name.LocalName, parentCustomizationElement);
        }

        /// <summary>
        /// Flattens the descendants of several elements into one list: all descendants when
        /// nameElement is null, otherwise only those with that name. Null xElements yields an empty
        /// list, never null.
        /// </summary>
        internal IEnumerable<XElement> GetAllElements(IEnumerable<XElement> xElements, string nameElement)
        {
            var elements = new List<XElement>();

            if (xElements != null)
            {
                if (nameElement == null)
                {
                    foreach (var element in xElements)
                    {
                        elements.AddRange(element.Descendants());
                    }
                }
                else
                {
                    foreach (var element in xElements)
                    {
                        elements.AddRange(element.Descendants(nameElement).ToList());
                    }
                }
            }

            return elements;
        }

        internal string GetAttributeValue(XAttribute attribute)
        {
            string attributeValue = null;

            if (attribute != null)
            {
                attributeValue = attribute.Value;
            }

            return attributeValue;
        }

        /// <summary>
        /// Updates CFG_DataSD when a row for name, kind and user exists, otherwise inserts a new
        /// row. Only the insert, together with generating its id, runs inside
        /// ExecuteWithinTransaction.
        /// </summary>
        internal void SaveConfigurationForUser(string configurationName, User user, string configurationXml)
        {
                if (CheckIfConfigurationExistsForUser(configurationName, user.UserInternalId))
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateConfigurationForUserSqlStatement, true, 
                        new DbIntParameter("userId", user.UserInternalId), new DbStringParameter("cfgName", configurationName), new DbStringParameter("cfgKind", ConfigurationDesc), new DbStringParameter("newConfig", configurationXml));
                    return;
                }

                DatabaseContext.Current.Database.ExecuteWithinTransaction(() => {
                    // The id comes from a DatabaseIdGenerator built for the user's device and the
                    // Config table, so the insert needs no id from the caller.
                    var idGenerator = new DatabaseIdGenerator(user.Device);
                    var configId = idGenerator.GenerateTabId(DatabaseTable.Config);
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertConfigurationForUserSqlStatement, true,
                        new DbIntParameter("newId", configId),
                        new DbStringParameter("cfgName", configurationName), new DbStringParameter("cfgKind", ConfigurationDesc),
                        new DbIntParameter("userId", user.UserInternalId),
                        new DbStringParameter("cfgXml", configurationXml));
                });
        }

        /// <summary>
        /// True when a Config row exists for this name, the kind Configuration and this user.
        /// </summary>
        private bool CheckIfConfigurationExistsForUser(string configurationName, int userInternalId)
        {
            bool configurationFound;

            using (var configReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckIfConfigurationExistsForUserSqlStatement, true, 
                        new DbStringParameter("@cfgName", configurationName), new DbStringParameter("@cfgKind", ConfigurationDesc), new DbIntParameter("@userId", userInternalId)))
            {
                configurationFound = configReaderRow != null;
            }

            return configurationFound;
        }

        /// <summary>
        /// Returns the text of the first SQLStatement whose direct parent is named customElement,
        /// so statements nested deeper inside child elements are skipped. Returns null if there is
        /// none or if its first node is not text.
        /// </summary>
        private string GetDefaultSqlStatementCommand(string customElement, XElement customOrderStatistics)
        {
            string defaultSqlStatement = null;

            if (customOrderStatistics != null)
            {
                // Comparing Name with a string converts the string to an XName without a
                // namespace, so a parent in an XML namespace never matches.
                var sqlStatement = customOrderStatistics.Descendants("SQLStatement").FirstOrDefault(x => x.Parent != null && x.Parent.Name == customElement);

                if (sqlStatement != null)
                {
                    var sqlStatementText = sqlStatement.FirstNode as XText;
                    if (sqlStatementText != null)
                    {
                        defaultSqlStatement = sqlStatementText.Value;
                    }
                }
            }

            return defaultSqlStatement;
        }

        /// <summary>
        /// Parses the named column of readerRow into xDocument. A null row or blank value returns
        /// true with a null document; only a parse exception returns false, also with a null
        /// document, so callers must check both.
        /// </summary>
        private bool GetDocument(DbDataReaderRow readerRow, string documentFieldName, out XDocument xDocument)
        {
            xDocument = null;
            var isDocumentValid = true;

            if (readerRow != null)
            {
                string xmlConfigValue = readerRow.GetStringValue(documentFieldName);

                if (!string.IsNullOrWhiteSpace(xmlConfigValue))
                {
                    try
                    {
                        xDocument = XDocument.Parse(xmlConfigValue.Trim());
                    }
                    catch (Exception)
                    {
                        xDocument = null;
                        isDocumentValid = false;
                    }
                }
            }

            return isDocumentValid;
        }

        /// <summary>
        /// String counterpart of the row-based GetDocument, with the same rules for blank input and
        /// parse failures.
        /// </summary>
        private bool GetDocument(string configValue, out XDocument xDocument)
        {
            xDocument = null;
            var isDocumentValid = true;

            if (!string.IsNullOrWhiteSpace(configValue))
            {
                try
                {
                    xDocument = XDocument.Parse(configValue.Trim());
                }
                catch (Exception)
                {
                    xDocument = null;
                    isDocumentValid = false;
                }
            }

            return isDocumentValid;
        }
    }
} 
