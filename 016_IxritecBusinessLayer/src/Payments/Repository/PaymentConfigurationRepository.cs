/*
 * Holds the outgoing payment XML configuration. The constructor loads the stored document and
 * records whether that load failed, while a default document, named by resource, is read lazily on
 * first use. CheckConfigurationValidation reduces the state to a single error code, and callers
 * can replace the used document with the default.
 */
namespace Ixritec.BusinessLayer.Payments.Repository
{
    using System;
    using System.Xml.Linq;
    using Infrastructure;

    internal class PaymentConfigurationRepository
    {
        internal const string ConfigName = "OutgoingPayment";

        private const string ActualVersion = "1.0";

        private readonly XmlConfigurationRepository _xmlConfigurationRepository;

        private readonly Lazy<XDocument> _defaultConfiguration;

        private XDocument _configurationDocument;

        private bool _corruptedConfiguration;

        internal PaymentConfigurationRepository()
        {
            _xmlConfigurationRepository = new XmlConfigurationRepository();
            // The default document is read only on first access and then reused.
            _defaultConfiguration = new Lazy<XDocument>(() => _xmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Payments.CommonHFEConfiguration.OutgoingPaymentConfiguration.xml"));
            InitConfiguration();
        }

        internal void InitConfiguration()
        {
            // The out document may be null; a false return marks the configuration as corrupted,
            // and calling this method again reloads both values.
            var initConfigurationDone = _xmlConfigurationRepository.InitConfiguration(ConfigName, out _configurationDocument);

            _corruptedConfiguration = !initConfigurationDone;
        }

        internal string ConfigurationXml => _configurationDocument?.ToString();

        internal string DefaultConfigurationXml => _defaultConfiguration.Value.ToString();

        /// <summary>
        /// Checks run in order and the first failure wins: failed load, then a missing document,
        /// then a missing version, then a version that IsConfigurationVersionHigher judges above
        /// ActualVersion.
        /// </summary>
        internal PaymentConfigurationError CheckConfigurationValidation()
        {
            var result = PaymentConfigurationError.EverythingOk;
            // The version is read only when a document exists, so a missing document leaves it
            // null without a call.
            var version = _configurationDocument != null ? _xmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration") : null;

            if (_corruptedConfiguration)
            {
                result = PaymentConfigurationError.CorruptedConfiguration;
            }

            if (result == PaymentConfigurationError.EverythingOk && _configurationDocument == null)
            {
                result = PaymentConfigurationError.MissingConfiguration;
            }

            if (result == PaymentConfigurationError.EverythingOk && version == null)
            {
                result = PaymentConfigurationError.CorruptedConfiguration;
            }

            if (result == PaymentConfigurationError.EverythingOk && _xmlConfigurationRepository.IsConfigurationVersionHigher(version, ActualVersion))
            {
                result = PaymentConfigurationError.ConfigurationVersionHigherThanExpected;
            }

            return result;
        }

        /// <summary>
        /// The corrupted flag is not reset here, so a failed load still reports
        /// CorruptedConfiguration after the switch until InitConfiguration runs again.
        /// </summary>
        internal void SwitchUsedConfigurationToDefaultConfiguration()
        {
            _configurationDocument = _defaultConfiguration.Value;
        }
    }
}
