/*
 * Reads the booking sheet configuration and customization XML documents and answers questions
 * about base prices and order item validations, with a built-in default configuration as a
 * fallback. The constructor loads both documents through XmlConfigurationRepository and records
 * whether each failed to load. CheckConfigurationValidation turns that state, the version and the
 * customization references into a single error code. GetInitialSetOfBasePrices picks the
 * configured default base price, falling back to the default document when the loaded one has
 * none, and resolves a custom price against the customization document. Custom SQL statements run
 * with a fixed set of order-derived parameters, and SQL failures are logged as warnings rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using static Ixritec.BusinessLayer.BookingSheets.Order.Repository.ValidationRepository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations;
using static Ixritec.BusinessLayer.BookingSheets.Order.Repository.BookingSheetConfigurationConst;

namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    internal class BookingSheetConfigurationRepository : ConfigurationRepository
    {
        /// <summary>
        /// Names of the SQL parameters that GetDefaultParameters binds for every custom statement;
        /// a customization SQL statement can refer to any of them.
        /// </summary>
        internal const string CustomizationParameterBookingSheetInternalId = "@BookingSheetDefinitionInternalId";
        internal const string CustomizationParameterUserInternalId = "@UserInternalId";
        internal const string CustomizationParameterCustomerInternalId = "@CustomerInternalId";
        internal const string CustomizationParameterSalesTeamInternalId = "@SalesTeamInternalId";
        internal const string CustomizationParameterProductInternalId = "@ProductInternalId";

        /// <summary>
        /// Highest configuration version this code accepts; CheckConfigurationValidation reports
        /// ConfigurationVersionHigherThanExpected when IsConfigurationVersionHigher says the
        /// document's version exceeds it.
        /// </summary>
        private const string ActualVersion = "1.3";

        /// <summary>
        /// Read through XmlConfigurationRepository.GetDocumentXml only on first access, then reused
        /// for fallback lookups and by SwitchUsedConfigurationToDefaultConfiguration.
        /// </summary>
        private readonly Lazy<XDocument> _defaultConfiguration;

        private XDocument _configurationDocument;
        private XDocument _customizationDocument;
        /// <summary>
        /// True only when initialization was incomplete and the matching document is null; a null
        /// document after a complete initialization counts as missing, not corrupted.
        /// </summary>
        private bool _corruptedConfiguration;
        private bool _corruptedCustomization;

        internal BookingSheetConfigurationRepository()
        {
            _defaultConfiguration =new Lazy<XDocument>(()=> XmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.BookingSheets.CommonHFEConfiguration.BookingSheetConfiguration.xml"));
            InitConfiguration();
        }

        /// <summary>
        /// Can be called again to reload both documents; it overwrites whatever
        /// SwitchUsedConfigurationToDefaultConfiguration set and recomputes both corruption flags.
        /// </summary>
        internal void InitConfiguration()
        {
            var completeInit = XmlConfigurationRepository.InitConfiguration(ConfigNameBookingSheet, out _configurationDocument, out _customizationDocument);
            _corruptedConfiguration = !completeInit && _configurationDocument == null;
            _corruptedCustomization = !completeInit && _customizationDocument == null;
        }

        internal string DefaultConfigurationXml => _defaultConfiguration.Value.ToString();
        internal string ConfigurationXml => _configurationDocument?.ToString();


        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure: corrupted configuration,
        /// missing configuration, missing version (reported as corrupted), corrupted customization,
        /// unresolved or invalid customization references, then a version newer than ActualVersion.
        /// Example: a document with no version and a corrupted customization yields
        /// CorruptedConfigurationOrCustomization, because the version check comes first.
        /// </summary>
        internal BookingSheetConfigurationError CheckConfigurationValidation()
        {
            var bsError = BookingSheetConfigurationError.EverythingOk;
            // Read up front so the later version checks can reuse it; stays null when no
            // configuration document was loaded.
            var version = _configurationDocument != null? XmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, Configuration): null;

            if (_corruptedConfiguration)
            {
                bsError = BookingSheetConfigurationError.CorruptedConfigurationOrCustomization;
            }

            if (bsError == BookingSheetConfigurationError.EverythingOk && _configurationDocument == null)
            {
                bsError = BookingSheetConfigurationError.MissingConfiguration;
            }

            if (bsError == BookingSheetConfigurationError.EverythingOk && version == null)
            {
                bsError = BookingSheetConfigurationError.CorruptedConfigurationOrCustomization;
            }

            if (bsError == BookingSheetConfigurationError.EverythingOk && _corruptedCustomization)
            {
                bsError = BookingSheetConfigurationError.CorruptedCustomization;
            }

            if (bsError == BookingSheetConfigurationError.EverythingOk)
            {
                // Reached only with a non-null configuration document, which
                // GetDefaultBasePriceElement dereferences without a check.
                bsError = CheckMissingCustomizationOrElements();
            }

            if (bsError == BookingSheetConfigurationError.EverythingOk && XmlConfigurationRepository.IsConfigurationVersionHigher(version, ActualVersion))
            {
                bsError = BookingSheetConfigurationError.ConfigurationVersionHigherThanExpected;
            }
            
            return bsError;
        }

        /// <summary>
        /// Replaces the loaded configuration with the default one and drops the customization, so a
        /// custom base price can no longer be resolved; the corruption flags are left as they were.
        /// </summary>
        internal void SwitchUsedConfigurationToDefaultConfiguration()
        {
            _configurationDocument = _defaultConfiguration.Value;
            _customizationDocument = null;
        }

        /// <summary>
        /// Runs sqlStatement with the five order-derived parameters plus any extra ones and returns
        /// its first row; any exception, including one raised while building the parameters, is
        /// logged as a warning and yields null.
        /// </summary>
        internal DbDataReaderRow GetResultCustomSqlStatement(string sqlStatement, BookingSheetOrder bookingSheetOrder, int? productInternalId, params DbParameter[] addParameters)
        {
            DbDataReaderRow customDataReaderRow = null;
            try
            {
                var parameters = GetDefaultParameters(bookingSheetOrder, productInternalId);

                if (addParameters != null)
                {
                    parameters.AddRange(addParameters);
                }

                customDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(sqlStatement, true, parameters.ToArray());
            }
            catch (Exception exception)
            {
                LogSqlWarning(exception);
            }

            return customDataReaderRow;
        }

        /// <summary>
        /// Returns the base price the order starts with: Type is the chosen element's name and
        /// DisplayIn comes from its parent's DisplayInUnit attribute. Id is set only for a built-in
        /// price (its Value) or for a custom price whose Id resolves in the customization. Throws
        /// when no configuration document is loaded.
        /// </summary>
        internal InitialSetOfBasePricesParameters GetInitialSetOfBasePrices()
        {
            var valueType = new InitialSetOfBasePricesParameters() {Type = null, DisplayIn = null, Id = null};
            if (_configurationDocument != null)
            {
                // false allows falling back to the default configuration when the loaded one
                // defines no DefaultBasePrice.
                var productListDefaultBasePriceElement = GetDefaultBasePriceElement(false);

                if (productListDefaultBasePriceElement != null)
                {
                    valueType.Type = productListDefaultBasePriceElement.Name.ToString();
                    valueType.DisplayIn = GetAttributeValue(productListDefaultBasePriceElement.Parent?.Attribute(DefaultBasePriceDisplayInUnitAtr));

                    switch (valueType.Type)
                    {
                        case BuiltInBasePrice:
                            valueType.Id = GetAttributeValue(productListDefaultBasePriceElement.Attribute("Value"));
                            break;
                        case CustomBasePrice:
                            var customId = GetAttributeValue(productListDefaultBasePriceElement.Attribute("Id"));
                            // An Id that does not resolve leaves Id null;
                            // GetCustomInitialSetOfBasePrices has already logged the reason.
                            if (GetCustomInitialSetOfBasePrices(customId) != null)
                            {
                                valueType.Id = customId;
                            }
                            break;
                    }
                }
            }
            else
            {
                throw new BookingSheetException(BookingSheetConfigurationError.MissingConfiguration);
            }
            return valueType;
        }

        /// <summary>
        /// Looks up the CustomDefaultBasePrice element with the given Id and converts it into SQL
        /// parameters with no default statement; a missing customization document or element is
        /// logged as a warning and gives null.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomInitialSetOfBasePrices(string extensionId)
        {
            XmlConfigurationSqlParameters? customSqlParameters = null;
            if (_customizationDocument != null)
            {
                var customElement = GetCustomInitialSetOfBasePriceElement(extensionId);
                if (customElement != null)
                {
                    customSqlParameters = XmlConfigurationRepository.GetCustomConfigurationSqlParameters(customElement, null);
                }
                else
                {
                    LogWarning(BookingSheetConfigurationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(BookingSheetConfigurationError.MissingReferencedCustomization);
            }


            return customSqlParameters;
        }

        /// <summary>
        /// Builds the list of validations to run on order items. Each element under
        /// BookingSheetOrderItemValidations becomes an entry only if it is a recognized built-in
        /// validation and its Type attribute maps to a result type, so unknown elements are skipped
        /// without a warning. Throws when no configuration document is loaded.
        /// </summary>
        internal IEnumerable<BookingSheetOrderProductValidationParameters> GetBookingSheetOrderProductValidations()
        {
            var xValueCheck = new List<BookingSheetOrderProductValidationParameters>();

            if (_configurationDocument != null)
            {
                foreach (var xElement in GetBookingSheetOrderProductValidationsElements())
                {
                    BookingSheetOrderProductValidationFailure? bookingSheetOrderProductValidationFailure = null;

                    switch (xElement.Name.ToString())
                    {
                        case BuiltInValidation when GetAttributeValue(xElement.Attribute("Value")) ==
                             ConfirmedQuantityIsDifferentThanSuggestedQuantity:
                            bookingSheetOrderProductValidationFailure = BookingSheetOrderProductValidationFailure.ConfirmedQuantityIsDifferentThanSuggestedQuantity;
                            break;
                    }

                    var validationResultType = XmlConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));

                    if (bookingSheetOrderProductValidationFailure.HasValue && validationResultType.HasValue)
                    {
                        var param = new BookingSheetOrderProductValidationParameters()
                        {
                            BookingSheetOrderProductValidationFailure = bookingSheetOrderProductValidationFailure.Value,
                            ValidationResultType = validationResultType.Value
                        };

                        xValueCheck.Add(param);
                    }
                }
            }
            else
            {
                throw new BookingSheetException(BookingSheetConfigurationError.MissingConfiguration);
            }

            return xValueCheck;
        }

        /// <summary>
        /// Checks that each element's Id resolves through getElement and that its SQL passes
        /// CheckQuery. A missing element returns MissingReferencedElementInCustomization at once. A
        /// statement for which no parameters could be built, or one that fails CheckQuery, sets
        /// WrongSqlInCustomization, but the loop goes on, so a later missing element replaces that
        /// code. Example: [bad SQL, missing Id] yields MissingReferencedElementInCustomization.
        /// </summary>
        private BookingSheetConfigurationError GetOrderConfigurationAndCustomizationError(
            List<XElement> customConfigElements, string defaultSqlStatement, Func<string, XElement> getElement, Func<XElement, string, XmlConfigurationSqlParameters?> getCustomConfigurationSqlParameters)
        {
            var bsError = BookingSheetConfigurationError.EverythingOk;
            foreach (var customConfig in customConfigElements)
            {

                var customElement = getElement(GetAttributeValue(customConfig.Attribute("Id")));
                if (customElement != null)
                {
                    var customSqlParameters = getCustomConfigurationSqlParameters(customElement, defaultSqlStatement);

                    if (customSqlParameters == null || !DatabaseContext.Current.Database.CheckQuery(customSqlParameters.Value.SqlStatement))
                    {
                        bsError = BookingSheetConfigurationError.WrongSqlInCustomization;
                    }
                }
                else
                {
                    bsError = BookingSheetConfigurationError.MissingReferencedElementInCustomization;
                    break;
                }
            }

            return bsError;
        }

        /// <summary>
        /// Validates the customization only when the loaded configuration itself, without the
        /// default fallback, chooses a CustomBasePrice; it then reports a missing customization
        /// document or a broken reference, and otherwise returns EverythingOk.
        /// </summary>
        private BookingSheetConfigurationError CheckMissingCustomizationOrElements()
        {
            var bsError = BookingSheetConfigurationError.EverythingOk;

            var defaultBasePriceElement = GetDefaultBasePriceElement(true);
            if (defaultBasePriceElement != null && defaultBasePriceElement.Name == CustomBasePrice )
            {
                 
                if (bsError == BookingSheetConfigurationError.EverythingOk)
                {
                    if (_customizationDocument == null)
                    {
                        bsError = BookingSheetConfigurationError.MissingReferencedCustomization;
                    }
                    else
                    {
                       

                        bsError = GetOrderConfigurationAndCustomizationError(new List<XElement>()
                        {
                            defaultBasePriceElement
                        }, null, GetCustomInitialSetOfBasePriceElement, XmlConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                }
                
            }

            return bsError;
        }

        /// <summary>
        /// Finds the first element beneath the DefaultBasePrice elements under
        /// Configuration/ProductList; callers compare its name with BuiltInBasePrice and
        /// CustomBasePrice. With onlyActualConfiguration false, the default configuration is
        /// searched instead when the loaded one has no DefaultBasePrice descendant under
        /// ProductList. For example, a ProductList with no DefaultBasePrice takes the default's
        /// choice.
        /// </summary>
        private XElement GetDefaultBasePriceElement(bool onlyActualConfiguration)
        {
            var configurationDocument = _configurationDocument;

            if (!onlyActualConfiguration && configurationDocument.Descendants(Configuration).Descendants("ProductList").Descendants().FirstOrDefault(x=>x.Name == DefaultBasePrice) == null)
            {
                configurationDocument = _defaultConfiguration.Value;
            }

            var productListElements = configurationDocument.Descendants(Configuration).Descendants(ProductList);

            var defaultBasePriceElements = GetAllElements(productListElements, DefaultBasePrice);

            var defaultBasePriceElement = GetAllElements(defaultBasePriceElements, null).FirstOrDefault();

            return defaultBasePriceElement;
        }

        /// <summary>
        /// Requires a non-null customization document, which callers check first. When several
        /// CustomDefaultBasePrice elements share the Id, the first one in document order is used.
        /// </summary>
        private XElement GetCustomInitialSetOfBasePriceElement(string extensionId)
        {
            var productListCustomizationElements = GetAllElements(_customizationDocument.Descendants(Customization), CustomProductList);
            var customBasePriceElements = GetAllElements(productListCustomizationElements, CustomDefaultBasePrice);
            return customBasePriceElements.FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        

        private IEnumerable<XElement> GetBookingSheetOrderProductValidationsElements()
        {
            // ToList runs the query once, so the caller iterates a fixed snapshot; Descendants()
            // includes nested elements, not only direct children.
            return _configurationDocument.Descendants(Configuration).Descendants(BookingSheetOrderItemValidations).Descendants().ToList();
        }

        /// <summary>
        /// User is optional and binds a null user id, while the booking sheet definition, its sales
        /// team and the customer are read without null checks; productInternalId may be null.
        /// </summary>
        private List<DbParameter> GetDefaultParameters(BookingSheetOrder bookingSheetOrder, int? productInternalId)
        {
            var dbParameters = new List<DbParameter>();

            int? userInternalId = null;
            if (bookingSheetOrder.User != null)
            {
                userInternalId = bookingSheetOrder.User.UserInternalId;
            }
            dbParameters.Add(new DbIntParameter(CustomizationParameterBookingSheetInternalId,
                bookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId));
            dbParameters.Add(new DbIntParameter(CustomizationParameterUserInternalId, userInternalId));
            dbParameters.Add(new DbIntParameter(CustomizationParameterCustomerInternalId, bookingSheetOrder.Customer.CustomerInternalId));
            dbParameters.Add(new DbIntParameter(CustomizationParameterSalesTeamInternalId,
                bookingSheetOrder.BookingSheetDefinition.SalesTeam.SalesTeamInternalId));
            dbParameters.Add(new DbIntParameter(CustomizationParameterProductInternalId, productInternalId));

            return dbParameters;
        }

        private void LogWarning(BookingSheetConfigurationError bookingSheetConfigurationError)
        {
            BusinessLayerStateInternal.Instance.LogWarning($"{nameof(BookingSheetConfigurationError)} : {bookingSheetConfigurationError}");
        }

        /// <summary>
        /// Logs the full exception text rather than only its message.
        /// </summary>
        private void LogSqlWarning(Exception exception)
        {
            BusinessLayerStateInternal.Instance.LogWarning($"BookingSheetConfiguration sql exception : {exception}");
        }
    }
}
