/*
 * Base for a named JSON configuration that is loaded from the database during construction, with a
 * default document read lazily from an embedded resource. InitConfiguration stores the parsed
 * document, or null, and records a parse failure as corruption. Validate checks in a fixed
 * priority: corruption, a missing document, the subclass's mandatory-field test, a numeric version
 * attribute, and whether that version is higher than expected. It returns the first failure found.
 * SwitchToDefault replaces the loaded document with the default, so later calls to Validate and
 * Configuration judge and show the default.
 */
using System;
using Newtonsoft.Json.Linq;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public abstract class JsonConfiguration
    {
        private readonly Lazy<JObject> _defaultConfiguration;
        private readonly string _actualVersion;

        private JObject _configurationDocument;
        private bool _corruptedConfiguration;
        private readonly JsonConfigurationRepository _jsonConfigurationRepository;
        private readonly string _configName;

        protected JsonConfiguration(string configName, string actualVersion, string defaultConfigPath)
        {
            _actualVersion = actualVersion;
            _configName = configName;
            _jsonConfigurationRepository = new JsonConfigurationRepository();
            // Lazy, so the resource is read only on first use by DefaultConfiguration or
            // SwitchToDefault.
            _defaultConfiguration = new Lazy<JObject>(() => _jsonConfigurationRepository.GetJsonDocument(defaultConfigPath));

            // Runs inside the base constructor, before any subclass constructor body has executed.
            InitConfiguration();
        }

        public string Configuration
        {
            get
            {
                if (_configurationDocument == null)
                {
                    return null;
                }
                return _configurationDocument.ToString();
            }
        }

        internal string DefaultConfiguration
        {
            get
            {
                return _defaultConfiguration.Value.ToString();
            }
        }

        public JsonConfigurationError Validate()
        {
            JsonConfigurationError result = JsonConfigurationError.EverythingOk;
            var configurationVersion = _configurationDocument != null ? _jsonConfigurationRepository.GetConfigurationVersion(_configurationDocument) : null;

            if (_corruptedConfiguration)
            {
                result = JsonConfigurationError.CorruptedConfiguration;
            }

            if (result == JsonConfigurationError.EverythingOk && _configurationDocument == null)
            {
                result = JsonConfigurationError.MissingConfiguration;
            }

            // Reached only with a non-null document, because a null document was already reported
            // as MissingConfiguration.
            if (result == JsonConfigurationError.EverythingOk && !ContainsMandatoryFields(_configurationDocument))
            {
                result = JsonConfigurationError.MissingMandatoryFields;
            }

            if (result == JsonConfigurationError.EverythingOk && configurationVersion == null)
            {
                result = JsonConfigurationError.VersionAttributeIsMissing;
            }

            if (result == JsonConfigurationError.EverythingOk && _jsonConfigurationRepository.IsConfigurationVersionHigher(configurationVersion, _actualVersion))
            {
                result = JsonConfigurationError.ConfigurationVersionHigherThanExpected;
            }

            return result;
        }

        public void SwitchToDefault()
        {
            // Assigns the lazy default instance itself, not a copy. _corruptedConfiguration is not
            // reset, so after a failed read Validate still reports CorruptedConfiguration.
            _configurationDocument = _defaultConfiguration.Value;
        }

        protected abstract bool ContainsMandatoryFields(JObject configuration);

        internal void InitConfiguration()
        {
            // A missing row or blank text leaves a null document and counts as success. Only text
            // that fails to parse sets the corrupted flag.
            var readingSuccessful = _jsonConfigurationRepository.InitConfiguration(_configName, out _configurationDocument);
            _corruptedConfiguration = !readingSuccessful;
        }
    }
}
