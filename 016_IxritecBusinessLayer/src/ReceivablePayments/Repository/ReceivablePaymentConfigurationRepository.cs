/*
 * Loads the receivable-payment XML configuration and its optional customization document, checks
 * that the two agree, and turns their contents into validation lists and custom SQL parameters.
 * Each constructor captures the payment, user, customer and receivable context and then calls
 * InitConfiguration, which fills both documents and the corruption flags.
 * CheckConfigurationAndCustomizationValidation reports the first problem it finds, moving from
 * corruption to a missing configuration, then customization references, then the version, and
 * checks every referenced custom SQL statement against the database. Getters that read the
 * configuration throw when it is missing, while getters that resolve customization elements log a
 * warning and return null. Custom SQL runs with named parameters built from the captured context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
    /// <summary>
    /// Holds one loaded configuration/customization pair per instance.
    /// SwitchUsedConfigurationToDefaultConfiguration can replace that pair with the embedded
    /// default, and every later call then reads the default instead.
    /// </summary>
    internal class ReceivablePaymentConfigurationRepository : ConfigurationRepository
    {
        /// <summary>
        /// Names that custom SQL statements may reference; GetCustomSqlStatementParameters binds a
        /// value to each of them.
        /// </summary>
        private const string CustomizationParameterReceivablePaymentInternalId = "@ReceivablePaymentInternalId";
        private const string CustomizationParameterUserInternalId = "@UserInternalId";
        private const string CustomizationParameterCustomerInternalId = "@CustomerInternalId";
        private const string CustomizationParameterCashMovementInternalId = "@CashMovementInternalId";
        private const string CustomizationParameterReceivableInternalId = "@ReceivableInternalId";
        private const string CustomizationParameterReceivableFilter = "@ReceivableFilter";
        private const string CustomizationParameterReceivableFilterSoldToId = "@ReceivableFilterSoldToId";
        /// <summary>
        /// Highest configuration version accepted. A document that reports a higher version fails
        /// the check with ConfigurationVersionHigherThanExpected.
        /// </summary>
        private const string ActualVersion = "1.2";
        /// <summary>
        /// The embedded default document is parsed only on first use, by DefaultConfigurationXml or
        /// by the switch to the default, and that single parsed instance is reused afterwards.
        /// </summary>
        private readonly Lazy<XDocument> _defaultConfiguration;
        private readonly string _temporaryInternalId;
        private readonly User _user;
        private readonly Customer _customer;
        private readonly int? _receivableInternalId;
        /// <summary>
        /// Both documents are overwritten by InitConfiguration and by the switch to the default
        /// configuration.
        /// </summary>
        private XDocument _configurationDocument;
        private XDocument _customizationDocument;
        /// <summary>
        /// True only when loading failed and left the matching document null;
        /// CheckConfigurationAndCustomizationValidation reads these flags.
        /// </summary>
        private bool _corruptedConfiguration;
        private bool _corruptedCustomization;

        /// <summary>
        /// Used for a payment being edited. The temporary payment id is kept and there is no
        /// receivable id.
        /// </summary>
        internal ReceivablePaymentConfigurationRepository(EditableReceivablePayment editableReceivablePayment)
        {
            _temporaryInternalId = editableReceivablePayment.TemporaryReceivablePaymentInternalId;
            _receivableInternalId = null;
            _user = editableReceivablePayment.User;
            _customer = editableReceivablePayment.Customer;
            _defaultConfiguration = new Lazy<XDocument>(() => XmlConfigurationRepository.GetDocumentXml(
                "Ixritec.BusinessLayer.ReceivablePayments.CommonHFEConfiguration.ReceivablePaymentConfiguration.xml"));
            // Loads the documents here so that the flags and documents exist before any getter or
            // check runs.
            InitConfiguration();
        }

        /// <summary>
        /// openItem may be null; the null-conditional access then leaves the receivable id null
        /// instead of throwing.
        /// </summary>
        internal ReceivablePaymentConfigurationRepository(Customer customer, User user, OpenItem openItem)
        {
            _temporaryInternalId = null;
            _receivableInternalId = openItem?.OpenItemInternalId;
            _user = user;
            _customer = customer;
            _defaultConfiguration = new Lazy<XDocument>(() => XmlConfigurationRepository.GetDocumentXml(
                "Ixritec.BusinessLayer.ReceivablePayments.CommonHFEConfiguration.ReceivablePaymentConfiguration.xml"));
            InitConfiguration();
        }

        /// <summary>
        /// Same as the open-item constructor with no open item, so the receivable id is null.
        /// </summary>
        internal ReceivablePaymentConfigurationRepository(Customer customer, User user)
            : this(customer, user, null)
        {
        }

        /// <summary>
        /// Reading this forces the embedded default to load even if it is never switched in.
        /// </summary>
        internal string DefaultConfigurationXml => _defaultConfiguration.Value.ToString();

        /// <summary>
        /// Returns null rather than throwing when no configuration document is loaded.
        /// </summary>
        internal string ConfigurationXml
        {
            get
            {
                string retString = null;
                if (_configurationDocument != null)
                {
                    retString = _configurationDocument.ToString();
                }
                return retString;
            }
        }

        /// <summary>
        /// Calling this again reloads both documents, including after a switch to the default
        /// configuration.
        /// </summary>
        internal void InitConfiguration()
        {
            bool success = XmlConfigurationRepository.InitConfiguration("ReceivablePayment", out _configurationDocument,
                out _customizationDocument);
            // A flag is set only when the load reports failure and the matching document stayed
            // null. For example, a failed load that still produced the configuration but no
            // customization sets only _corruptedCustomization.
            _corruptedConfiguration = !success && (_configurationDocument == null);
            _corruptedCustomization = !success && (_customizationDocument == null);
        }

        /// <summary>
        /// Each check runs only while the result is still EverythingOk, so the first failure found
        /// is the one reported. Corruption outranks missing configuration, and the version
        /// comparison runs last.
        /// </summary>
        internal ReceivablePaymentConfigurationAndCustomizationError CheckConfigurationAndCustomizationValidation()
        {
            var retError = ReceivablePaymentConfigurationAndCustomizationError.EverythingOk;
            // The version is read once up front because it serves both the null check and the
            // final comparison; with no document it stays null.
            string configurationVersion = _configurationDocument != null
                ? XmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration")
                : null;
            if (_corruptedConfiguration)
            {
                retError = ReceivablePaymentConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }
            if ((retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk) &&
                (_configurationDocument == null))
            {
                retError = ReceivablePaymentConfigurationAndCustomizationError.MissingConfiguration;
            }
            // A configuration that is present but yields no version counts as corrupted, not
            // missing.
            if ((retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk) &&
                (configurationVersion == null))
            {
                retError = ReceivablePaymentConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }
            if ((retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk) &&
                _corruptedCustomization)
            {
                retError = ReceivablePaymentConfigurationAndCustomizationError.CorruptedCustomization;
            }

            // May run CheckQuery against the database for every referenced custom SQL statement,
            // so this step is the costly part of the check.
            if (retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk)
            {
                retError = CheckMissingCustomizationOrElements();
            }

            // Reached only when everything else passed, so a higher version is reported only for
            // otherwise valid documents.
            if ((retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk) &&
                XmlConfigurationRepository.IsConfigurationVersionHigher(configurationVersion, ActualVersion))
            {
                retError = ReceivablePaymentConfigurationAndCustomizationError.ConfigurationVersionHigherThanExpected;
            }

            return retError;
        }

        /// <summary>
        /// Dropping the customization means later custom lookups log MissingReferencedCustomization
        /// and return null. The default configuration should therefore not reference custom
        /// elements if those lookups are expected to succeed.
        /// </summary>
        internal void SwitchUsedConfigurationToDefaultConfiguration()
        {
            _configurationDocument = _defaultConfiguration.Value;
            _customizationDocument = null;
        }

        /// <summary>
        /// Returns the first row, or null when the query returns nothing or throws. Exceptions are
        /// logged as warnings and not rethrown, so callers must handle a null result.
        /// </summary>
        internal DbDataReaderRow GetResultCustomSqlStatement(string sqlStatement, string temporaryCashMovementInternalId,
            ReceivableDisplayTypeData displayTypeData = null)
        {
            DbDataReaderRow customSqlResultRow = null;
            try
            {
                customSqlResultRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(sqlStatement, true,
                    GetCustomSqlStatementParameters(temporaryCashMovementInternalId, displayTypeData));
            }
            catch (Exception se)
            {
                LogSqlWarning(se);
            }
            return customSqlResultRow;
        }

        /// <summary>
        /// Always binds the five context parameters, with null ids passed as null values. The two
        /// filter parameters are added only when displayTypeData is given. _user and _customer are
        /// dereferenced, so both must be non-null here.
        /// </summary>
        internal DbParameter[] GetCustomSqlStatementParameters(string temporaryCashMovementInternalId = null, ReceivableDisplayTypeData displayTypeData = null)
        {
            var retDbParameters =
                new List<DbParameter>
                    {
                        new DbStringParameter(CustomizationParameterReceivablePaymentInternalId,
                            _temporaryInternalId, true),
                        new DbIntParameter(CustomizationParameterUserInternalId, _user.UserInternalId),
                        new DbIntParameter(CustomizationParameterCustomerInternalId, _customer.CustomerInternalId),
                        new DbStringParameter(CustomizationParameterCashMovementInternalId, temporaryCashMovementInternalId, true),
                        new DbIntParameter(CustomizationParameterReceivableInternalId, _receivableInternalId)
                    };
            if (displayTypeData != null)
            {
                retDbParameters.Add(new DbStringParameter(CustomizationParameterReceivableFilter, displayTypeData.DisplayType.ToString(), true));
                // A missing SoldTo binds @ReceivableFilterSoldToId to null rather than failing.
                retDbParameters.Add(new DbIntParameter(CustomizationParameterReceivableFilterSoldToId, displayTypeData.SoldTo?.CustomerInternalId));
            }
            return retDbParameters.ToArray();
        }

        /// <summary>
        /// Throws MissingConfiguration when no configuration is loaded. Otherwise it walks all
        /// descendants at any depth under ReceivablePaymentValidations and yields one entry per
        /// CustomValidation element whose Type attribute maps to a result type.
        /// </summary>
        internal IEnumerable<ValidationRepository.ReceivablePaymentValidationParameters> GetReceivablePaymentValidations()
        {
            var retList =
                new List<ValidationRepository.ReceivablePaymentValidationParameters>();
            if (_configurationDocument != null)
            {
                foreach (XElement element in GetReceivablePaymentValidationsElements())
                {
                    ReceivablePaymentValidationFailure? receivablePaymentValidationFailure = null;
                    ValidationResultType? validationResultType;
                    string customId = null;
                    // Elements with any other name keep a null failure value and are dropped by
                    // the HasValue test below. For example, two CustomValidation elements plus one
                    // other element yield at most two entries.
                    if (element.Name.ToString() == "CustomValidation")
                    {
                        receivablePaymentValidationFailure = ReceivablePaymentValidationFailure.CustomValidation;
                        customId = GetAttributeValue(element.Attribute("Id"));
                    }
                    validationResultType = XmlConfigurationRepository.GetValidationResultType(element.Attribute("Type"));

                    // A CustomValidation element whose Type gives no result type is also skipped
                    // silently.
                    if (receivablePaymentValidationFailure.HasValue && validationResultType.HasValue)
                    {
                        var receivablePaymentValidationParameters = new ValidationRepository.ReceivablePaymentValidationParameters
                        {
                            ReceivablePaymentValidationFailure = receivablePaymentValidationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };
                        retList.Add(receivablePaymentValidationParameters);
                    }
                }
            }
            else
            {
                throw new ReceivablePaymentException(ReceivablePaymentConfigurationAndCustomizationError.MissingConfiguration);
            }
            return retList;
        }

        /// <summary>
        /// Mirrors GetReceivablePaymentValidations for the CashMovementValidations section and the
        /// cash-movement failure type, including the throw when no configuration is loaded.
        /// </summary>
        internal IEnumerable<ValidationRepository.ReceivableCashMovementValidationParameters> GetCashMovementValidations()
        {
            var retList =
                new List<ValidationRepository.ReceivableCashMovementValidationParameters>();
            if (_configurationDocument != null)
            {
                foreach (XElement element in GetCashMovementValidationsElements())
                {
                    ReceivableCashMovementValidationFailure? receivableCashMovementValidationFailure = null;
                    ValidationResultType? validationResultType;
                    string customId = null;
                    if (element.Name.ToString() == "CustomValidation")
                    {
                        receivableCashMovementValidationFailure = ReceivableCashMovementValidationFailure.CustomValidation;
                        customId = GetAttributeValue(element.Attribute("Id"));
                    }
                    validationResultType = XmlConfigurationRepository.GetValidationResultType(element.Attribute("Type"));

                    if (receivableCashMovementValidationFailure.HasValue && validationResultType.HasValue)
                    {
                        var receivableCashMovementValidationParameters = new ValidationRepository.ReceivableCashMovementValidationParameters
                        {
                            ReceivableCashMovementValidationFailure = receivableCashMovementValidationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };
                        retList.Add(receivableCashMovementValidationParameters);
                    }
                }
            }
            else
            {
                throw new ReceivablePaymentException(ReceivablePaymentConfigurationAndCustomizationError.MissingConfiguration);
            }
            return retList;
        }

        /// <summary>
        /// Resolves a CustomValidation Id to its SQL parameters. The section's default statement is
        /// passed along with the element to GetCustomConfigurationSqlParameters. A missing
        /// customization or Id is logged and returns null instead of throwing.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomReceivablePaymentValidation(string extensionId)
        {
            XmlConfigurationSqlParameters? retCustomSqlStatement = null;
            if (_customizationDocument != null)
            {
                string defaultSqlStatement = GetDefaultSqlStatement("CustomReceivablePaymentValidations");
                XElement element = GetCustomReceivablePaymentValidationElement(extensionId);
                if (element != null)
                {
                    retCustomSqlStatement =
                        XmlConfigurationRepository.GetCustomConfigurationSqlParameters(element, defaultSqlStatement);
                }
                else
                {
                    LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization);
            }
            return retCustomSqlStatement;
        }

        /// <summary>
        /// Same lookup as GetCustomReceivablePaymentValidation, but in the
        /// CustomCashMovementValidations section.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomCashMovementValidation(string extensionId)
        {
            XmlConfigurationSqlParameters? retCustomSqlStatement = null;
            if (_customizationDocument != null)
            {
                string defaultSqlStatement = GetDefaultSqlStatement("CustomCashMovementValidations");
                XElement element = GetCustomCashMovementValidationElement(extensionId);
                if (element != null)
                {
                    retCustomSqlStatement =
                        XmlConfigurationRepository.GetCustomConfigurationSqlParameters(element, defaultSqlStatement);
                }
                else
                {
                    LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization);
            }
            return retCustomSqlStatement;
        }

        /// <summary>
        /// Throws when no configuration is loaded. It returns null both for
        /// BuiltInAvailableReceivables and when the first element has any other name or is absent;
        /// only CustomAvailableReceivables resolves custom SQL through its Id.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomAvailableReceivables()
        {
            XmlConfigurationSqlParameters? retCustomSqlStatement = null;
            if (_configurationDocument != null)
            {
                XElement element = GetAvailableReceivablesElement();
                switch (element?.Name.ToString())
                {
                    case "BuiltInAvailableReceivables":
                        retCustomSqlStatement = null;
                        break;
                    case "CustomAvailableReceivables":
                        retCustomSqlStatement = GetCustomAvailableReceivables(GetAttributeValue(element.Attribute("Id")));
                        break;
                }
            }
            else
            {
                throw new ReceivablePaymentException(ReceivablePaymentConfigurationAndCustomizationError.MissingConfiguration);
            }
            return retCustomSqlStatement;
        }

        /// <summary>
        /// Thin pass-through so callers fill message macros from a query row without touching
        /// XmlConfigurationRepository.
        /// </summary>
        internal string ReplaceMacroValidation(string msgText, DbDataReaderRow readerRow)
        {
            return XmlConfigurationRepository.ReplaceMacro(msgText, readerRow);
        }

        /// <summary>
        /// Resolves a CustomFlag Id under CustomReceivableFlags. A missing customization or element
        /// is logged and returns null.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomReceivableFlag(string extensionId)
        {
            XmlConfigurationSqlParameters? retCustomSqlStatement = null;
            if (_customizationDocument != null)
            {
                string defaultSqlStatement = GetDefaultSqlStatement("CustomReceivableFlags");
                XElement element = GetCustomReceivableFlagElement(extensionId);
                if (element != null)
                {
                    retCustomSqlStatement =
                        XmlConfigurationRepository.GetCustomConfigurationSqlParameters(element, defaultSqlStatement);
                }
                else
                {
                    LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization);
            }
            return retCustomSqlStatement;
        }

        /// <summary>
        /// The default statement comes from the CustomAvailableReceivables section, while the
        /// element itself is looked up under CustomGeneralSettings by
        /// GetCustomAvailableReceivablesPriceElement.
        /// </summary>
        private XmlConfigurationSqlParameters? GetCustomAvailableReceivables(string extensionId)
        {
            XmlConfigurationSqlParameters? retCustomSqlStatement = null;
            if (_customizationDocument != null)
            {
                string defaultSqlStatement = GetDefaultSqlStatement("CustomAvailableReceivables");
                XElement element = GetCustomAvailableReceivablesPriceElement(extensionId);
                if (element != null)
                {
                    retCustomSqlStatement =
                        XmlConfigurationRepository.GetCustomConfigurationSqlParameters(element, defaultSqlStatement);
                }
                else
                {
                    LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization);
            }
            return retCustomSqlStatement;
        }

        /// <summary>
        /// Requires a non-null configuration document. ToList materializes the sequence so the
        /// callers' repeated enumeration and filtering see a fixed list.
        /// </summary>
        private IEnumerable<XElement> GetReceivablePaymentValidationsElements()
        {
            return _configurationDocument.Descendants("Configuration").Descendants("ReceivablePaymentValidations").Descendants().ToList();
        }

        private IEnumerable<XElement> GetCashMovementValidationsElements()
        {
            return _configurationDocument.Descendants("Configuration").Descendants("CashMovementValidations").Descendants().ToList();
        }

        /// <summary>
        /// Requires a non-null customization document. When several Validation elements share an
        /// Id, only the first one in document order is returned.
        /// </summary>
        private XElement GetCustomReceivablePaymentValidationElement(string extensionId)
        {
            IEnumerable<XElement> customReceivablePaymentValidations
                = GetAllElements(_customizationDocument.Descendants("Customization"), "CustomReceivablePaymentValidations");
            return GetAllElements(customReceivablePaymentValidations, "Validation")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomCashMovementValidationElement(string extensionId)
        {
            IEnumerable<XElement> customReceivablePaymentValidations
                = GetAllElements(_customizationDocument.Descendants("Customization"), "CustomCashMovementValidations");
            return GetAllElements(customReceivablePaymentValidations, "Validation")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Searches CustomAvailableReceivables elements under CustomGeneralSettings by Id, and the
        /// first match wins.
        /// </summary>
        private XElement GetCustomAvailableReceivablesPriceElement(string extensionId)
        {
            IEnumerable<XElement> customAvailableReceivablesPrice
                = GetAllElements(_customizationDocument.Descendants("Customization"), "CustomGeneralSettings");
            return GetAllElements(customAvailableReceivablesPrice, "CustomAvailableReceivables")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// For each configuration element, resolves its Id in the customization and checks the SQL.
        /// A missing element ends the loop at once. Bad SQL is recorded but the loop goes on, so a
        /// later missing reference replaces it. For example, A with bad SQL followed by B missing
        /// returns MissingReferencedElementInCustomization.
        /// </summary>
        private ReceivablePaymentConfigurationAndCustomizationError GetOrderConfigurationAndCustomizationError(List<XElement> customConfigElements,
                string defaultSqlStatement, Func<string, XElement> getElement, Func<XElement, string, XmlConfigurationSqlParameters?> getCustomConfigurationSqlParameters)
        {
            var retError = ReceivablePaymentConfigurationAndCustomizationError.EverythingOk;
            foreach (XElement customConfigElement in customConfigElements)
            {
                XElement element = getElement(GetAttributeValue(customConfigElement.Attribute("Id")));
                if (element != null)
                {
                    var customSqlStatement = getCustomConfigurationSqlParameters(
                            element,
                            defaultSqlStatement);
                    // A null parameter result counts the same as SQL that fails the database
                    // CheckQuery.
                    if ((customSqlStatement == null) || !DatabaseContext.Current.Database.CheckQuery(
                             customSqlStatement.Value.SqlStatement))
                    {
                        retError = ReceivablePaymentConfigurationAndCustomizationError.WrongSqlInCustomization;
                    }
                }
                else
                {
                    retError = ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                    break;
                }
            }
            return retError;
        }

        /// <summary>
        /// Checks four groups in a fixed order: payment validations, cash-movement validations,
        /// available receivables, then receivable flags. It stops at the first group that fails.
        /// Any group with custom references fails with MissingReferencedCustomization when no
        /// customization document is loaded.
        /// </summary>
        private ReceivablePaymentConfigurationAndCustomizationError CheckMissingCustomizationOrElements()
        {
            var retError = ReceivablePaymentConfigurationAndCustomizationError.EverythingOk;
            // Only CustomValidation elements need the customization; other validation elements are
            // not checked here.
            var customReceivablePaymentValidations =
                GetReceivablePaymentValidationsElements().Where(x => x.Name == "CustomValidation").ToList();
            if (customReceivablePaymentValidations.Count > 0 &&
                (retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk))
            {
                if (_customizationDocument == null)
                {
                    retError = ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization;
                }
                else
                {
                    retError = GetOrderConfigurationAndCustomizationError(customReceivablePaymentValidations,
                            GetDefaultSqlStatement("CustomReceivablePaymentValidations"),
                            GetCustomReceivablePaymentValidationElement,
                            XmlConfigurationRepository.GetCustomConfigurationSqlParameters);
                }
            }
            if (retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk)
            {
                var customCashMovementValidations =
                    GetCashMovementValidationsElements().Where(x => x.Name == "CustomValidation").ToList();
                if (customCashMovementValidations.Count > 0)
                {
                    if (_customizationDocument == null)
                    {
                        retError = ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                    else
                    {
                        retError = GetOrderConfigurationAndCustomizationError(customCashMovementValidations,
                            GetDefaultSqlStatement("CustomCashMovementValidations"),
                            GetCustomCashMovementValidationElement,
                            XmlConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                }
            }
            // Guards GetAvailableReceivablesElement, which reads the configuration document
            // directly.
            if ((retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk) && (_configurationDocument != null))
            {
                XElement availableReceivables = GetAvailableReceivablesElement();
                // Only the custom variant references the customization, so any other element name
                // is treated as nothing to check.
                availableReceivables = (availableReceivables?.Name == "CustomAvailableReceivables") 
                                     ? availableReceivables : null;
                if (availableReceivables != null)
                {
                    if (_customizationDocument == null)
                    {
                        retError = ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                    else
                    {
                        // The single element is wrapped in a list so it goes through the same
                        // reference and SQL check as the validation groups.
                        retError = GetOrderConfigurationAndCustomizationError(new List<XElement>{ availableReceivables },
                            GetDefaultSqlStatement("CustomAvailableReceivables"),
                            GetCustomAvailableReceivablesPriceElement,
                            XmlConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }                        
                }
            }

            
            if (retError == ReceivablePaymentConfigurationAndCustomizationError.EverythingOk)
            {
                // Only CustomFlag elements under ReceivableFlags reference the customization;
                // other flags are ignored.
                var customReceivableFlags =
                    GetReceivableFlagsElements().Where(x => x.Name == "CustomFlag").ToList();
                if (customReceivableFlags.Count > 0)
                {
                    if (_customizationDocument == null)
                    {
                        retError = ReceivablePaymentConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                    else
                    {
                        retError = GetOrderConfigurationAndCustomizationError(customReceivableFlags,
                            GetDefaultSqlStatement("CustomReceivableFlags"),
                            GetCustomReceivableFlagElement,
                            XmlConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                }
            }

            return retError;
        }

        /// <summary>
        /// Returns the first element that GetAllElements yields, with a null name, from
        /// AvailableReceivables under GeneralSettings, or null when there is none. Requires a
        /// non-null configuration document.
        /// </summary>
        private XElement GetAvailableReceivablesElement()
        {
            IEnumerable<XElement> availableReceivables = XmlConfigurationRepository.GetAllElements(_configurationDocument.Descendants("Configuration")
                .Descendants("GeneralSettings"), "AvailableReceivables");
            return XmlConfigurationRepository.GetAllElements(availableReceivables, null).FirstOrDefault();
        }

        /// <summary>
        /// Every caller reaches this only after checking that the customization document is
        /// non-null.
        /// </summary>
        private string GetDefaultSqlStatement(string customElement)
        {
            return XmlConfigurationRepository.GetDefaultSqlStatement(_customizationDocument, customElement);
        }

        /// <summary>
        /// Requires a non-null customization document and returns the first CustomFlag under
        /// CustomReceivableFlags whose Id matches.
        /// </summary>
        private XElement GetCustomReceivableFlagElement(string extensionId)
        {
            IEnumerable<XElement> customReceivableFlags
                = GetAllElements(_customizationDocument.Descendants("Customization"), "CustomReceivableFlags");
            return GetAllElements(customReceivableFlags, "CustomFlag")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Collects every descendant under ReceivableFlags; callers filter for CustomFlag.
        /// </summary>
        private IEnumerable<XElement> GetReceivableFlagsElements()
        {
            return _configurationDocument.Descendants("Configuration").Descendants("ReceivableFlags").Descendants().ToList();
        }

        /// <summary>
        /// Logs the error enum's name with a fixed prefix; nothing is thrown.
        /// </summary>
        private void LogWarning(ReceivablePaymentConfigurationAndCustomizationError receivablePaymentConfigurationAndCustomizationError)
        {
            BusinessLayerStateInternal.Instance.LogWarning("ReceivablePaymentConfigurationAndCustomizationError : " +
                                    receivablePaymentConfigurationAndCustomizationError.ToString());
        }
        /// <summary>
        /// The null-conditional access lets a null exception log just the prefix.
        /// </summary>
        private void LogSqlWarning(Exception exception)
        {
            BusinessLayerStateInternal.Instance.LogWarning("ReceivablePaymentConfiguration sql exception : " +
                                    exception?.ToString());
        }
    }
}
