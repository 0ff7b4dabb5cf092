using System;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
    /// <summary>
    /// This is the repository for the Store Rating global configuration
    /// </summary>
    public class StoreRatingGlobalConfigurationRepository : ConfigurationRepository
    {
        #region Fields

        /// <summary>
        /// Both raw XML strings are loaded together, but only the configuration one is parsed and
        /// checked here; the customization string is kept and never read by this class.
        /// </summary>
        private string _configurationDocumentXml;
        private string _customizationDocumentXml;

        private XDocument _configurationDocument;

        /// <summary>
        /// Null means the configuration has not been loaded yet, and any value means it has been
        /// checked once and is reused for the lifetime of this instance.
        /// </summary>
        private StoreRatingConfigurationAndCustomizationError? _storeRatingConfigurationError;

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the Store Rating scale value from the global configuration
        /// </summary>
        public int GetStoreRatingScale()
        {
            // Loading happens lazily on the first getter call, so a failure shows up as defaults
            // here rather than as an exception.
            InitConfigurationIfNeeded();

            // initially, the store rating scale is defined as from 0 to 10
            int result = 10;

            // we want to overwrite the store rating scale only if the error is EverythingOk
            if (_storeRatingConfigurationError.Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                // Only the first PerfectStoreSettings element under a Configuration element is
                // read, and any further ones are ignored.
                XElement perfectStoreSettingsElement = _configurationDocument.Descendants("Configuration").Descendants("PerfectStoreSettings").FirstOrDefault();
                if (perfectStoreSettingsElement != null)
                {
                    // if the store rating scale is defined as from 0 to 100 we return 100
                    string? storeRatingScaleValue = GetAttributeValue(perfectStoreSettingsElement.Attribute("StoreRatingScale"));
                    // The match is exact and case-sensitive, so any other value, including
                    // "0To100" or a missing attribute, keeps the 0 to 10 scale.
                    if (storeRatingScaleValue == "0to100")
                    {
                        result = 100;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the Store Rating score value from the global configuration
        /// </summary>
        internal StoreRatingScore GetStoreRatingScore()
        {
            InitConfigurationIfNeeded();

            // initially, the store rating score is defined as Lowest
            StoreRatingScore result = StoreRatingScore.Lowest;

            // we want to overwrite the store rating score only if the error is EverythingOk
            if (_storeRatingConfigurationError.Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                XElement perfectStoreSettingsElement = _configurationDocument.Descendants("Configuration").Descendants("PerfectStoreSettings").FirstOrDefault();
                if (perfectStoreSettingsElement != null)
                {
                    string? storeRatingScoreValue = GetAttributeValue(perfectStoreSettingsElement.Attribute("StoreRatingScore"));
                    // Unknown or missing values fall back to Lowest, just as a configuration that
                    // is not EverythingOk does.
                    if (storeRatingScoreValue == "Highest")
                    {
                        result = StoreRatingScore.Highest;
                    }
                    else if (storeRatingScoreValue == "SalesTeamSequence")
                    {
                        result = StoreRatingScore.SalesTeamSequence;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the Store Rating calculation mode value from the global configuration
        /// </summary>
        internal StoreRatingCalculationMode GetStoreRatingCalculationMode()
        {
            InitConfigurationIfNeeded();

            // initially, the store rating calculation mode is defined as CalculatedKpisOnly
            StoreRatingCalculationMode result = StoreRatingCalculationMode.CalculatedKpisOnly;

            // we want to overwrite the store rating calculation mode only if the error is EverythingOk
            if (_storeRatingConfigurationError.Equals(StoreRatingConfigurationAndCustomizationError.EverythingOk))
            {
                XElement perfectStoreSettingsElement = _configurationDocument.Descendants("Configuration").Descendants("PerfectStoreSettings").FirstOrDefault();
                if (perfectStoreSettingsElement != null)
                {
                    // if the store rating calculation mode is AllKpis we return AllKpis
                    string? storeRatingCalculationModeValue = GetAttributeValue(perfectStoreSettingsElement.Attribute("StoreRatingCalculationMode"));
                    // Any value other than exactly "AllKpis" keeps CalculatedKpisOnly.
                    if (storeRatingCalculationModeValue == "AllKpis")
                    {
                        result = StoreRatingCalculationMode.AllKpis;
                    }
                }
            }

            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the needed data from configuration if they are not already loaded
        /// </summary>
        private void InitConfigurationIfNeeded()
        {
            // The load is not guarded by a lock, so two threads calling a getter at the same time
            // may both load the configuration.
            if (!_storeRatingConfigurationError.HasValue)
            {
                XmlConfigurationRepository.InitXmlString("PerfectStore", out _configurationDocumentXml, out _customizationDocumentXml);
                // The InitXmlDocument result is inverted, so a false return marks the
                // configuration as corrupted.
                bool corruptedConfiguration = !XmlConfigurationRepository.InitXmlDocument(_configurationDocumentXml, out _configurationDocument);

                _storeRatingConfigurationError = CheckConfigurationValidation(corruptedConfiguration);
            }
        }

        /// <summary>
        /// Checks the store rating configuration for different possible types of errors
        /// </summary>
        /// <param name="corruptedConfiguration">The flag for corrupted configuration set during configuration loading</param>
        /// <returns>The type of error found</returns>
        private StoreRatingConfigurationAndCustomizationError CheckConfigurationValidation(bool corruptedConfiguration)
        {
            StoreRatingConfigurationAndCustomizationError result = StoreRatingConfigurationAndCustomizationError.EverythingOk;

            // The version is read before any checks so that a null document never reaches
            // GetConfigurationVersion.
            string? global_ConfigVersion = _configurationDocument != null ? XmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration") : null;

            if (corruptedConfiguration)
            {
                result = StoreRatingConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }

            // Each check runs only while the result is still EverythingOk, so the first failure
            // found wins: corrupted, then missing, then no version, then version too new.
            if (result == StoreRatingConfigurationAndCustomizationError.EverythingOk && _configurationDocument == null)
            {
                result = StoreRatingConfigurationAndCustomizationError.MissingConfiguration;
            }

            // A document without a version is treated as corrupted, not as missing.
            if (result == StoreRatingConfigurationAndCustomizationError.EverythingOk && global_ConfigVersion == null)
            {
                result = StoreRatingConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }

            // Versions above 1.4 are rejected so that a newer format cannot be read with the old
            // rules, and all getters then return their defaults.
            if (result == StoreRatingConfigurationAndCustomizationError.EverythingOk && XmlConfigurationRepository.IsConfigurationVersionHigher(global_ConfigVersion, "1.4"))
            {
                result = StoreRatingConfigurationAndCustomizationError.ConfigurationVersionHigherThanExpected;
            }

            return result;
        }

        #endregion
    }
}
