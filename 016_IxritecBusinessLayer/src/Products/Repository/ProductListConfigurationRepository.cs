/*
 * Holds one product list configuration: the stored XML document loaded by name, an embedded
 * default document, and the version this code expects. The constructor picks the default resource
 * and the expected version from the name, then loads the stored document. Callers then run
 * CheckConfigurationValidation and may call SwitchUsedConfigurationToDefaultConfiguration to fall
 * back to the default.
 */
using System;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Products.Repository
{
    internal class ProductListConfigurationRepository
    {
        internal const string ConfigNameListedProductList = "ListedProductList";
        internal const string ConfigNamePowerProductList = "PowerProductList";
        internal const string ConfigNameProductList = "ProductList";
        private const string ActualVersionListedProductList = "1.0";
        private const string ActualVersionPowerProductList = "1.0";
        private const string ActualVersionProductList = "1.0";
        private readonly XmlConfigurationRepository _xmlConfigurationRepository;
        private readonly Lazy<XDocument> _defaultConfiguration;
        private readonly string _actualVersion;
        private XDocument _configurationDocument;
        private bool _corruptedConfiguration;
        private readonly string _configName;

        internal ProductListConfigurationRepository(string configName )
        {
            _xmlConfigurationRepository = new XmlConfigurationRepository();
            _configName = configName;

            // Any name other than the three constants leaves _defaultConfiguration and
            // _actualVersion null.
            switch (configName)
            {
                case ConfigNameListedProductList:
                    // Lazy, so the embedded resource is read only when the default XML is first
                    // needed.
                    _defaultConfiguration = new Lazy<XDocument>(() => _xmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Products.CommonHFEConfiguration.ListedProductList.ListedProductListConfiguration.xml"));
                    _actualVersion = ActualVersionListedProductList;
                    break;
                case ConfigNamePowerProductList:
                    _defaultConfiguration = new Lazy<XDocument>(() => _xmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Products.CommonHFEConfiguration.MinimumMustListProductList.PowerProductListConfiguration.xml"));
                    _actualVersion = ActualVersionPowerProductList;
                    break;
                case ConfigNameProductList:
                    _defaultConfiguration = new Lazy<XDocument>(() => _xmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Products.CommonHFEConfiguration.ProductList.ProductListConfiguration.xml"));
                    _actualVersion = ActualVersionProductList;
                    break;
            }

            InitConfiguration();
        }

        internal void InitConfiguration()
        {
            // A false result from the XML repository marks the configuration as corrupted. Calling
            // this again reloads the document and resets the flag.
            _corruptedConfiguration = !_xmlConfigurationRepository.InitConfiguration(_configName, out _configurationDocument);
        }

        internal string ConfigurationXml
        {
            get
            {
                // Null when no document is held.
                return _configurationDocument?.ToString();
            }
        }

        internal string DefaultConfigurationXml
        {
            get
            {
                return _defaultConfiguration.Value.ToString();
            }
        }

        /// <summary>
        /// Checks run in order and the first failure wins: the corrupted flag, then a missing
        /// document, then a missing version read under "Configuration", then a stored version above
        /// the expected one. For example, a corrupted load that also left no document still reports
        /// CorruptedConfiguration.
        /// </summary>
        internal ProductListConfigurationError CheckConfigurationValidation()
        {
            ProductListConfigurationError errorResult = ProductListConfigurationError.EverythingOk;
            // get Configuration version
            string configurationVersion = _configurationDocument != null
                ? _xmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration")
                : null;

            // 1. Configuration is corrupted
            if (_corruptedConfiguration)
            {
                errorResult = ProductListConfigurationError.CorruptedConfiguration;
            }

            // 2. Configuration is null
            if (errorResult == ProductListConfigurationError.EverythingOk && _configurationDocument == null)
            {
                errorResult = ProductListConfigurationError.MissingConfiguration;
            }

            // 3. Configuration version is missing
            if (errorResult == ProductListConfigurationError.EverythingOk && configurationVersion == null)
            {
                errorResult = ProductListConfigurationError.CorruptedConfiguration;
            }

            if (errorResult == ProductListConfigurationError.EverythingOk &&
                _xmlConfigurationRepository.IsConfigurationVersionHigher(configurationVersion, _actualVersion))
            {
                errorResult = ProductListConfigurationError.ConfigurationVersionHigherThanExpected;
            }

            return errorResult;
        }

        /// <summary>
        /// Only replaces the document in use; _corruptedConfiguration is left unchanged, so a later
        /// check still reports corruption if the last load failed.
        /// </summary>
        internal void SwitchUsedConfigurationToDefaultConfiguration()
        {
            _configurationDocument = _defaultConfiguration.Value;
        }
    }
}
