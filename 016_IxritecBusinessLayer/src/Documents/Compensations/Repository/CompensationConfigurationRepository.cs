/*
 * Reads the XML configuration and optional customization attached to a compensation type and turns
 * them into settings for one compensation: validation rules, cancellation availability, budget
 * deduction, initial base prices and signature requirement. A constructor copies the
 * compensation's id, type, user, customer and sales team, then loads both documents; if there is
 * no type, it uses a lazily loaded default configuration. Most getters read the loaded
 * configuration. Some settings fall back to the default document when the loaded one lacks them,
 * and "Custom" entries are resolved by Id against the customization document. Validation checks
 * run in a fixed order and report the first error found. Custom SQL from the customization is run
 * with a standard set of named parameters bound from the copied compensation data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    /// <summary>
    /// Holds the loaded documents and compensation context for one compensation. The configuration
    /// and customization fields can be replaced by InitConfiguration or by switching to the
    /// default, so getters always read whatever was loaded last.
    /// </summary>
    internal class CompensationConfigurationRepository
    {
        /// <summary>
        /// Performs the document loading, element and attribute access, SQL-parameter extraction
        /// and version comparison that this class delegates.
        /// </summary>
        private readonly XmlConfigurationRepository _documentConfigurationRepository;

        /// <summary>
        /// Default configuration, loaded by its dotted resource name only the first time a fallback
        /// or DefaultConfigurationXml needs it; later uses share the same XDocument instance.
        /// </summary>
        private readonly Lazy<XDocument> _defaultConfigurationDocument;

        private readonly string _temporaryInternalId;

        private readonly CodelistItem _compensationType;

        private readonly Customer _customer;

        private readonly User _user;

        private readonly SalesTeam _salesTeam;

        /// <summary>
        /// Active configuration; null means none could be loaded, and the public getters then throw
        /// MissingConfiguration.
        /// </summary>
        private XDocument _configurationDocument;

        /// <summary>
        /// Active customization holding custom SQL elements; null is allowed, and custom lookups
        /// then log MissingReferencedCustomization and return null.
        /// </summary>
        private XDocument _customizationDocument;

        /// <summary>
        /// Set by InitConfiguration only when loading failed and left no configuration document;
        /// checked first by CheckConfigurationAndCustomizationValidation.
        /// </summary>
        private bool _corruptedConfiguration;

        /// <summary>
        /// Set by InitConfiguration only when loading failed and left no customization document.
        /// </summary>
        private bool _corruptedCustomization;

        /// <summary>
        /// Builds the repository for a draft and loads its configuration at once, so the getters
        /// can be used as soon as the constructor returns.
        /// </summary>
        internal CompensationConfigurationRepository(CompensationDraft compensationDraft)
        {
            _documentConfigurationRepository = new XmlConfigurationRepository();

            // The draft's temporary id is used as is, so custom SQL can identify a compensation
            // before it has a final id.
            _temporaryInternalId = compensationDraft.TemporaryCompensationInternalId;
            _compensationType = compensationDraft.Type;
            _user = compensationDraft.User;
            _customer = compensationDraft.Customer;
            _salesTeam = compensationDraft.SalesTeam;

            // Only the lambda is stored here; the resource is not read until the first fallback or
            // DefaultConfigurationXml call.
            _defaultConfigurationDocument = new Lazy<XDocument>(() => _documentConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Documents.Compensations.CommonHFEConfiguration.CompensationConfiguration.xml"));

            // Must come after the fields above are set, because it reads _compensationType and may
            // force the lazy default.
            InitConfiguration();
        }

        /// <summary>
        /// Same setup as the draft constructor, but the compensation id comes from the final
        /// compensation's internal id converted to a string.
        /// </summary>
        internal CompensationConfigurationRepository(FinalCompensation finalCompensation)
        {
            _documentConfigurationRepository = new XmlConfigurationRepository();

            _temporaryInternalId = finalCompensation.CompensationInternalId.ToString();
            _compensationType = finalCompensation.Type;
            _user = finalCompensation.User;
            _customer = finalCompensation.Customer;
            _salesTeam = finalCompensation.SalesTeam;

            _defaultConfigurationDocument = new Lazy<XDocument>(() => _documentConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Documents.Compensations.CommonHFEConfiguration.CompensationConfiguration.xml"));

            InitConfiguration();
        }

        /// <summary>
        /// Reading this forces the lazy default document to load.
        /// </summary>
        internal string DefaultConfigurationXml => _defaultConfigurationDocument.Value.ToString();

        /// <summary>
        /// Serialized text of the active configuration, or null when none is loaded.
        /// </summary>
        internal string ConfigurationXml
        {
            get
            {
                string configurationXml = null;
                if (_configurationDocument != null)
                {
                    configurationXml = _configurationDocument.ToString();
                }

                return configurationXml;
            }
        }

        /// <summary>
        /// Loads the configuration and customization for the compensation type's codelist item.
        /// With no type it uses the default configuration and no customization. Calling it again
        /// reloads and overwrites both documents and the corruption flags.
        /// </summary>
        internal void InitConfiguration()
        {
            if (_compensationType != null)
            {
                // Both documents are filled through out parameters, so they reflect this call's
                // result even when it reports failure.
                var success = _documentConfigurationRepository.InitConfiguration((int)CodelistItemId.CompensationType, _compensationType.CodelistItemInternalId, out _configurationDocument, out _customizationDocument);
                // A failed call that still produced a configuration document is not marked
                // corrupted. For example, success false with a non-null configuration and a null
                // customization sets only _corruptedCustomization.
                _corruptedConfiguration = !success && _configurationDocument == null;
                _corruptedCustomization = !success && _customizationDocument == null;
            }
            else
            {
                // Without a type the corruption flags are not touched, so they keep their field
                // defaults (false) when this runs from a constructor.
                SwitchUsedConfigurationToDefaultConfiguration();
            }
        }

        /// <summary>
        /// Runs checks in a fixed order, and each check runs only while the result is still
        /// EverythingOk, so the first failure is the one reported. The order is: configuration
        /// corrupted, missing, version attribute unreadable, customization corrupted, custom
        /// elements or SQL invalid, version newer than supported.
        /// </summary>
        internal CompensationConfigurationAndCustomizationError CheckConfigurationAndCustomizationValidation()
        {
            var result = CompensationConfigurationAndCustomizationError.EverythingOk;
            // The version is read before the checks so that both the null test and the final
            // version comparison can use it; with no document it is null.
            var actualVersion = _configurationDocument != null ? _documentConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration") : null;
            if (_corruptedConfiguration)
            {
                result = CompensationConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }

            if (result == CompensationConfigurationAndCustomizationError.EverythingOk && _configurationDocument == null)
            {
                result = CompensationConfigurationAndCustomizationError.MissingConfiguration;
            }

            // A loaded configuration without a readable "Configuration" version counts as
            // corrupted, not missing.
            if (result == CompensationConfigurationAndCustomizationError.EverythingOk && actualVersion == null)
            {
                result = CompensationConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }

            if (result == CompensationConfigurationAndCustomizationError.EverythingOk && _corruptedCustomization)
            {
                result = CompensationConfigurationAndCustomizationError.CorruptedCustomization;
            }

            if (result == CompensationConfigurationAndCustomizationError.EverythingOk)
            {
                // Resolves every custom reference against the customization and checks its SQL
                // against the database, so this step can issue database calls.
                result = CheckMissingCustomizationOrElements();
            }

            // Compares the document's version with ActualVersion ("1.5"); only a document
            // declaring a newer version fails here.
            if (result == CompensationConfigurationAndCustomizationError.EverythingOk && _documentConfigurationRepository.IsConfigurationVersionHigher(actualVersion, ActualVersion))
            {
                result = CompensationConfigurationAndCustomizationError.ConfigurationVersionHigherThanExpected;
            }

            return result;
        }

        /// <summary>
        /// Replaces the active configuration with the default and drops the customization. After
        /// this, any Custom* entry in the default will fail its lookups with
        /// MissingReferencedCustomization. The corruption flags are left as they were.
        /// </summary>
        internal void SwitchUsedConfigurationToDefaultConfiguration()
        {
            _configurationDocument = _defaultConfigurationDocument.Value;
            _customizationDocument = null;
        }

        /// <summary>
        /// Runs a query and returns only its first row, binding all six standard parameters.
        /// Product and item ids may be null when the statement does not need them. Any exception is
        /// logged and swallowed, so null means either no row or a failure.
        /// </summary>
        internal DbDataReaderRow GetResultCustomSqlStatement(string sqlStatement, int? productInternalId = null,
            int? compensationItemInternalId = null)
        {
            DbDataReaderRow result = null;

            try
            {
                // The listed and restricted product data for this customer and sales team is
                // refreshed before the statement runs. Both calls are inside the try, so their
                // failures are also logged and yield null.
                ListedProducts.InsertListedProducts(_customer.CustomerInternalId, _salesTeam.SalesTeamInternalId);
                RestrictedProducts.InsertRestrictedProducts(_customer.CustomerInternalId, _salesTeam.SalesTeamInternalId);
                result =  DatabaseContext.Current.Database.ExecuteQueryTopOne(sqlStatement,
                    true,
                    new DbStringParameter(CustomizationParameterCompensationInternalId, _temporaryInternalId, true),
                    new DbIntParameter(CustomizationParameterUserInternalId, _user.UserInternalId),
                    new DbIntParameter(CustomizationParameterCustomerInternalId, _customer.CustomerInternalId),
                    new DbIntParameter(CustomizationParameterSalesTeamInternalId, _salesTeam.SalesTeamInternalId),
                    new DbIntParameter(CustomizationParameterProductInternalId, productInternalId),
                    new DbIntParameter(CustomizationParameterCompensationItemInternalId, compensationItemInternalId));
            }

            catch (Exception e)
            {
                LogSqlWarning(e);
            }

            return result;
        }

        /// <summary>
        /// Runs a query and returns a reader for the whole result. Only the compensation id and
        /// sales team parameters are appended, after the caller's own parameters; the product
        /// refresh is not done here. On an exception it logs and returns null.
        /// </summary>
        internal DbDataReader GetDataReaderCustomSqlStatement(string sqlStatement, params DbParameter[] additionalParams)
        {
            DbDataReader result = null;

            try
            {
                var parms = new List<DbParameter>(additionalParams);
                parms.Add(new DbStringParameter(CustomizationParameterCompensationInternalId, _temporaryInternalId, true));
                parms.Add(new DbIntParameter(CustomizationParameterSalesTeamInternalId, _salesTeam.SalesTeamInternalId));

                result =  DatabaseContext.Current.Database.ExecuteQuery(sqlStatement, true, parms.ToArray());
            }

            catch (Exception e)
            {
                LogSqlWarning(e);
            }

            return result;
        }

        /// <summary>
        /// Runs a non-query with caller parameters first and the six standard parameters after
        /// them. Returns false only when an exception was caught and logged; true does not tell how
        /// many rows were affected.
        /// </summary>
        internal bool ExecuteCustomSqlStatement(string sqlStatement, int? productInternalId = null, int? compensationItemInternalId = null, params DbParameter[] addParameters)
        {
            var success = true;

            try
            {
                // Same product refresh as in GetResultCustomSqlStatement, done before building
                // parameters so the statement sees current data.
                ListedProducts.InsertListedProducts(_customer.CustomerInternalId, _salesTeam.SalesTeamInternalId);
                RestrictedProducts.InsertRestrictedProducts(_customer.CustomerInternalId, _salesTeam.SalesTeamInternalId);
                var parms = new List<DbParameter>();
                parms.AddRange(addParameters);
                parms.Add(new DbStringParameter(CustomizationParameterCompensationInternalId, _temporaryInternalId, true));
                parms.Add(new DbIntParameter(CustomizationParameterUserInternalId, _user.UserInternalId));
                parms.Add(new DbIntParameter(CustomizationParameterCustomerInternalId, _customer.CustomerInternalId));
                parms.Add(new DbIntParameter(CustomizationParameterSalesTeamInternalId, _salesTeam.SalesTeamInternalId));
                parms.Add(new DbIntParameter(CustomizationParameterProductInternalId, productInternalId));
                parms.Add(new DbIntParameter(CustomizationParameterCompensationItemInternalId, compensationItemInternalId));
                DatabaseContext.Current.Database.ExecuteNonQuery(sqlStatement, true, parms.ToArray());}

            catch (Exception e)
            {
                success = false;
                LogSqlWarning(e);
            }

            return success;
        }

        /// <summary>
        /// Builds the compensation-level validation rules from the configuration, covering every
        /// descendant under CompensationValidations, nested ones included. Only CustomValidation
        /// elements that have an Id and a Type the repository can resolve produce an entry; all
        /// other elements are skipped without error. Throws MissingConfiguration when no
        /// configuration is loaded.
        /// </summary>
        internal IEnumerable<ValidationRepository.CompensationValidationParameters> GetCompensationValidations()
        {
            var listCompensationAvailabilityParameters = new List<ValidationRepository.CompensationValidationParameters>();

            if (_configurationDocument != null)
            {
                foreach (var xElement in GetCompensationValidationsElements())
                {
                    CompensationValidationFailure? compensationValidationFailure = null;
                    ValidationResultType? validationResultType = null;
                    string customId = null;

                    // There is no built-in case at this level, so BuiltInValidation elements here
                    // never produce an entry.
                    switch (xElement.Name.ToString())
                    {
                        case "CustomValidation":
                            customId = GetAttributeValue(xElement.Attribute("Id"));
                            // A CustomValidation without an Id leaves the failure null, and the
                            // element is then skipped by the check below.
                            compensationValidationFailure = customId != null ? CompensationValidationFailure.CustomValidation : new CompensationValidationFailure?();
                            break;
                    }

                    // Type is resolved for every element, including ones whose name matched
                    // nothing; both values must be non-null to add an entry.
                    validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));

                    if (compensationValidationFailure != null && validationResultType != null)
                    {
                        var compensationValidationParameters = new ValidationRepository.CompensationValidationParameters
                        {
                            CompensationValidationFailure = compensationValidationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };
                        listCompensationAvailabilityParameters.Add(compensationValidationParameters);
                    }
                }
            }
            else
            {
                throw new CompensationException(CompensationConfigurationAndCustomizationError.MissingConfiguration);
            }

            return listCompensationAvailabilityParameters;
        }

        /// <summary>
        /// Same scheme as GetCompensationValidations for descendants of
        /// CompensatingItemValidations, with built-in rules added. A BuiltInValidation maps its
        /// Value to one of three failure kinds; an unknown Value leaves it null, so the element is
        /// skipped. CustomValidation entries carry their Id for later SQL lookup.
        /// </summary>
        internal IEnumerable<ValidationRepository.CompensationItemValidationParameters> GetCompensationItemValidations()
        {
            var listCompensationAvailabilityParameters = new List<ValidationRepository.CompensationItemValidationParameters>();

            if (_configurationDocument != null)
            {
                foreach (var xElement in GetCompensatingItemValidationsElements())
                {
                    CompensationItemValidationFailure? compensationItemValidationFailure = null;
                    ValidationResultType? validationResultType = null;
                    string customId = null;

                    switch (xElement.Name.ToString())
                    {
                        case "BuiltInValidation":
                            // Exact, case-sensitive string matches. For example,
                            // Value="AllowOnlyDefaultUOMForGivenItem" gives
                            // GivenProductIsInDifferentThanDefaultUnit.
                            switch (GetAttributeValue(xElement.Attribute("Value")))
                            {
                                case "AllowOnlyGivenItemWithBatchNumbers":
                                    compensationItemValidationFailure = CompensationItemValidationFailure.BatchNumbersAreNotSpecified;
                                    break;
                                case "AllowOnlyGivenItemWithBatchBestBeforeDates":
                                    compensationItemValidationFailure = CompensationItemValidationFailure.BestBeforeDatesAreNotSpecified;
                                    break;
                                case "AllowOnlyDefaultUOMForGivenItem":
                                    compensationItemValidationFailure = CompensationItemValidationFailure.GivenProductIsInDifferentThanDefaultUnit;
                                    break;
                            }

                            break;
                        case "CustomValidation":
                            customId = GetAttributeValue(xElement.Attribute("Id"));
                            compensationItemValidationFailure = customId != null ? CompensationItemValidationFailure.CustomValidation : new CompensationItemValidationFailure?();
                            break;
                    }

                    validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));

                    if (compensationItemValidationFailure != null && validationResultType != null)
                    {
                        var compensationItemValidationParameters = new ValidationRepository.CompensationItemValidationParameters
                        {
                            CompensationItemValidationFailure = compensationItemValidationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };
                        listCompensationAvailabilityParameters.Add(compensationItemValidationParameters);
                    }
                }
            }
            else
            {
                throw new CompensationException(CompensationConfigurationAndCustomizationError.MissingConfiguration);
            }

            return listCompensationAvailabilityParameters;
        }

        /// <summary>
        /// Returns Anytime unless the configuration says otherwise. Uses the default document when
        /// the loaded one has no cancellation element, and a built-in element wins over a custom
        /// one. A custom element becomes Custom only if its Id resolves to SQL parameters in the
        /// customization; otherwise the result stays Anytime and a warning is logged. Throws
        /// MissingConfiguration when no configuration is loaded.
        /// </summary>
        public CompensationCancelRepository.CompensationCancellationAvailabilityParameters GetCompensationCancellationAvailabilityParameters()
        {
            CompensationCancelRepository.CompensationCancellationAvailabilityParameters
                cancellationAvailabilityParameters =
                    new CompensationCancelRepository.CompensationCancellationAvailabilityParameters();
            cancellationAvailabilityParameters.CancellationAvailability = CompensationCancellationAvailability.Anytime;

            if (_configurationDocument != null)
            {
                // Passing false allows the fallback to the default configuration.
                var xElement = GetCompensationCancellationAvailabilityElement(false);
                switch (xElement.Name.ToString())
                {
                    case "BuiltInCancellationAvailability":
                        // An unrecognized Value keeps the preset Anytime.
                        switch (GetAttributeValue(xElement.Attribute("Value")))
                        {
                            case "Anytime":
                                cancellationAvailabilityParameters.CancellationAvailability =
                                    CompensationCancellationAvailability.Anytime;
                                break;
                            case "NotAllowed":
                                cancellationAvailabilityParameters.CancellationAvailability =
                                    CompensationCancellationAvailability.NotAllowed;
                                break;
                            case "TillSynchronization":
                                cancellationAvailabilityParameters.CancellationAvailability =
                                    CompensationCancellationAvailability.TillSynchronization;
                                break;
                            case "UntilActivityFinish":
                                cancellationAvailabilityParameters.CancellationAvailability =
                                    CompensationCancellationAvailability.UntilActivityFinish;
                                break;
                        }

                        break;
                    case "CustomCancellationAvailability":
                        var cancellationAvailabilityExtensionId =
                            GetAttributeValue(xElement.Attribute("Id"));
                        // The lookup is used only to confirm the custom element exists and yields
                        // SQL parameters; the parameters themselves are not stored.
                        var foundCancellationAvailabilityMultipleProductsSqlParameters =
                            GetCustomCompensationCancellationAvailability(cancellationAvailabilityExtensionId);
                        if (foundCancellationAvailabilityMultipleProductsSqlParameters != null)
                        {
                            cancellationAvailabilityParameters.CancellationAvailability =
                                CompensationCancellationAvailability.Custom;
                            cancellationAvailabilityParameters.CustomId = cancellationAvailabilityExtensionId;
                        }

                        break;
                }
            }
            else
            {
                throw new CompensationException(CompensationConfigurationAndCustomizationError.MissingConfiguration);
            }

            return cancellationAvailabilityParameters;
        }

        /// <summary>
        /// Same scheme for descendants of CompensatedItemValidations, with built-in names about the
        /// taken item. For example, Value="AllowOnlyMinimalUOMForTakenItem" gives
        /// TakenProductIsInDifferentThanMinimalUom. Throws MissingConfiguration when no
        /// configuration is loaded.
        /// </summary>
        internal IEnumerable<ValidationRepository.CompensatedItemValidationParameters> GetCompensatedItemValidations()
        {
            var listCompensatedItemValidationParameters = new List<ValidationRepository.CompensatedItemValidationParameters>();

            if (_configurationDocument != null)
            {
                foreach (var xElement in GetCompensatedItemValidationsElements())
                {
                    CompensatedItemValidationFailure? compensatedItemValidationFailure = null;
                    ValidationResultType? validationResultType = null;
                    string customId = null;

                    switch (xElement.Name.ToString())
                    {
                        case "BuiltInValidation":
                            switch (GetAttributeValue(xElement.Attribute("Value")))
                            {
                                case "AllowOnlyTakenItemWithBatchNumbers":
                                    compensatedItemValidationFailure = CompensatedItemValidationFailure.BatchNumbersAreNotSpecified;
                                    break;
                                case "AllowOnlyTakenItemWithBatchBestBeforeDates":
                                    compensatedItemValidationFailure = CompensatedItemValidationFailure.BestBeforeDatesAreNotSpecified;
                                    break;
                                case "AllowOnlyMinimalUOMForTakenItem":
                                    compensatedItemValidationFailure = CompensatedItemValidationFailure.TakenProductIsInDifferentThanMinimalUom;
                                    break;
                            }

                            break;
                        case "CustomValidation":
                            customId = GetAttributeValue(xElement.Attribute("Id"));
                            compensatedItemValidationFailure = customId != null ? CompensatedItemValidationFailure.CustomValidation : new CompensatedItemValidationFailure?();
                            break;
                    }

                    validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));

                    if (compensatedItemValidationFailure != null && validationResultType != null)
                    {
                        var compensatedItemValidationParameters = new ValidationRepository.CompensatedItemValidationParameters
                        {
                            CompensatedItemValidationFailure = compensatedItemValidationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };
                        listCompensatedItemValidationParameters.Add(compensatedItemValidationParameters);
                    }
                }
            }
            else
            {
                throw new CompensationException(CompensationConfigurationAndCustomizationError.MissingConfiguration);
            }

            return listCompensatedItemValidationParameters;
        }

        /// <summary>
        /// Returns Spending unless the BudgetDeduction element says Commitment. The element is read
        /// from the default document when the loaded configuration has none under GeneralSettings.
        /// A missing element or an unknown Value keeps Spending.
        /// </summary>
        internal BudgetDeductionType GetBudgetDeduction()
        {
            var budgetDeduction = BudgetDeductionType.Spending;

            if (_configurationDocument != null)
            {
                var xElement = GetBudgetDeductionElement(false);
                if (xElement != null)
                {
                    switch (GetAttributeValue(xElement.Attribute("Value")))
                    {
                        case "Commitment":
                            budgetDeduction = BudgetDeductionType.Commitment;
                            break;
                        case "Spending":
                            budgetDeduction = BudgetDeductionType.Spending;
                            break;
                    }
                }
            }
            else
            {
                throw new CompensationException(CompensationConfigurationAndCustomizationError.MissingConfiguration);
            }

            return budgetDeduction;
        }

        /// <summary>
        /// Reports how initial base prices are set: Type is the element name found under
        /// ProductList/DefaultBasePrice, taken from the default document when the loaded one has
        /// none. For BuiltInBasePrice, Id is its Value. For CustomBasePrice, Id is set only when
        /// the referenced customization element yields complete SQL parameters. Any other name
        /// keeps Type and leaves Id unset.
        /// </summary>
        internal CompensationInitializationRepository.InitialSetOfBasePricesParameters GetInitialSetOfBasePrices()
        {
            CompensationInitializationRepository.InitialSetOfBasePricesParameters parameters = new CompensationInitializationRepository.InitialSetOfBasePricesParameters();

            if (_configurationDocument != null)
            {
                var prElement = GetDefaultBasePriceElement(false);
                if (prElement != null)
                {
                    parameters.Type = prElement.Name.ToString();

                    switch (parameters.Type)
                    {
                        case "BuiltInBasePrice":
                            {
                                parameters.Id = GetAttributeValue(prElement.Attribute("Value"));
                                break;
                            }

                        case "CustomBasePrice":
                            {
                                var extensionId = GetAttributeValue(prElement.Attribute("Id"));
                                var foundCustomBasePrice = GetCustomBasePriceSqlParameters(extensionId);
                                if (foundCustomBasePrice != null)
                                {
                                    parameters.Id = extensionId;
                                }

                                break;
                            }
                    }
                }
            }
            else
            {
                throw new CompensationException(CompensationConfigurationAndCustomizationError.MissingConfiguration);
            }

            return parameters; ;
        }

        /// <summary>
        /// Resolves a custom compensation validation Id to its SQL parameters. The section's
        /// default SQL statement is passed in so the repository can use it when the element has
        /// none of its own. A missing customization or a missing Id match is logged as a warning
        /// and returns null, not an exception.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomCompensationValidation(string extensionId)
        {
            XmlConfigurationSqlParameters? xmlConfigurationSqlParameters = null;

            if (_customizationDocument != null)
            {
                var defaultSqlStatement = GetDefaultSqlStatement("CustomCompensationValidations");

                var sqlElem = GetCustomCompensationValidationElement(extensionId);
                if (sqlElem != null)
                {
                    xmlConfigurationSqlParameters = _documentConfigurationRepository.GetCustomConfigurationSqlParameters(sqlElem, defaultSqlStatement);
                }

                else
                {
                    LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }

            else
            {
                LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return xmlConfigurationSqlParameters;
        }

        /// <summary>
        /// Same lookup as GetCustomCompensationValidation, but in the
        /// CustomCompensationItemValidations section of the customization.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomCompensationItemValidation(string extensionId)
        {
            XmlConfigurationSqlParameters? xmlConfigurationSqlParameters = null;

            if (_customizationDocument != null)
            {
                var defaultSqlStatement = GetDefaultSqlStatement("CustomCompensationItemValidations");

                var sqlElem = GetCustomCompensationItemValidationElement(extensionId);
                if (sqlElem != null)
                {
                    xmlConfigurationSqlParameters = _documentConfigurationRepository.GetCustomConfigurationSqlParameters(sqlElem, defaultSqlStatement);
                }

                else
                {
                    LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }

            else
            {
                LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return xmlConfigurationSqlParameters;
        }

        /// <summary>
        /// Builds base-price SQL parameters from a CustomDefaultBasePrice element under
        /// CustomProductList. The statement is the text of the first SQLStatement descendant, or
        /// the section's default statement. The product field, base-price field and statement must
        /// all be non-null; otherwise the result is null without a warning.
        /// </summary>
        internal CompensationCustomBasePriceSqlParameters? GetCustomBasePriceSqlParameters(string extensionId)
        {
            CompensationCustomBasePriceSqlParameters? customBasePriceSqlParameters = null;

            if (_customizationDocument != null)
            {
                var defaultSqlStatement = GetDefaultSqlStatement("CustomProductList");

                var sqlElem = GetCustomProductListDefaultBasePriceElement(extensionId);
                if (sqlElem != null)
                {
                    var sqlProductField = GetAttributeValue(sqlElem.Attribute("SQLProductField"));

                    var sqlBasePriceField = GetAttributeValue(sqlElem.Attribute("SQLBasePriceField"));

                    var descendantSqlElement = sqlElem.Descendants("SQLStatement").FirstOrDefault();

                    string sqlStatement;
                    if (descendantSqlElement != null)
                    {
                        // XCData derives from XText, so CDATA content counts as text here. If the
                        // first node is a comment or an element, the cast gives null and the
                        // default statement is used.
                        sqlStatement = (descendantSqlElement.FirstNode as XText)?.Value ?? defaultSqlStatement;
                    }
                    else
                    {
                        sqlStatement = defaultSqlStatement;
                    }

                    if (sqlProductField != null && sqlBasePriceField != null && sqlStatement != null)
                    {
                        customBasePriceSqlParameters = new CompensationCustomBasePriceSqlParameters
                        {
                            SqlStatement = sqlStatement,
                            SqlProductField = sqlProductField,
                            SqlBasePriceField = sqlBasePriceField
                        };
                    }
                }
                else
                {
                    LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return customBasePriceSqlParameters;
        }

        /// <summary>
        /// Looks up a custom cancellation availability in CustomGeneralSettings. It uses the
        /// variant without localization and an empty default statement, so no section default
        /// applies. Warnings are logged and null is returned when the customization or the element
        /// is missing.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomCompensationCancellationAvailability(string extensionId)
        {
            XmlConfigurationSqlParameters? xmlConfigurationSqlParameters = null;

            if (_customizationDocument != null)
            {
                var sqlElem = GetCustomCompensationCancellationAvailabilityElement(extensionId);
                if (sqlElem != null)
                {
                    xmlConfigurationSqlParameters = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(sqlElem, string.Empty);
                }
                else
                {
                    LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return xmlConfigurationSqlParameters;
        }

        /// <summary>
        /// Signature counterpart of GetCustomCompensationCancellationAvailability, matching
        /// CustomSignatureRequirement elements by Id.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomCompensationSignatureRequirement(string extensionId)
        {
            XmlConfigurationSqlParameters? xmlConfigurationSqlParameters = null;

            if (_customizationDocument != null)
            {
                var sqlElem = GetCustomCompensationSignatureRequirementElement(extensionId);
                if (sqlElem != null)
                {
                    xmlConfigurationSqlParameters = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(sqlElem, string.Empty);
                }
                else
                {
                    LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(CompensationConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return xmlConfigurationSqlParameters;
        }


        /// <summary>
        /// Passes the message text and a result row to the repository's macro replacement, so
        /// callers can fill validation messages from query columns.
        /// </summary>
        internal string ReplaceMacroValidation(string msgText, DbDataReaderRow readerRow)
        {
            return _documentConfigurationRepository.ReplaceMacro(msgText, readerRow);
        }

        /// <summary>
        /// Returns Optional unless the configuration names another requirement, falling back to the
        /// default document when the loaded one has none. Unlike cancellation availability, a
        /// CustomSignatureRequirement is reported as Custom with its Id without checking the
        /// customization, so the Id may be null or unresolvable. Throws MissingConfiguration when
        /// no configuration is loaded.
        /// </summary>
        internal ValidationRepository.CompensationSignatureRequirementParameters GetCompensationSignatureRequirementParameters()
        {
            ValidationRepository.CompensationSignatureRequirementParameters compensationSignatureRequirementParameters = new ValidationRepository.CompensationSignatureRequirementParameters();
            compensationSignatureRequirementParameters.SignatureRequirement = CompensationSignatureRequirement.Optional;

            if (_configurationDocument != null)
            {
                var xElement = GetCompensationSignatureRequirementElement(false);
                switch (xElement.Name.ToString())
                {
                    case "BuiltInSignatureRequirement":
                        // An unknown Value keeps the preset Optional.
                        switch (GetAttributeValue(xElement.Attribute("Value")))
                        {
                            case "Optional":
                                compensationSignatureRequirementParameters.SignatureRequirement =
                                    CompensationSignatureRequirement.Optional;
                                break;
                            case "Mandatory":
                                compensationSignatureRequirementParameters.SignatureRequirement =
                                    CompensationSignatureRequirement.Mandatory;
                                break;
                        }

                        break;
                    case "CustomSignatureRequirement":
                        compensationSignatureRequirementParameters.SignatureRequirement =
                            CompensationSignatureRequirement.Custom;
                        compensationSignatureRequirementParameters.CustomId =
                            GetAttributeValue(xElement.Attribute("Id"));
                        break;
                }
            }
            else
            {
                throw new CompensationException(CompensationConfigurationAndCustomizationError.MissingConfiguration);
            }

            return compensationSignatureRequirementParameters;
        }

        /// <summary>
        /// Checks that each configuration element's Id resolves through getElement and that the SQL
        /// produced for it passes the database CheckQuery. A bad or unreadable statement records
        /// WrongSqlInCustomization and the loop goes on. An unresolved Id records
        /// MissingReferencedElementInCustomization and stops the loop, so it replaces an earlier
        /// SQL error. An empty sequence gives EverythingOk.
        /// </summary>
        private CompensationConfigurationAndCustomizationError GetOrderConfigurationAndCustomizationError(IEnumerable<XElement> customConfigElements, string defaultSqlStatement, Func<string, XElement> getElement, Func<XElement, string, XmlConfigurationSqlParameters?> getCustomConfigurationSqlParameters)
        {
            var result = CompensationConfigurationAndCustomizationError.EverythingOk;
            foreach (var xcustomConfig in customConfigElements)
            {
                var xElement = getElement(GetAttributeValue(xcustomConfig.Attribute("Id")));
                if (xElement != null)
                {
                    var qConf = getCustomConfigurationSqlParameters(xElement, defaultSqlStatement);
                    // The null check comes first so that Value is read only when parameters were
                    // produced.
                    if (!qConf.HasValue || !DatabaseContext.Current.Database.CheckQuery(qConf.Value.SqlStatement))
                    {
                        result = CompensationConfigurationAndCustomizationError.WrongSqlInCustomization;
                    }
                }
                else
                {
                    result = CompensationConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Confirms that every custom reference in the configuration can be resolved and that its
        /// SQL is accepted by the database, in this order: compensation, compensating-item and
        /// compensated-item validations, then custom base price, cancellation availability and
        /// signature requirement. Each step runs only while the result is still EverythingOk. Reads
        /// use onlyActualConfiguration true, so entries that would come only from the default
        /// document are not checked.
        /// </summary>
        private CompensationConfigurationAndCustomizationError CheckMissingCustomizationOrElements()
        {
            var result = CompensationConfigurationAndCustomizationError.EverythingOk;

            // Materialized with ToList so that Count and the later enumeration do not query the
            // XML twice.
            IEnumerable<XElement> queryElements = GetCompensationValidationsElements().Where(x => x.Name == "CustomValidation").ToList();
            // The result test is always true for this first block; later blocks use it to skip
            // work after an earlier failure.
            if (queryElements.Count() > 0 && result == CompensationConfigurationAndCustomizationError.EverythingOk)
            {
                if (_customizationDocument == null)
                {
                    result = CompensationConfigurationAndCustomizationError.MissingReferencedCustomization;
                }
                else
                {
                    result = GetOrderConfigurationAndCustomizationError(queryElements, GetDefaultSqlStatement("CustomCompensationValidations"),
                        GetCustomCompensationValidationElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                }
            }

            
            // Compensating-item custom validations are resolved in the
            // CustomCompensationItemValidations section.
            queryElements = GetCompensatingItemValidationsElements().Where(x => x.Name == "CustomValidation").ToList();
            if (queryElements.Count() > 0 && result == CompensationConfigurationAndCustomizationError.EverythingOk)
            {
                if (_customizationDocument == null)
                {
                    result = CompensationConfigurationAndCustomizationError.MissingReferencedCustomization;
                }
                else
                {
                    result = GetOrderConfigurationAndCustomizationError(queryElements, GetDefaultSqlStatement("CustomCompensationItemValidations"),
                        GetCustomCompensationItemValidationElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                }
            }

            // Compensated-item custom validations are resolved with the same section, default
            // statement and element lookup as compensating items.
            queryElements = GetCompensatedItemValidationsElements().Where(x => x.Name == "CustomValidation").ToList();
            if (queryElements.Count() > 0 && result == CompensationConfigurationAndCustomizationError.EverythingOk)
            {
                if (_customizationDocument == null)
                {
                    result = CompensationConfigurationAndCustomizationError.MissingReferencedCustomization;
                }
                else
                {
                    result = GetOrderConfigurationAndCustomizationError(queryElements, GetDefaultSqlStatement("CustomCompensationItemValidations"),
                        GetCustomCompensationItemValidationElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                }
            }

            if (result == CompensationConfigurationAndCustomizationError.EverythingOk && _configurationDocument != null)
            {
                // True here means only the loaded configuration is read; a custom base price would
                // appear only if that document declares one.
                var element = GetDefaultBasePriceElement(true);
                // A BuiltInBasePrice needs no customization, so only a CustomBasePrice element is
                // kept for checking.
                element = element?.Name == "CustomBasePrice" ? element : null;
                if (element != null)
                {
                    if (_customizationDocument == null)
                    {
                        result = CompensationConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                    else
                    {
                        var defaultSqlStatement = GetDefaultSqlStatement("CustomProductList");

                        var sqlElem = GetCustomProductListDefaultBasePriceElement(GetAttributeValue(element.Attribute("Id")));
                        if (sqlElem != null)
                        {
                            // Chooses the statement the same way as
                            // GetCustomBasePriceSqlParameters, so the SQL checked here is the SQL
                            // later used.
                            var descendantSqlElement = sqlElem.Descendants("SQLStatement").FirstOrDefault();
                            string sqlStatement;
                            if (descendantSqlElement != null)
                            {
                                sqlStatement = (descendantSqlElement.FirstNode as XText)?.Value ?? defaultSqlStatement;
                            }
                            else
                            {
                                sqlStatement = defaultSqlStatement;
                            }

                            // A null statement (no SQLStatement text and no section default) is
                            // reported as wrong SQL, the same as a failing CheckQuery.
                            if (sqlStatement == null || !DatabaseContext.Current.Database.CheckQuery(sqlStatement))
                            {
                                result = CompensationConfigurationAndCustomizationError.WrongSqlInCustomization;
                            }
                        }

                        else
                        {
                            result = CompensationConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                        }
                    }
                }
            }

            if (result == CompensationConfigurationAndCustomizationError.EverythingOk && _configurationDocument != null)
            {
                var element = GetCompensationCancellationAvailabilityElement(true);
                element = element?.Name == "CustomCancellationAvailability" ? element : null;
                if (element != null)
                {
                    if (_customizationDocument == null)
                    {
                        result = CompensationConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                    else
                    {
                        // Wrapped in a one-element list to reuse the shared check; the null
                        // default statement matches the empty-default lookup used by
                        // GetCustomCompensationCancellationAvailability.
                        result = GetOrderConfigurationAndCustomizationError(new List<XElement>(){element}, null, GetCustomCompensationCancellationAvailabilityElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization);
                    }
                }
            }

            if (result == CompensationConfigurationAndCustomizationError.EverythingOk && _configurationDocument != null)
            {
                var element = GetCompensationSignatureRequirementElement(true);
                element = element?.Name == "CustomSignatureRequirement" ? element : null;
                if (element != null)
                {
                    if (_customizationDocument == null)
                    {
                        result = CompensationConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                    else
                    {
                        // Same single-element check for a custom signature requirement.
                        result = GetOrderConfigurationAndCustomizationError(new List<XElement>() { element }, null, GetCustomCompensationSignatureRequirementElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns every descendant of each CompensationValidations element inside Configuration,
        /// at any depth and in document order. Materialized so callers can enumerate it more than
        /// once. Assumes _configurationDocument is non-null.
        /// </summary>
        private IEnumerable<XElement> GetCompensationValidationsElements()
        {
            return _configurationDocument
                .Descendants("Configuration")
                .Descendants("CompensationValidations")
                .Descendants().ToList();
        }

        /// <summary>
        /// Same as GetCompensationValidationsElements for CompensatingItemValidations.
        /// </summary>
        private IEnumerable<XElement> GetCompensatingItemValidationsElements()
        {
            return _configurationDocument
                .Descendants("Configuration")
                .Descendants("CompensatingItemValidations")
                .Descendants().ToList();
        }

        /// <summary>
        /// Same as GetCompensationValidationsElements for CompensatedItemValidations.
        /// </summary>
        private IEnumerable<XElement> GetCompensatedItemValidationsElements()
        {
            return _configurationDocument
                .Descendants("Configuration")
                .Descendants("CompensatedItemValidations")
                .Descendants().ToList();
        }

        /// <summary>
        /// Finds the BudgetDeduction element under GeneralSettings. With onlyActualConfiguration
        /// false, a loaded configuration lacking any such descendant causes the default document to
        /// be searched instead. Returns the first match or null.
        /// </summary>
        private XElement GetBudgetDeductionElement(bool onlyActualConfiguration)
        {
            var element = _configurationDocument;
            if (!onlyActualConfiguration && _configurationDocument
                .Descendants("Configuration")
                .Descendants("GeneralSettings")
                .Descendants()
                .FirstOrDefault(x => x.Name == "BudgetDeduction") == null)
            {
                element = _defaultConfigurationDocument.Value;
            }

            return _documentConfigurationRepository.GetAllElements(element
                .Descendants("Configuration")
                .Descendants("GeneralSettings"), "BudgetDeduction").FirstOrDefault();
        }

        /// <summary>
        /// Finds the first child chosen from the DefaultBasePrice elements under ProductList. With
        /// onlyActualConfiguration false, it switches to the default document when the loaded
        /// configuration has no DefaultBasePrice. Returns null when nothing is found.
        /// </summary>
        private XElement GetDefaultBasePriceElement(bool onlyActualConfiguration)
        {
            var element = _configurationDocument;
            if (!onlyActualConfiguration)
            {
                if (_configurationDocument
                    .Descendants("Configuration")
                    .Descendants("ProductList")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "DefaultBasePrice") == null)
                {
                    element = _defaultConfigurationDocument.Value;
                }
            }

            var documentConfig = _documentConfigurationRepository.GetAllElements(element
                .Descendants("Configuration")
                .Descendants("ProductList"), "DefaultBasePrice");

            // The second GetAllElements call passes no name, and the first element it yields from
            // the DefaultBasePrice elements becomes the result (for example a BuiltInBasePrice or
            // CustomBasePrice).
            return _documentConfigurationRepository.GetAllElements(documentConfig, null).FirstOrDefault();
        }

        /// <summary>
        /// Finds the cancellation availability element under GeneralSettings, preferring the first
        /// built-in element over the first custom one. The default document is used only when
        /// onlyActualConfiguration is false and the loaded configuration has neither kind. Returns
        /// null if neither exists in the document searched.
        /// </summary>
        private XElement GetCompensationCancellationAvailabilityElement(bool onlyActualConfiguration)
        {
            var element = _configurationDocument;
            if (!onlyActualConfiguration && _configurationDocument
                .Descendants("Configuration")
                .Descendants("GeneralSettings")
                .Descendants()
                .FirstOrDefault(x => x.Name == "BuiltInCancellationAvailability" || x.Name == "CustomCancellationAvailability") == null)
            {
                element = _defaultConfigurationDocument.Value;
            }

            var queryBuiltIn = GetAllElements(element
                .Descendants("Configuration")
                .Descendants("GeneralSettings"), "BuiltInCancellationAvailability");
            var queryTag = GetAllElements(element
                .Descendants("Configuration")
                .Descendants("GeneralSettings"), "CustomCancellationAvailability");

            var betweenResult = queryBuiltIn.FirstOrDefault();
            if (betweenResult == null)
            {
                betweenResult = queryTag.FirstOrDefault();
            }

            return betweenResult;
        }

        /// <summary>
        /// Signature counterpart of GetCompensationCancellationAvailabilityElement: built-in first,
        /// then custom, with the same fallback rule to the default document.
        /// </summary>
        private XElement GetCompensationSignatureRequirementElement(bool onlyActualConfiguration)
        {
            var element = _configurationDocument;
            if (!onlyActualConfiguration && _configurationDocument
                .Descendants("Configuration")
                .Descendants("GeneralSettings")
                .Descendants()
                .FirstOrDefault(x => x.Name == "BuiltInSignatureRequirement" || x.Name == "CustomSignatureRequirement") == null)
            {
                element = _defaultConfigurationDocument.Value;
            }

            var queryBuiltIn = GetAllElements(element
                .Descendants("Configuration")
                .Descendants("GeneralSettings"), "BuiltInSignatureRequirement");
            var queryTag = GetAllElements(element
                .Descendants("Configuration")
                .Descendants("GeneralSettings"), "CustomSignatureRequirement");

            var betweenResult = queryBuiltIn.FirstOrDefault();
            if (betweenResult == null)
            {
                betweenResult = queryTag.FirstOrDefault();
            }

            return betweenResult;
        }

        /// <summary>
        /// Finds the Validation element under Customization/CustomCompensationValidations whose Id
        /// equals extensionId; with duplicate Ids the first in document order wins. Needs a
        /// non-null _customizationDocument, which every caller checks first.
        /// </summary>
        private XElement GetCustomCompensationValidationElement(string extensionId)
        {
            return GetAllElements(GetAllElements(_customizationDocument.Descendants("Customization"),
                    "CustomCompensationValidations"), "Validation")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Same Id lookup among Validation elements in CustomCompensationItemValidations.
        /// </summary>
        private XElement GetCustomCompensationItemValidationElement(string extensionId)
        {
            return GetAllElements(GetAllElements(_customizationDocument.Descendants("Customization"),
                    "CustomCompensationItemValidations"), "Validation")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Same Id lookup among CustomDefaultBasePrice elements in CustomProductList.
        /// </summary>
        private XElement GetCustomProductListDefaultBasePriceElement(string extensionId)
        {
            return GetAllElements(GetAllElements(_customizationDocument.Descendants("Customization"),
                    "CustomProductList"), "CustomDefaultBasePrice")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Same Id lookup among CustomCancellationAvailability elements in CustomGeneralSettings.
        /// </summary>
        private XElement GetCustomCompensationCancellationAvailabilityElement(string extensionId)
        {
            return GetAllElements(GetAllElements(_customizationDocument.Descendants("Customization"),
                    "CustomGeneralSettings"), "CustomCancellationAvailability")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Same Id lookup among CustomSignatureRequirement elements in CustomGeneralSettings.
        /// </summary>
        private XElement GetCustomCompensationSignatureRequirementElement(string extensionId)
        {
            return GetAllElements(GetAllElements(_customizationDocument.Descendants("Customization"),
                    "CustomGeneralSettings"), "CustomSignatureRequirement")
                .FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Fetches a section's default SQL statement from the active customization, which may be
        /// null here because callers do not always check it first.
        /// </summary>
        private string GetDefaultSqlStatement(string customElement)
        {
            return _documentConfigurationRepository.GetDefaultSqlStatement(_customizationDocument, customElement);
        }

        private IEnumerable<XElement> GetAllElements(IEnumerable<XElement> xElements, string nameElement)
        {
            return _documentConfigurationRepository.GetAllElements(xElements, nameElement);
        }

        private string GetAttributeValue(XAttribute attribute)
        {
            return _documentConfigurationRepository.GetAttributeValue(attribute);
        }

        /// <summary>
        /// Logs the enum value's name as a warning; callers continue and return null.
        /// </summary>
        private void LogWarning(CompensationConfigurationAndCustomizationError compensationConfigurationAndCustomizationError)
        {
            BusinessLayerStateInternal.Instance.LogWarning("CompensationConfigurationAndCustomizationError" +
                                                    $" : {compensationConfigurationAndCustomizationError}");
        }

        /// <summary>
        /// Logs the whole exception text so the failing statement's error is kept, while the SQL
        /// helpers report failure only by returning null or false.
        /// </summary>
        private void LogSqlWarning(Exception exception)
        {
            BusinessLayerStateInternal.Instance.LogWarning("CompensationConfiguration" +
                                                    $" sql exception : {exception}");
        }

        /// <summary>
        /// Parameter names that custom SQL in the customization can refer to. The compensation id
        /// name is internal so other classes in the assembly can bind the same parameter.
        /// </summary>
        internal const string CustomizationParameterCompensationInternalId = "@CompensationInternalId";
        private const string CustomizationParameterUserInternalId = "@UserInternalId";
        private const string CustomizationParameterCustomerInternalId = "@CustomerInternalId";
        private const string CustomizationParameterSalesTeamInternalId = "@SalesTeamInternalId";
        private const string CustomizationParameterProductInternalId = "@ProductInternalId";
        private const string CustomizationParameterCompensationItemInternalId = "@CompensationItemInternalId";

        /// <summary>
        /// Highest configuration version this code accepts; a document declaring a newer one fails
        /// validation with ConfigurationVersionHigherThanExpected.
        /// </summary>
        private const string ActualVersion = "1.5";
    }
}
