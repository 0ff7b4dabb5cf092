/*
 * Loads the monitoring configuration and customization XML documents, decides which error state
 * they are in, and supplies SQL statements and default database parameters drawn from them. The
 * constructor loads both documents through InitConfiguration.
 * CheckConfigurationAndCustomizationValidation then inspects that loaded state in a fixed priority
 * order. SwitchUsedConfigurationToDefaultConfiguration can replace the configuration with an
 * embedded default and drop the customization. Custom calculation SQL is cached in a static
 * dictionary that every instance shares until ClearCache runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings.Repository
{
    internal class MonitoringConfigurationRepository : ConfigurationRepository
    {
        /// <summary>
        /// Source of the answer, definition, user, customer and sales team ids that
        /// GetDefaultParameters binds.
        /// </summary>
        private readonly IMonitoringAnswerInternal _monitoringAnswer;

        /// <summary>
        /// Parameter names that customization SQL can reference; GetDefaultParameters binds a value
        /// to each of them.
        /// </summary>
        internal const string CustomizationParameterMonitoringAnswerInternalId = "@MonitoringAnswerInternalId";
        internal const string CustomizationParameterMonitoringDefinitionInternalId = "@MonitoringDefinitionInternalId";
        internal const string CustomizationParameterUserInternalId = "@UserInternalId";
        internal const string CustomizationParameterCustomerInternalId = "@CustomerInternalId";
        internal const string CustomizationParameterSalesTeamInternalId = "@SalesTeamInternalId";
        internal const string CustomizationParameterProductInternalId = "@ProductInternalId";
        internal const string CustomizationParameterMonitoringQuestionInternalId = "@MonitoringQuestionInternalId";

        /// <summary>
        /// Wraps a custom sorting statement so CheckQuery can test it against Product; for example,
        /// a statement of Name desc becomes select 1 from Product as ProductCustomSorting order by
        /// Name desc.
        /// </summary>
        private const string VerifySortingStatement = "select 1 from Product as ProductCustomSorting order by {0}";

        /// <summary>
        /// Highest configuration version accepted; a loaded configuration with a higher version
        /// attribute is reported as ConfigurationVersionHigherThanExpected.
        /// </summary>
        private const string ActualVersion = "1.3";
        /// <summary>
        /// The embedded resource is parsed only on first access, through DefaultConfigurationXml or
        /// the switch to the default.
        /// </summary>
        private readonly Lazy<XDocument> _defaultConfiguration;
        private readonly XmlConfigurationRepository _documentConfigurationRepository;
        /// <summary>
        /// Static, so entries are shared by all instances; ids with no matching element are stored
        /// too, as an empty string.
        /// </summary>
        private static Dictionary<string, string> _cacheCustomMonitoringCalculations = new Dictionary<string, string>();
        private XDocument _configurationDocument;
        private XDocument _customizationDocument;
        /// <summary>
        /// Set only by InitConfiguration and read by the validation check.
        /// </summary>
        private bool _corruptedConfiguration;
        private bool _corruptedCustomization;

        internal MonitoringConfigurationRepository(IMonitoringAnswerInternal monitoringAnswer)
        {
            _monitoringAnswer = monitoringAnswer;
            _documentConfigurationRepository = new XmlConfigurationRepository();
            _defaultConfiguration = new Lazy<XDocument>(() => XmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Monitorings.CommonHFEConfiguration.MonitoringConfiguration.xml"));
            InitConfiguration();
        }

        internal void InitConfiguration()
        {
            // A document counts as corrupted only when loading failed and it came back null; a
            // null document after a successful load is treated as missing or absent instead.
            bool loaded = XmlConfigurationRepository.InitConfiguration("Monitoring", out _configurationDocument, out _customizationDocument);
            _corruptedConfiguration = !loaded && _configurationDocument == null;
            _corruptedCustomization = !loaded && _customizationDocument == null;
        }

        internal string ConfigurationXml
        {
            get
            {
                // Null when no configuration document is loaded.
                if (_configurationDocument == null)
                    return null;
                return _configurationDocument.ToString();
            }
        }

        internal string DefaultConfigurationXml => _defaultConfiguration.Value.ToString();

        /// <summary>
        /// Each check after the first runs only while the result is still EverythingOk, so the
        /// earliest failure wins; for example, a corrupted configuration is reported even when the
        /// customization is also corrupted.
        /// </summary>
        internal MonitoringConfigurationAndCustomizationError CheckConfigurationAndCustomizationValidation()
        {
            MonitoringConfigurationAndCustomizationError error = MonitoringConfigurationAndCustomizationError.EverythingOk;

            // Read before the checks run; it is null without a document, which the
            // missing-configuration check reports first.
            string configurationVersion = _configurationDocument != null
               ? XmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration")
               : null;

            // configuration file is corrupted
            if (_corruptedConfiguration)
                error = MonitoringConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;

            // missing configuration file
            if (error == MonitoringConfigurationAndCustomizationError.EverythingOk && _configurationDocument == null)
                error = MonitoringConfigurationAndCustomizationError.MissingConfiguration;

            // missing configuration version (attribute version in Configuration element of configuration xml)
            if (error == MonitoringConfigurationAndCustomizationError.EverythingOk && configurationVersion == null)
                error = MonitoringConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;

            // customization file is corrupted
            if (error == MonitoringConfigurationAndCustomizationError.EverythingOk && _corruptedCustomization)
                error = MonitoringConfigurationAndCustomizationError.CorruptedCustomization;

            // missing referenced custom sorting element in customization xml
            if (error == MonitoringConfigurationAndCustomizationError.EverythingOk)
                error = CheckMissingCustomizationOrElements();

            // configuration version is higher
            if (error == MonitoringConfigurationAndCustomizationError.EverythingOk && XmlConfigurationRepository.IsConfigurationVersionHigher(configurationVersion, ActualVersion))
                error = MonitoringConfigurationAndCustomizationError.ConfigurationVersionHigherThanExpected;

            return error;
        }

        /// <summary>
        /// Afterwards customization lookups find nothing: product sorting logs
        /// MissingReferencedCustomization and returns null. Calculation ids already in the static
        /// cache still return their earlier statements.
        /// </summary>
        internal void SwitchUsedConfigurationToDefaultConfiguration()
        {
            _configurationDocument = _defaultConfiguration.Value;
            _customizationDocument = null;
        }

        /// <summary>
        /// Gives an empty string when there is no customization, no CustomParameter with this Id,
        /// or no parameters could be read. The first result for an id is cached and returned from
        /// then on until ClearCache.
        /// </summary>
        internal string GetSqlStatementForCustomMonitoringCalculation(string customMacroId)
        {
            if (!_cacheCustomMonitoringCalculations.ContainsKey(customMacroId))
            {
                string sqlRequestFromMacro = string.Empty;
                if (_customizationDocument != null)
                {
                    XElement calculationElement = GetCustomCustomMonitoringCalculationsElement(customMacroId);

                    if (calculationElement != null)
                    {
                        // The empty string is passed as the default statement.
                        var customMonitoringCalculationParameters = XmlConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(calculationElement, sqlRequestFromMacro);
                        if (customMonitoringCalculationParameters != null)
                            sqlRequestFromMacro = customMonitoringCalculationParameters.Value.SqlStatement;
                    }
                }

                _cacheCustomMonitoringCalculations.Add(customMacroId, sqlRequestFromMacro);
            }

            return _cacheCustomMonitoringCalculations[customMacroId];
        }

        /// <summary>
        /// Gives null and logs a warning when the customization is absent or has no CustomSorting
        /// element with this Id.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomMonitoringProductSorting(string extensionId)
        {
            XmlConfigurationSqlParameters? sqlParameters = null;
            if (_customizationDocument != null)
            {
                // Default statement taken from the customization's CustomProductSortingItems
                // element, passed as the fallback.
                string defaultSqlStatement = GetDefaultSqlStatement("CustomProductSortingItems");
                XElement customSortingElement = GetCustomMonitoringProductSortingElement(extensionId);
                if (customSortingElement != null)
                {
                    sqlParameters = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(customSortingElement, defaultSqlStatement);
                }
                else
                {
                    LogWarning(MonitoringConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(MonitoringConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return sqlParameters;
        }

        /// <summary>
        /// Builds one parameter per constant above, so customization SQL can use any of them;
        /// product and question ids may be null, and so may the customer id when no customer is
        /// set.
        /// </summary>
        internal List<DbParameter> GetDefaultParameters(int? productInternalId, int? monitoringQuestionInternalId)
        {
            var parameters = new List<DbParameter>();

            // An answer not yet stored has no MonitoringAnswerInternalId, so its temporary id is
            // bound instead, as a string.
            string monitoringAnswerInternalId = _monitoringAnswer.MonitoringAnswerInternalId == null
                ? _monitoringAnswer.TemporaryAnswerInternalId.ToString()
                : _monitoringAnswer.MonitoringAnswerInternalId.Value.ToString();

            parameters.Add(new DbStringParameter(CustomizationParameterMonitoringAnswerInternalId, monitoringAnswerInternalId, true));
            parameters.Add(new DbIntParameter(CustomizationParameterMonitoringDefinitionInternalId, _monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId));
            parameters.Add(new DbIntParameter(CustomizationParameterUserInternalId, _monitoringAnswer.UserId));
            parameters.Add(new DbIntParameter(CustomizationParameterCustomerInternalId, _monitoringAnswer.Customer?.CustomerInternalId));
            parameters.Add(new DbIntParameter(CustomizationParameterSalesTeamInternalId, _monitoringAnswer.MonitoringSalesTeamId));
            parameters.Add(new DbIntParameter(CustomizationParameterProductInternalId, productInternalId));
            parameters.Add(new DbIntParameter(CustomizationParameterMonitoringQuestionInternalId, monitoringQuestionInternalId));
            return parameters;
        }

        /// <summary>
        /// Static: clears cached calculation statements for every instance, so later calls read the
        /// current customization again.
        /// </summary>
        internal static void ClearCache()
        {
            _cacheCustomMonitoringCalculations.Clear();
        }

        /// <summary>
        /// Every CustomSorting entry under MonitoringProductSorting in the configuration must match
        /// a CustomSorting element in the customization by Id. A missing element ends the loop at
        /// once. Wrong SQL only sets the result and the loop goes on, so a later missing element
        /// replaces it. For example, A with bad SQL and then B missing gives
        /// MissingReferencedElementInCustomization.
        /// </summary>
        private MonitoringConfigurationAndCustomizationError CheckMissingCustomizationOrElements()
        {
            MonitoringConfigurationAndCustomizationError error = MonitoringConfigurationAndCustomizationError.EverythingOk;

            var monitoringProductSortingElements = GetMonitoringProductSortingElements().Where(x => x.Name == "CustomSorting").ToList();

            if (monitoringProductSortingElements.Count > 0)
            {
                // Any CustomSorting reference needs a customization document.
                if (_customizationDocument == null)
                {
                    error = MonitoringConfigurationAndCustomizationError.MissingReferencedCustomization;
                }
                else
                {
                    foreach (XElement reglementationCustomSortElement in monitoringProductSortingElements)
                    {
                        XElement customSortingElement = GetCustomMonitoringProductSortingElement(GetAttributeValue(reglementationCustomSortElement.Attribute("Id")));

                        if (customSortingElement != null)
                        {
                            var inventoryCustomSortingParameters = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(customSortingElement, GetDefaultSqlStatement("CustomProductSortingItems"));
                            // Fails when the parameters cannot be read or the wrapped statement
                            // does not pass CheckQuery.
                            if (!inventoryCustomSortingParameters.HasValue || !DatabaseContext.Current.Database.CheckQuery(string.Format(VerifySortingStatement, inventoryCustomSortingParameters.Value.SqlStatement)))
                            {
                                error = MonitoringConfigurationAndCustomizationError.WrongSqlInCustomization;
                            }
                        }
                        else
                        {
                            error = MonitoringConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                            break;
                        }
                    }
                }
            }

            return error;
        }

        private XElement GetCustomCustomMonitoringCalculationsElement(string parameterId)
        {
            // Walks Customization, then CustomMonitoringCalculations, then CustomParameter, and
            // takes the first element whose Id matches, so later duplicates are ignored.
            var customElements = GetAllElements(_customizationDocument.Descendants("Customization"), "CustomMonitoringCalculations");
            return GetAllElements(customElements, "CustomParameter").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == parameterId);
        }

        /// <summary>
        /// Reads _customizationDocument, so callers check it for null first.
        /// </summary>
        private string GetDefaultSqlStatement(string customElement)
        {
            return _documentConfigurationRepository.GetDefaultSqlStatement(_customizationDocument, customElement);
        }

        private XElement GetCustomMonitoringProductSortingElement(string extensionId)
        {
            // Same walk as the calculation lookup, through CustomProductSortingItems to
            // CustomSorting; the first Id match wins.
            var customElements = GetAllElements(_customizationDocument.Descendants("Customization"), "CustomProductSortingItems");
            return GetAllElements(customElements, "CustomSorting").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private IEnumerable<XElement> GetMonitoringProductSortingElements()
        {
            // Descendants() returns elements at every depth under MonitoringProductSorting, so
            // nested elements are included before the CustomSorting name filter.
            return _configurationDocument.Descendants("Configuration").Descendants("MonitoringProductSorting").Descendants().ToList();
        }
         private void LogWarning(MonitoringConfigurationAndCustomizationError monitoringConfigurationAndCustomizationError)
        {
            // The enum name is prefixed with a fixed label, so log entries can be told apart.
            BusinessLayerStateInternal.Instance.LogWarning("MonitoringConfigurationAndCustomizationError : " + monitoringConfigurationAndCustomizationError);
        }
    }
}
