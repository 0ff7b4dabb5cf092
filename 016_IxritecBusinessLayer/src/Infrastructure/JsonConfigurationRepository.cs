/*
 * Reads configuration text from the Config table, either for everyone or for one user. It returns
 * the text as a trimmed string or as a parsed JSON object, together with a success flag. Saving
 * and version comparison are delegated to an XmlConfigurationRepository, whose ConfigurationDesc
 * also supplies the kind filter for every query. It also loads default JSON from the manifest
 * resources of the assembly that holds XmlConfigurationRepository, and extracts a numeric version
 * attribute from a JSON object.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class JsonConfigurationRepository
    {
        private const string VersionPropertyName = "version";

        private readonly XmlConfigurationRepository _xmlConfigurationRepository;

        public JsonConfigurationRepository()
        {
            _xmlConfigurationRepository = new XmlConfigurationRepository();
        }

        public bool InitConfigurationForUser(string configurationName, User user, out string configurationDocument)
        {
            // Coalesce takes the first non-null of the three data columns, and LIMIT 1 keeps a
            // single row if several match.
            const string selectStatement = @"
         select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
            and Config.USR_ID = @userId
         LIMIT 1";

            bool initValid;
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(selectStatement, true,
                new DbStringParameter("@cfgName", configurationName, true),
                new DbStringParameter("@cfgKind", XmlConfigurationRepository.ConfigurationDesc, true),
                new DbIntParameter("@userId", user.UserInternalId)))
            {
                // The string overload only trims and does not parse, so its result does not tell
                // whether the text is valid JSON.
                initValid = GetDocument(reader, "ConfigValue", out configurationDocument);
            }

            return initValid;
        }

        public bool InitConfiguration(string configurationName, out string configurationDocument)
        {
            // Same lookup as the per-user query but without the user filter.
            const string selectStatement = @"
         select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
         LIMIT 1";

            bool initValid;
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(selectStatement, true,
                new DbStringParameter("@cfgName", configurationName, true),
                new DbStringParameter("@cfgKind", XmlConfigurationRepository.ConfigurationDesc, true)))
            {
                initValid = GetDocument(reader, "ConfigValue", out configurationDocument);
            }

            return initValid;
        }

        public void SaveConfigurationForUser(string configurationName, User user, string configurationJson)
        {
            _xmlConfigurationRepository.SaveConfigurationForUser(configurationName, user, configurationJson);
        }

        internal JObject GetJsonDocument(string filePath)
        {
            string resourceContents;
            // filePath must be a manifest resource name. For an unknown name,
            // GetManifestResourceStream returns null and the StreamReader constructor throws;
            // invalid JSON makes JObject.Parse throw.
            using (var reader = new StreamReader(typeof(XmlConfigurationRepository).GetTypeInfo().Assembly.GetManifestResourceStream(filePath)))
            {
                resourceContents = reader.ReadToEnd();
            }
            return JObject.Parse(resourceContents);
        }

        internal string GetConfigurationVersion(JObject configurationDoscument)
        {
            string version = null;
            if (configurationDoscument != null)
            {
                var versionObject = configurationDoscument[VersionPropertyName];
                if (versionObject != null)
                {
                    version = versionObject.Value<string>();

                    // Keeps the text only if it parses as a decimal under the invariant culture:
                    // "1.2" is kept, while "1.2a" becomes null, which Validate reports as
                    // VersionAttributeIsMissing.
                    version = decimal.TryParse(version, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out decimal unused) ? version : null;
                }
            }

            return version;
        }

        /// <summary>
        /// Same query as the public string overload, but the text is parsed into a JObject;
        /// JsonConfiguration uses this path.
        /// </summary>
        internal bool InitConfiguration(string configurationName, out JObject configurationDocument)
        {
            const string selectStatement = @"
         select Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
           from Config
          where Config.CFG_Name = @cfgName
            and Config.CFG_Kind = @cfgKind
         LIMIT 1";

            bool initValid;
            using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(selectStatement, true,
                new DbStringParameter("@cfgName", configurationName, true),
                new DbStringParameter("@cfgKind", XmlConfigurationRepository.ConfigurationDesc, true)))
            {
                initValid = GetDocument(reader, "ConfigValue", out configurationDocument);
            }

            return initValid;
        }

        internal bool IsConfigurationVersionHigher(string configurationVersion, string actualVersion)
        {
            return _xmlConfigurationRepository.IsConfigurationVersionHigher(configurationVersion, actualVersion);
        }

        /// <summary>
        /// Returns true with a null document when the row is null or the column is null or
        /// whitespace. Otherwise it outputs the trimmed text.
        /// </summary>
        private bool GetDocument(DbDataReaderRow readerRow, string documentFieldName, out string document)
        {
            document = null;
            var initValid = true;

            if (readerRow != null)
            {
                var documentText = readerRow.GetStringValue(documentFieldName, true);
                if (!string.IsNullOrWhiteSpace(documentText))
                {
                    try
                    {
                        document = documentText.Trim();
                    }
                    catch (Exception)
                    {
                        document = null;
                        initValid = false;
                    }
                }
            }

            return initValid;
        }

        /// <summary>
        /// A null row or blank text gives a null document and true. Text that JObject.Parse
        /// rejects, including valid JSON that is not an object such as an array, gives null and
        /// false.
        /// </summary>
        private bool GetDocument(DbDataReaderRow readerRow, string documentFieldName, out JObject document)
        {
            document = null;
            var initValid = true;

            if (readerRow != null)
            {
                var documentText = readerRow.GetStringValue(documentFieldName, true);
                if (!string.IsNullOrWhiteSpace(documentText))
                {
                    try
                    {
                        document = JObject.Parse(documentText.Trim());
                    }
                    catch (Exception)
                    {
                        document = null;
                        initValid = false;
                    }
                }
            }

            return initValid;
        }
    }
}
