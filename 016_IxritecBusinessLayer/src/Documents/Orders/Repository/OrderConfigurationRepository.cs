/*
 * Reads the XML configuration and customization documents for an order's type and turns their
 * settings into typed values for the order logic. These values cover the validation lists,
 * cancellation, edit and signature rules, base price, the initial product set, the default
 * wholesaler, the delivery date and several flags. The constructors resolve the order type and
 * load both documents through XmlConfigurationRepository, keeping the outcome per type id in a
 * static cache that every instance shares until ClearCache empties it. Most getters read the
 * configuration document and, for a single-valued setting absent there, fall back to a default
 * document loaded lazily by resource name. The getters that return custom SQL look up the element
 * referenced by Id in the customization document. CheckConfigurationAndCustomizationValidation
 * walks both documents in a fixed order and reports the first problem it finds, while the Execute
 * and GetResult methods run custom SQL with a fixed set of order parameters.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    /// <summary>
    /// One instance serves one order. The two documents it holds are set by InitConfiguration and
    /// may later be replaced by SwitchUsedConfigurationToDefaultConfiguration, so every getter
    /// reads whichever documents were assigned last. Most getters throw OrderException with
    /// MissingConfiguration when no configuration document is held, while the custom SQL getters
    /// log a warning and return null instead.
    /// </summary>
    internal class OrderConfigurationRepository
    {
        #region nested

        /// <summary>
        /// Static cache keyed by the CodelistItemInternalId of the order type. Item1 is the
        /// configuration document, Item2 the customization document, and Item3 whether the read
        /// succeeded. Because the cache is static and XDocument is a reference type, every instance
        /// for the same type holds the very same document objects, so a change made to one of them
        /// is seen by all the others. A failed read is cached as well, which means that type is not
        /// read again until ClearCache runs.
        /// </summary>
        private static readonly Dictionary<int, Tuple<XDocument, XDocument, bool>> cacheOrderTypeConfigurationDocuments = new Dictionary<int, Tuple<XDocument, XDocument, bool>>();

        #endregion

        #region const

        internal const string CustomizationParameterOrderInternalId = "@OrderInternalId";
        internal const string CustomizationParameterUserInternalId = "@UserInternalId";
        internal const string CustomizationParameterCustomerInternalId = "@CustomerInternalId";
        internal const string CustomizationParameterSalesTeamInternalId = "@SalesTeamInternalId";
        internal const string CustomizationParameterProductInternalId = "@ProductInternalId";
        internal const string CustomizationParameterOrderItemInternalId = "@OrderItemInternalId";
        /// <summary>
        /// Wraps a custom sorting expression in a full query so that CheckQuery can test it on its
        /// own. Given a sorting SQL of "Name desc", the checked text becomes "select 1 from Product
        /// as ProductCustomSorting order by Name desc". The alias ProductCustomSorting is therefore
        /// the name under which the expression sees the product table during the check.
        /// </summary>
        private const string VerifySortingStatement = @"select 1 from Product as ProductCustomSorting order by {0}";

        /// <summary>
        /// This is the highest configuration version the code accepts.
        /// CheckConfigurationAndCustomizationValidation passes the version read from the document,
        /// together with this value, to IsConfigurationVersionHigher as its very last step.
        /// </summary>
        private const string ActualVersion = "1.30";

        #endregion

        #region variables

        /// <summary>
        /// Shared XML helper used for reading documents, attributes, default SQL statements and SQL
        /// parameter sets. It is created first in each constructor because both the lazy default
        /// loader and InitConfiguration depend on it.
        /// </summary>
        private readonly XmlConfigurationRepository _documentConfigurationRepository;
        private readonly CodelistItem _type;
        private readonly Order _order;
        /// <summary>
        /// Default configuration, read by resource name only on first access to Value. That first
        /// access happens when a single setting is absent from the type's configuration, when a
        /// getter explicitly asks for the defaults, or when the configuration is switched to the
        /// default.
        /// </summary>
        private readonly Lazy<XDocument> _defaultConfigurationDocument;

        /// <summary>
        /// Configuration document for the order type. It is null when no type is known or when the
        /// read produced no document, and in that case most getters throw OrderException with
        /// MissingConfiguration.
        /// </summary>
        private XDocument _configurationDocument;
        /// <summary>
        /// Customization document holding the custom SQL elements that the configuration references
        /// by Id. When it is null, the custom getters log a warning and return null or false, and
        /// the validation reports MissingReferencedCustomization for any section that references a
        /// custom element.
        /// </summary>
        private XDocument _customizationDocument;
        /// <summary>
        /// Set only when the read failed and left no configuration document.
        /// CheckConfigurationAndCustomizationValidation then reports
        /// CorruptedConfigurationOrCustomization rather than MissingConfiguration.
        /// </summary>
        private bool _corruptedConfiguration;
        /// <summary>
        /// Set only when the read failed and left no customization document. The validation reports
        /// CorruptedCustomization, but only if every earlier configuration check has already
        /// passed.
        /// </summary>
        private bool _corruptedCustomization;

        #endregion

        #region constructors

        /// <summary>
        /// The type comes solely from the order here, because _type stays null. If the order has no
        /// type either, InitConfiguration leaves both documents null and both corruption flags
        /// false, so the later validation reports MissingConfiguration.
        /// </summary>
        internal OrderConfigurationRepository(Order order)
        {
            _order = order;
            _documentConfigurationRepository = new XmlConfigurationRepository();
            // The lambda captures the repository field assigned on the previous line. Nothing is
            // read until the first access to Value.
            _defaultConfigurationDocument = new Lazy<XDocument>(
                () => _documentConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Documents.Orders.CommonHFEConfiguration.OrderConfiguration.xml"));
            // This call comes last because it reads _order and _type, so both must already be
            // assigned.
            InitConfiguration();
        }

        /// <summary>
        /// The explicit type is only a fallback. InitConfiguration prefers the order's own
        /// OrderTypeInternal value whenever that value is set.
        /// </summary>
        internal OrderConfigurationRepository(CodelistItem type, Order order)
        {
            _type = type;
            _order = order;
            _documentConfigurationRepository = new XmlConfigurationRepository();
            _defaultConfigurationDocument = new Lazy<XDocument>(
                () => _documentConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Documents.Orders.CommonHFEConfiguration.OrderConfiguration.xml"));
            InitConfiguration();
        }

        #endregion

        #region getter

        /// <summary>
        /// Reading this property loads the default document if it has not been loaded yet, and
        /// returns its serialized XML.
        /// </summary>
        internal string DefaultConfigurationXml => _defaultConfigurationDocument.Value.ToString();

        /// <summary>
        /// Returns the serialized configuration currently in use, which after
        /// SwitchUsedConfigurationToDefaultConfiguration is the default document. It returns null
        /// when no configuration was loaded.
        /// </summary>
        internal string ConfigurationXml
        {
            get
            {
                string xml = null;
                if (_configurationDocument != null)
                {
                    xml = _configurationDocument.ToString();
                }

                return xml;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Chooses the order type, taking the order's own type first and the constructor's type
        /// second. It then takes both documents from the static cache, or reads them once and
        /// caches them. Because it reassigns the fields, calling it again after
        /// SwitchUsedConfigurationToDefaultConfiguration restores the type's documents whenever a
        /// type is known. With no type at all it changes nothing, so any earlier state is kept.
        /// </summary>
        internal void InitConfiguration()
        {
            CodelistItem type = null;
            if (_order.OrderTypeInternal.Value != null)
            {
                type = _order.OrderTypeInternal.Value;
            }
            else if (_type != null)
            {
                type = _type;
            }

            if (type != null)
            {
                bool succesReadXml;
                // On a cache hit the read outcome is taken over as well, so the corruption flags
                // come out exactly as they did for the first instance of this type.
                if (cacheOrderTypeConfigurationDocuments.ContainsKey(type.CodelistItemInternalId))
                {
                    _configurationDocument = cacheOrderTypeConfigurationDocuments[type.CodelistItemInternalId].Item1;
                    _customizationDocument = cacheOrderTypeConfigurationDocuments[type.CodelistItemInternalId].Item2;
                    succesReadXml = cacheOrderTypeConfigurationDocuments[type.CodelistItemInternalId].Item3;
                }
                else
                {
                    // Reads both documents for the OrderType codelist and this item id. The
                    // documents and the success flag are cached even when the read failed, so
                    // later instances of the same type repeat the same outcome without reading
                    // again.
                    succesReadXml = _documentConfigurationRepository.InitConfiguration((int)CodelistItemId.OrderType,
                        type.CodelistItemInternalId, out _configurationDocument, out _customizationDocument);
                    cacheOrderTypeConfigurationDocuments
                        .Add(type.CodelistItemInternalId, new Tuple<XDocument, XDocument, bool>(_configurationDocument, _customizationDocument, succesReadXml));
                }

                // A failed read counts as corrupted only for the document it left null. For
                // example, succesReadXml false with a configuration present but no customization
                // sets only _corruptedCustomization. A successful read never sets either flag,
                // even when one of the documents is null.
                _corruptedConfiguration = !succesReadXml && _configurationDocument == null;
                _corruptedCustomization = !succesReadXml && _customizationDocument == null;
            }
        }

        /// <summary>
        /// Empties the cache for every type, so the next constructor reads from storage again.
        /// Instances that already exist keep the documents they hold.
        /// </summary>
        internal static void ClearCache()
        {
            cacheOrderTypeConfigurationDocuments?.Clear();
        }

        /// <summary>
        /// Runs the checks in a fixed order and keeps the first error found. The order is:
        /// corrupted configuration, missing configuration, missing version, corrupted
        /// customization, then the per-feature checks in CheckMissingCustomizationOrElements, and
        /// last a version higher than ActualVersion. Each later step runs only while the result is
        /// still EverythingOk. For example, a document with bad custom SQL and a too-high version
        /// reports WrongSqlInCustomization.
        /// </summary>
        internal Orders.OrderConfigurationAndCustomizationError CheckConfigurationAndCustomizationValidation()
        {
            var orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.EverythingOk;
            // The version is read only when a configuration exists. It stays null otherwise, and
            // also when GetConfigurationVersion finds no version for the Configuration element.
            var currentVersion = _configurationDocument != null
                ? _documentConfigurationRepository.GetConfigurationVersion(_configurationDocument, EConfigurationAndCustomization.Configuration.ToString())
                : null;

            // Corruption is tested before the null check. Since this flag implies a null
            // configuration, it takes precedence over MissingConfiguration.
            if (_corruptedConfiguration)
            {
                orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }

            if (orderConfigurationAndCustomizationError == OrderConfigurationAndCustomizationError.EverythingOk
                && _configurationDocument == null)
            {
                orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.MissingConfiguration;
            }

            // A configuration present but without a readable version is treated as corrupted
            // rather than missing.
            if (orderConfigurationAndCustomizationError == OrderConfigurationAndCustomizationError.EverythingOk
                && currentVersion == null)
            {
                orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization;
            }

            if (orderConfigurationAndCustomizationError == OrderConfigurationAndCustomizationError.EverythingOk
                && _corruptedCustomization)
            {
                orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.CorruptedCustomization;
            }

            // This step runs only with a non-null configuration and a known version.
            // CheckMissingCustomizationOrElements needs the non-null configuration because its
            // list helpers call Descendants on _configurationDocument without checking it.
            if (orderConfigurationAndCustomizationError == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                orderConfigurationAndCustomizationError = CheckMissingCustomizationOrElements();
            }

            // The version test runs last, so a higher version is reported only for documents that
            // pass every other check.
            if (orderConfigurationAndCustomizationError == OrderConfigurationAndCustomizationError.EverythingOk
                && _documentConfigurationRepository.IsConfigurationVersionHigher(currentVersion, ActualVersion))
            {
                orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.ConfigurationVersionHigherThanExpected;
            }

            // Callers read the public enum, whose members come in another order: handed over by name.
            return Enum.Parse<Orders.OrderConfigurationAndCustomizationError>(orderConfigurationAndCustomizationError.ToString());
        }

        /// <summary>
        /// Replaces the configuration with the lazily loaded default document and drops the
        /// customization. After this, most custom getters log MissingReferencedCustomization and
        /// return null. GetCustomOrderCopyOption throws instead, and
        /// GetCustomOrderDraftInitializationOptions returns an empty list. The corruption flags
        /// keep their earlier values, and a later InitConfiguration with a known type restores the
        /// type's documents.
        /// </summary>
        internal void SwitchUsedConfigurationToDefaultConfiguration()
        {
            _configurationDocument = _defaultConfigurationDocument.Value;
            _customizationDocument = null;
        }

        /// <summary>
        /// Builds the six parameters that every custom statement receives, in the order the
        /// constants above declare them. The user id is null when the order has no user or no user
        /// value. The customer and the sales team are dereferenced directly, so the order must have
        /// both set before any custom SQL runs.
        /// </summary>
        internal List<DbParameter> GetDefaultParameters(int? productInternalId, int? orderItemInternalId)
        {
            var customizationParameters = new List<DbParameter>();
            int? userInternalId = null;
            if (_order.UserInternal != null && _order.UserInternal.Value != null)
            {
                userInternalId = _order.UserInternal.Value.UserInternalId;
            }

            customizationParameters.Add(new DbStringParameter(CustomizationParameterOrderInternalId, _order.TemporaryOrderInternalId, true));
            customizationParameters.Add(new DbIntParameter(CustomizationParameterUserInternalId, userInternalId));
            customizationParameters.Add(new DbIntParameter(CustomizationParameterCustomerInternalId, _order.Customer.CustomerInternalId));
            customizationParameters.Add(new DbIntParameter(CustomizationParameterSalesTeamInternalId, _order.SalesTeam.SalesTeamInternalId));
            customizationParameters.Add(new DbIntParameter(CustomizationParameterProductInternalId, productInternalId));
            customizationParameters.Add(new DbIntParameter(CustomizationParameterOrderItemInternalId, orderItemInternalId));
            return customizationParameters;
        }

        /// <summary>
        /// Runs a custom query and returns its first row. The result is null when
        /// ExecuteQueryTopOne returns null, and also when any exception is thrown in the try block.
        /// Such an exception may come from the product inserts, a missing customer or sales team,
        /// or the query itself. It is logged as a warning and swallowed, so callers only see the
        /// null.
        /// </summary>
        internal DbDataReaderRow GetResultCustomSqlStatement(string sqlStatement, int? productInternalId = null, int? orderItemInternalId = null, params DbParameter[] addParameters)
        {
            DbDataReaderRow result = null;
            try
            {
                // The listed and restricted product inserts run for the order's customer and sales
                // team before every custom statement. They sit inside the try block, so their
                // failure also ends in a logged null.
                ListedProducts.InsertListedProducts(_order.Customer.CustomerInternalId, _order.SalesTeam.SalesTeamInternalId);
                RestrictedProducts.InsertRestrictedProducts(_order.Customer.CustomerInternalId, _order.SalesTeam.SalesTeamInternalId);
                var customizationParameters = GetDefaultParameters(productInternalId, orderItemInternalId);
                // Caller parameters are appended after the six defaults. The array passed on
                // therefore always begins with the order context.
                customizationParameters.AddRange(addParameters);
                result = DatabaseContext.Current.Database.ExecuteQueryTopOne(sqlStatement, true, customizationParameters.ToArray());
            }
            catch (Exception exception)
            {
                LogSqlWarning(exception);
            }

            return result;
        }

        /// <summary>
        /// Follows the same sequence as GetResultCustomSqlStatement but returns the reader produced
        /// by ExecuteQuery, for results with several rows. It returns null on any exception. Unlike
        /// that method, productInternalId and orderItemInternalId have no default values here.
        /// </summary>
        internal DbDataReader GetResultCustomSqlStatementAsDbDataReader(string sqlStatement, int? productInternalId, int? orderItemInternalId, params DbParameter[] addParameters)
        {
            DbDataReader result = null;
            try
            {
                ListedProducts.InsertListedProducts(_order.Customer.CustomerInternalId, _order.SalesTeam.SalesTeamInternalId);
                RestrictedProducts.InsertRestrictedProducts(_order.Customer.CustomerInternalId, _order.SalesTeam.SalesTeamInternalId);
                var customizationParameters = GetDefaultParameters(productInternalId, orderItemInternalId);
                customizationParameters.AddRange(addParameters);
                result = DatabaseContext.Current.Database.ExecuteQuery(sqlStatement, true, customizationParameters.ToArray());
            }
            catch (Exception exception)
            {
                LogSqlWarning(exception);
            }

            return result;
        }

        /// <summary>
        /// Returns false only when an exception was thrown and logged. A true result says nothing
        /// about how many rows the statement affected.
        /// </summary>
        internal bool ExecuteCustomSqlStatement(string sqlStatement, int? productInternalId, int? orderItemInternalId, params DbParameter[] addParameters)
        {
            var result = true;
            try
            {
                ListedProducts.InsertListedProducts(_order.Customer.CustomerInternalId, _order.SalesTeam.SalesTeamInternalId);
                RestrictedProducts.InsertRestrictedProducts(_order.Customer.CustomerInternalId, _order.SalesTeam.SalesTeamInternalId);
                var customizationParameters = GetDefaultParameters(productInternalId, orderItemInternalId);
                customizationParameters.AddRange(addParameters);
                DatabaseContext.Current.Database.ExecuteNonQuery(sqlStatement, true, customizationParameters.ToArray());
            }
            catch (Exception exception)
            {
                result = false;
                LogSqlWarning(exception);
            }

            return result;
        }

        /// <summary>
        /// Runs a whole script inside ExecuteWithinTransaction with the default parameters, with
        /// the product and order item ids both null. Unlike the single-statement methods, it does
        /// not call the listed and restricted product inserts first. Any exception, whether from
        /// the script or from the transaction wrapper, is logged and turned into false.
        /// </summary>
        internal bool ExecuteCustomSqlScript(string sqlScript, params DbParameter[] addParameters)
        {
            var result = true;
            try
            {
                var customizationParameters = GetDefaultParameters(null, null);
                customizationParameters.AddRange(addParameters);
                // The parameter array is built once, before the transaction starts, so a failure
                // while building it is caught without a transaction being opened.
                DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                {
                    DatabaseContext.Current.Database.ExecuteAsScript(sqlScript, false, customizationParameters.ToArray());
                });
            }
            catch (Exception exception)
            {
                result = false;
                LogSqlWarning(exception);
            }

            return result;
        }

        /// <summary>
        /// Turns each descendant of OrderValidations into a parameter set. Elements are skipped
        /// silently, without being reported, when their Value is unknown, when they are a
        /// CustomValidation without an Id, or when their Type does not map to a
        /// ValidationResultType. It throws MissingConfiguration when no configuration is loaded
        /// and, unlike the single settings, it never reads the default document.
        /// </summary>
        internal IEnumerable<ValidationRepository.OrderValidationParameters> GetOrderValidations()
        {
            var result = new List<ValidationRepository.OrderValidationParameters>();
            if (_configurationDocument != null)
            {
                var xElements = GetOrderValidationsElements();
                foreach (var xElement in xElements)
                {
                    OrderValidationFailure? validationFailure = null;
                    ValidationResultType? validationResultType = null;
                    string customId = null;

                    // Element names other than the two cases leave validationFailure null, so such
                    // elements are dropped. This includes nested children, because the list holds
                    // descendants at every depth.
                    switch (xElement.Name.ToString())
                    {
                        case "BuiltInValidation":
                            {
                                // Configuration names differ from the enum names. For example,
                                // DisallowDeliveryDateInThePast maps to
                                // DeliveryDateInThePastIsNotAllowed, while an unrecognized Value
                                // leaves the element unmapped.
                                var value = GetAttributeValue(xElement.Attribute("Value"));
                                switch (value)
                                {
                                    case "DisallowDeliveryDateInThePast":
                                        validationFailure = OrderValidationFailure.DeliveryDateInThePastIsNotAllowed;
                                        break;

                                    case "AllowOnlyCustomerDeliveryDays":
                                        validationFailure = OrderValidationFailure.DeliveryDateBeyondDeliveryDaysForCustomer;
                                        break;

                                    case "DisallowToCreateOrderForCustomerWithCreditBlock":
                                        validationFailure = OrderValidationFailure.DisallowToCreateOrderForCustomerWithCreditBlock;
                                        break;

                                    case "DisallowDeliveryDateForNonWorkingDaysAndWeekends":
                                        validationFailure = OrderValidationFailure.DisallowDeliveryDateForNonWorkingDaysAndWeekends;
                                        break;

                                    case "DisallowEmptyPONumberForCustomersWithMandatoryPONumber":
                                        validationFailure = OrderValidationFailure.DisallowEmptyPONumberForCustomersWithMandatoryPONumber;
                                        break;
                                }
                            }

                            break;

                        case "CustomValidation":
                            {
                                customId = GetAttributeValue(xElement.Attribute("Id"));
                                // A CustomValidation is kept only when its Id attribute yields a
                                // value. That Id is what GetCustomOrderValidationElement matches
                                // against the Validation entries in CustomOrderValidations.
                                validationFailure = customId != null ? OrderValidationFailure.CustomValidation : (OrderValidationFailure?)null;
                            }

                            break;
                    }

                    // The Type attribute is read for every element, whatever its name. Its mapping
                    // to ValidationResultType is done by the shared repository.
                    validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));

                    // Both parts must be present. For example, a BuiltInValidation with Value
                    // DisallowDeliveryDateInThePast becomes an entry only if its Type maps to a
                    // ValidationResultType; otherwise it is dropped.
                    if (validationFailure != null && validationResultType != null)
                    {
                        var item = new ValidationRepository.OrderValidationParameters
                        {
                            OrderValidationFailure = validationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };

                        result.Add(item);
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Lists the CopyOption entries of the customization's CustomCopyOptions section, each with
        /// its text and its SQL. Without a customization document it returns an empty list and logs
        /// nothing. Each entry is resolved again through GetCustomOrderCopyOption using its own Id,
        /// and that lookup takes the first match, so two options sharing an Id both yield the first
        /// one's text and SQL.
        /// </summary>
        internal IEnumerable<CustomOrderDraftInitializationOption> GetCustomOrderDraftInitializationOptions()
        {
            var result = new List<CustomOrderDraftInitializationOption>();
            if (_customizationDocument != null)
            {
                var xElements = GetOrderCustomCopyOptionsElements();

                foreach (var xElement in xElements)
                {
                    // Descendants of CustomCopyOptions include elements at every depth, so this
                    // name test keeps only the CopyOption elements.
                    if(xElement.Name.ToString() == "CopyOption")
                    {
                        string id = GetAttributeValue(xElement.Attribute("Id"));
                        var customConfigurationSqlParameters = GetCustomOrderCopyOption(id);
                        // An option for which the repository returns no SQL parameters is left out
                        // of the result.
                        if (customConfigurationSqlParameters != null)
                        {
                            result.Add(new CustomOrderDraftInitializationOption(id, customConfigurationSqlParameters.Value.Text, customConfigurationSqlParameters.Value.SqlStatement));
                        }
                    }
                }               
            }

            return result;
        }

        /// <summary>
        /// Works like GetOrderValidations, but over the descendants of OrderItemValidations and
        /// with the order item failure codes. Unknown values, a CustomValidation without an Id, or
        /// an unmapped Type drop the element. It throws MissingConfiguration when no configuration
        /// is loaded.
        /// </summary>
        internal IEnumerable<ValidationItemRepository.OrderItemValidationParameters> GetOrderItemValidations()
        {
            var result = new List<ValidationItemRepository.OrderItemValidationParameters>();
            if (_configurationDocument != null)
            {
                var xElements = GetOrderItemValidationsElements();
                foreach (var xElement in xElements)
                {
                    OrderItemValidationFailure? validationFailure = null;
                    ValidationResultType? validationResultType = null;
                    string customId = null;

                    switch (xElement.Name.ToString())
                    {
                        case "BuiltInValidation":
                            {
                                var value = GetAttributeValue(xElement.Attribute("Value"));
                                switch (value)
                                {
                                    // Configuration names differ from the enum names. For example,
                                    // AllowOnlyProductsListedAtCustomer maps to
                                    // CantAddOnlyListedProducts and ValidateProductQuotas maps to
                                    // ProductQuotaWasExceeded.
                                    case "AllowOnlyProductsListedAtCustomer":
                                        validationFailure = OrderItemValidationFailure.CantAddOnlyListedProducts;
                                        break;

                                    case "AllowOnlyMinimalUOM":
                                        validationFailure = OrderItemValidationFailure.CantAddProductsWithoutMinimalUnit;
                                        break;

                                    case "AllowOnlyDefaultUOM":
                                        validationFailure = OrderItemValidationFailure.CantAddProductsInNotDefaultUom;
                                        break;

                                    case "ValidateComboProductsAvailableQuantities":
                                        validationFailure = OrderItemValidationFailure.AvailableComboProductQtyForCustomerGroupWasExceeded;
                                        break;

                                    case "ValidateReturnablesQuantity":
                                        validationFailure = OrderItemValidationFailure.QuantityReturnableDoesNotMeetRequirements;
                                        break;

                                    case "ValidateProductQuotas":
                                        validationFailure = OrderItemValidationFailure.ProductQuotaWasExceeded;
                                        break;
                                }
                            }

                            break;

                        case "CustomValidation":
                            {
                                customId = GetAttributeValue(xElement.Attribute("Id"));
                                // The Id kept here is matched by
                                // GetCustomOrderItemValidationElement against the Validation
                                // entries in CustomOrderItemValidations.
                                validationFailure = customId != null ? OrderItemValidationFailure.CustomValidation : (OrderItemValidationFailure?)null;
                            }

                            break;
                    }

                    validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));

                    if (validationFailure != null && validationResultType != null)
                    {
                        var item = new ValidationItemRepository.OrderItemValidationParameters
                        {
                            OrderItemValidationFailure = validationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };

                        result.Add(item);
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Starts from General and, unlike most getters, does not throw when no configuration is
        /// loaded. GetProductBasePrice(false) reads the default document when the configuration has
        /// no ProductBasePrice element. A BuiltInProductBasePrice whose Value is anything other
        /// than General also leaves General in place.
        /// </summary>
        internal ProductBasePriceAlgorithmParameters GetBasePriceParameters()
        {
            var productBasePriceAlgorithmParameters = new ProductBasePriceAlgorithmParameters { ProductBasePriceAlgorithm = ProductBasePriceAlgorithm.General };
            if (_configurationDocument != null)
            {
                var actualBasePriceElement = GetProductBasePrice(false);
                if (actualBasePriceElement != null)
                {
                    switch (actualBasePriceElement.Name.ToString())
                    {
                        case "BuiltInProductBasePrice":
                            {
                                if (GetAttributeValue(actualBasePriceElement.Attribute("Value")) == "General")
                                {
                                    productBasePriceAlgorithmParameters.ProductBasePriceAlgorithm = ProductBasePriceAlgorithm.General;
                                }
                            }

                            break;

                        // Custom is chosen only if the CustomProductBasePrice with this Id has a
                        // Label or a Value element in the customization. Otherwise the result
                        // silently stays General, although the two lookups log their warnings.
                        case "CustomProductBasePrice":
                            {
                                var customId = GetAttributeValue(actualBasePriceElement.Attribute("Id"));
                                if (GetCustomProductBasePriceLabel(customId) != null
                                    || GetCustomProductBasePriceValue(customId) != null)
                                {
                                    productBasePriceAlgorithmParameters.ProductBasePriceAlgorithm = ProductBasePriceAlgorithm.Custom;
                                    productBasePriceAlgorithmParameters.CustomId = customId;
                                }
                            }

                            break;
                    }
                }
            }

            return productBasePriceAlgorithmParameters;
        }

        /// <summary>
        /// Starts from Anytime and reads the built-in or custom cancellation element from the
        /// configuration, or from the default document when the configuration has neither. An
        /// unknown built-in Value keeps Anytime. A custom element counts only when
        /// GetCustomOrderCancellationAvailability finds its SQL in the customization; otherwise
        /// Anytime is kept.
        /// </summary>
        internal OrderCancelRepository.OrderCancellationAvailabilityParameters GetOrderCancellationAvailabilityParameters()
        {
            var orderCancellationAvailabilityParameters = new OrderCancelRepository.OrderCancellationAvailabilityParameters { CancellationAvailability = OrderCancellationAvailability.Anytime };
            if (_configurationDocument != null)
            {
                var orderCancellationAvailabilityElement = GetOrderCancellationAvailabilityElement(false);
                switch (orderCancellationAvailabilityElement.Name.ToString())
                {
                    case "BuiltInCancellationAvailability":
                        {
                            switch (GetAttributeValue(orderCancellationAvailabilityElement.Attribute("Value")))
                            {
                                case "Anytime":
                                    orderCancellationAvailabilityParameters.CancellationAvailability = OrderCancellationAvailability.Anytime;
                                    break;

                                case "NotAllowed":
                                    orderCancellationAvailabilityParameters.CancellationAvailability = OrderCancellationAvailability.NotAllowed;
                                    break;

                                case "TillSynchronization":
                                    orderCancellationAvailabilityParameters.CancellationAvailability = OrderCancellationAvailability.TillSynchronization;
                                    break;

                                case "UntilActivityFinish":
                                    orderCancellationAvailabilityParameters.CancellationAvailability = OrderCancellationAvailability.UntilActivityFinish;
                                    break;
                            }
                        }

                        break;

                    case "CustomCancellationAvailability":
                        {
                            var customId = GetAttributeValue(orderCancellationAvailabilityElement.Attribute("Id"));
                            if (GetCustomOrderCancellationAvailability(customId) != null)
                            {
                                orderCancellationAvailabilityParameters.CancellationAvailability = OrderCancellationAvailability.Custom;
                                orderCancellationAvailabilityParameters.CustomId = customId;
                            }
                        }

                        break;
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return orderCancellationAvailabilityParameters;
        }

        /// <summary>
        /// Starts from Anytime and reads BuiltInEditAvailability, falling back to the default
        /// document. Two names differ from the enum: MineUntilSynchronization maps to
        /// MyOnlyUntilSynchronization and MineUntilCutoff maps to MyOnlyUntilCutoff. An unknown
        /// Value keeps Anytime.
        /// </summary>
        internal OrderEditAvailability GetOrderEditAvailability()
        {
            var orderEditAvailability = OrderEditAvailability.Anytime;
            if (_configurationDocument != null)
            {
                var orderEditAvailabilityElement = GetOrderEditAvailabilityElement(false);
                switch (GetAttributeValue(orderEditAvailabilityElement.Attribute("Value")))
                {
                    case "Anytime":
                        orderEditAvailability = OrderEditAvailability.Anytime;
                        break;

                    case "NotAllowed":
                        orderEditAvailability = OrderEditAvailability.NotAllowed;
                        break;

                    case "MineUntilSynchronization":
                        orderEditAvailability = OrderEditAvailability.MyOnlyUntilSynchronization;
                        break;

                    case "MineUntilCutoff":
                        orderEditAvailability = OrderEditAvailability.MyOnlyUntilCutoff;
                        break;

                    case "AllUntilCutoff":
                        orderEditAvailability = OrderEditAvailability.AllUntilCutoff;
                        break;
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return orderEditAvailability;
        }

        /// <summary>
        /// Returns false when the element exists neither in the configuration nor in the default
        /// document. It throws MissingConfiguration without a configuration.
        /// </summary>
        internal bool GetAvailableForPayment()
        {
            var availableForPayment = false;
            if (_configurationDocument != null)
            {
                var availableForPaymentElement = GetAvailableForPaymentElement(false);
                if (availableForPaymentElement != null)
                {
                    var value = GetAttributeValue(availableForPaymentElement.Attribute("Value"));
                    // Both sides are lowered before comparing, so "True", "true" and "TRUE" all
                    // give true, while "yes" or "1" give false.
                    availableForPayment = "True".ToLower().Equals(value.ToLower());
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return availableForPayment;
        }

        /// <summary>
        /// Reads only the configuration document, with no fallback to the default. It returns the
        /// RowType number only when Value is exactly "Yes" and RowType parses as an int. For
        /// example, Value="Yes" with RowType="3" gives 3, while Value="yes" or RowType="A" gives
        /// null.
        /// </summary>
        internal int? GetOrderItemTypeInternalIdForAutomaticallyAddReturnables()
        {
            int? orderItemTypeInternalIdForReturnable = null;
            if (_configurationDocument != null)
            {
                var automaticallyAddReturnablesElement = GetAutomaticallyAddReturnablesElement();
                if (automaticallyAddReturnablesElement != null)
                {
                    var value = GetAttributeValue(automaticallyAddReturnablesElement.Attribute("Value"));
                    if ("Yes".Equals(value)
                        && int.TryParse(GetAttributeValue(automaticallyAddReturnablesElement.Attribute("RowType")), out int digit))
                    {
                        orderItemTypeInternalIdForReturnable = digit;
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }


            return orderItemTypeInternalIdForReturnable;
        }

        /// <summary>
        /// Reads only the configuration document. The flag is true only for an exact,
        /// case-sensitive Value of FirstWithLowestStepNumber; any other value, or no element, gives
        /// false.
        /// </summary>
        internal bool GetOnlyRowManualDiscountsFirstWithLowestStepNumber()
        {
            var onlyFirstWithLowestStepNumber = false;
            if (_configurationDocument != null)
            {
                var showApplicableRowManualDiscountsElement = GetShowApplicableRowManualDiscountsElement();
                if (showApplicableRowManualDiscountsElement != null)
                {
                    var value = GetAttributeValue(showApplicableRowManualDiscountsElement.Attribute("Value"));
                    if ("FirstWithLowestStepNumber".Equals(value))
                    {
                        onlyFirstWithLowestStepNumber = true;
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return onlyFirstWithLowestStepNumber;
        }

        /// <summary>
        /// The element lookup always falls back to the default document when the configuration has
        /// no AvailableCampaignTypes under Campaigns. The Value is compared with Specific without
        /// regard to case, so "specific" also gives true.
        /// </summary>
        internal bool GetIsSpecificAvailableCampaignTypes()
        {
            var isSpecificAvailableCampaignTypes = false;
            if (_configurationDocument != null)
            {
                var availableCampaignsElement = GetAvailableCampaignTypesElement();
                if (availableCampaignsElement != null)
                {
                    var value = GetAttributeValue(availableCampaignsElement.Attribute("Value"));
                    isSpecificAvailableCampaignTypes = "Specific".ToLower().Equals(value.ToLower());
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return isSpecificAvailableCampaignTypes;
        }

        /// <summary>
        /// Returns a list with at most one entry: the element chosen under DefaultWholesaler, read
        /// from the configuration or else from the default document. Type carries the element's
        /// name. Id carries the Value attribute for BuiltInWholesaler or the Id attribute for
        /// CustomWholesaler. An element with any other name is still added, but without an Id being
        /// assigned, so callers must check Type.
        /// </summary>
        internal IEnumerable<OrderInitializationRepository.DefaultWholesalerParameters> GetDefaultWholesaler()
        {
            var result = new List<OrderInitializationRepository.DefaultWholesalerParameters>();
            if (_configurationDocument != null)
            {
                var defaultWholesalerElement = GetDefaultWholesalerElement(false);
                if (defaultWholesalerElement != null)
                {
                    var item = new OrderInitializationRepository.DefaultWholesalerParameters
                    {
                        Type = defaultWholesalerElement.Name.ToString()
                    };

                    switch (item.Type)
                    {
                        case "BuiltInWholesaler":
                            item.Id = GetAttributeValue(defaultWholesalerElement.Attribute("Value"));
                            break;

                        case "CustomWholesaler":
                            item.Id = GetAttributeValue(defaultWholesalerElement.Attribute("Id"));
                            break;
                    }

                    result.Add(item);
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Returns at most one entry, like GetDefaultWholesaler. For the built-in Basic value it
        /// also copies DaysFromNow as raw text, and copies SkipDays only when it is one of the four
        /// known names. For example, SkipDays="Holidays" leaves SkipDays unassigned, while
        /// DaysFromNow="abc" is copied unchanged.
        /// </summary>
        internal IEnumerable<OrderInitializationRepository.DefaultDeliveryDateParameters> GetDefaultDeliveryDate()
        {
            var result = new List<OrderInitializationRepository.DefaultDeliveryDateParameters>();
            if (_configurationDocument != null)
            {
                var defaultDeliveryDateElement = GetDefaultDeliveryDateElement(false);
                if (defaultDeliveryDateElement != null)
                {
                    var item = new OrderInitializationRepository.DefaultDeliveryDateParameters
                    {
                        Type = defaultDeliveryDateElement.Name.ToString()
                    };

                    switch (item.Type)
                    {
                        case "BuiltInDeliveryDate":
                            item.Id = GetAttributeValue(defaultDeliveryDateElement.Attribute("Value"));
                            if (item.Id == "Basic")
                            {
                                item.DaysFromNow = GetAttributeValue(defaultDeliveryDateElement.Attribute("DaysFromNow"));
                                var skipDays = GetAttributeValue(defaultDeliveryDateElement.Attribute("SkipDays"));
                                if (skipDays == "Weekends" || skipDays == "NonWorkingDays" || skipDays == "NonWorkingDaysAndWeekends" || skipDays == "None")
                                {
                                    item.SkipDays = skipDays;
                                }
                            }

                            break;

                        case "CustomDeliveryDate":
                            item.Id = GetAttributeValue(defaultDeliveryDateElement.Attribute("Id"));
                            break;
                    }

                    result.Add(item);
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Returns null unless the chosen element is CustomOtherHeaderFields and carries an Id
        /// attribute. A built-in element, or a custom one without an Id, gives null, as does an
        /// absent setting.
        /// </summary>
        internal OrderInitializationRepository.OrderHeaderFieldParameters GetDefaultOrderHeaderOtherFields()
        {
            OrderInitializationRepository.OrderHeaderFieldParameters result = null;
            if (_configurationDocument != null)
            {
                var defaultOrderHeaderOtherFieldsElement = GetDefaultOrderHeaderOtherFieldsElement(false);
                if (defaultOrderHeaderOtherFieldsElement != null
                    && defaultOrderHeaderOtherFieldsElement.Name == "CustomOtherHeaderFields")
                {
                    // The attribute's presence is tested separately, so an Id attribute with an
                    // empty value still produces a result object.
                    if (defaultOrderHeaderOtherFieldsElement.Attributes().Any(x => x.Name == "Id"))
                    {
                        result = new OrderInitializationRepository.OrderHeaderFieldParameters
                        {
                            Id = GetAttributeValue(defaultOrderHeaderOtherFieldsElement.Attribute("Id"))
                        };
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Always returns an object. Type and Id stay unassigned when no AllowedOrderRowTypes child
        /// is found in either the configuration or the default document.
        /// </summary>
        internal OrderInitializationRepository.AllowedOrderRowTypesParameters GetAllowedOrderRowTypes()
        {
            var result = new OrderInitializationRepository.AllowedOrderRowTypesParameters();
            if (_configurationDocument != null)
            {
                var allowedOrderRowTypesElement = GetAllowedOrderRowTypesElement(false);
                if (allowedOrderRowTypesElement != null)
                {
                    result.Type = allowedOrderRowTypesElement.Name.ToString();
                    switch (result.Type)
                    {
                        case "BuiltInOrderRowTypes":
                            result.Id = GetAttributeValue(allowedOrderRowTypesElement.Attribute("Value"));
                            break;

                        case "CustomOrderRowTypes":
                            result.Id = GetAttributeValue(allowedOrderRowTypesElement.Attribute("Id"));
                            break;
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Starts from NotUsed. An unknown Value, or an element absent from both documents, keeps
        /// NotUsed.
        /// </summary>
        internal DeliveryScheduleType GetDeliveryScheduleType()
        {
            var result = DeliveryScheduleType.NotUsed;
            if (_configurationDocument != null)
            {
                var deliveryScheduleElement = GetDeliveryScheduleElement(false);
                if (deliveryScheduleElement != null)
                {
                    switch (GetAttributeValue(deliveryScheduleElement.Attribute("Value")))
                    {
                        case "NotUsed":
                            result = DeliveryScheduleType.NotUsed;
                            break;
                        case "AnyDate":
                            result = DeliveryScheduleType.AnyDate;
                            break;
                        case "BasedOnCustomersDeliveryDays":
                            result = DeliveryScheduleType.BasedOnCustomersDeliveryDays;
                            break;
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Returns the Value as an int, or 0 when it cannot be parsed or no element exists. For
        /// example, "15" gives 15 and "15%" gives 0. No range is enforced, so "150" gives 150.
        /// </summary>
        internal int GetNextPackagingNotificationPercentage()
        {
            var nextPackagingNotification = 0;
            if (_configurationDocument != null)
            {
                var nextPackagingNotificationElement = GetNextPackagingNotificationPercentageElement(false);
                if (nextPackagingNotificationElement != null)
                {
                    // The result of TryParse is ignored because a failed parse already writes 0 to
                    // the out variable.
                    int.TryParse(GetAttributeValue(nextPackagingNotificationElement.Attribute("Value")), out nextPackagingNotification);
                }

            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return nextPackagingNotification;
        }

        /// <summary>
        /// Reads only the default document, loading it on first use, whatever the order type's
        /// configuration says.
        /// </summary>
        internal OrderDraft.InitialSetOfProductsParameters GetDefaultInitialSetOfProducts()
        {
            return GetInitialSetOfProductsFromDocument(_defaultConfigurationDocument.Value);
        }

        /// <summary>
        /// Reads the configuration's setting and, when that setting is unusable, replaces the whole
        /// result with the default document's setting. It throws MissingConfiguration when no
        /// configuration is loaded.
        /// </summary>
        internal OrderDraft.InitialSetOfProductsParameters GetInitialSetOfProducts()
        {
            OrderDraft.InitialSetOfProductsParameters result;
            if (_configurationDocument != null)
            {
                result = GetInitialSetOfProductsFromDocument(_configurationDocument);
                // Accepted results are a CustomSetOfProducts with an Id, or a BuiltInSetOfProducts
                // whose Value is All, ListedAtCustomer, AllExceptRestricted or
                // BasedOnCustomerListingType, or FromProductGroup with a parsable GroupId.
                // Anything else falls back to the default document, whose result is not checked
                // again. Examples are no element at all, which leaves Type not set to either name,
                // or FromProductGroup with GroupId="x".
                if ((result.Type != "CustomSetOfProducts" && result.Type != "BuiltInSetOfProducts")
                    || (result.Type == "CustomSetOfProducts" && result.Id == null)
                    || (result.Type == "BuiltInSetOfProducts" &&
                    result.Id != "All" && result.Id != "ListedAtCustomer" && result.Id != "AllExceptRestricted"
                    && result.Id != "BasedOnCustomerListingType" && !(result.Id == "FromProductGroup" && result.GroupInternalId != null))
                    )
                {
                    result = GetInitialSetOfProductsFromDocument(_defaultConfigurationDocument.Value);
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Unlike the other getters, it returns Off instead of throwing when no configuration is
        /// loaded. A configuration element with an unknown Value yields null, so the default
        /// document's value is used, and Off is used when that is absent or unknown as well.
        /// </summary>
        internal ExternalPricingMode GetExternalPricingMode()
        {
            ExternalPricingMode? result = null;
            if (_configurationDocument != null)
            {
                var externalPricingModeConfig = GetExternalPricingModeFromDocument(_configurationDocument);
                result = (externalPricingModeConfig != null) ? externalPricingModeConfig : GetExternalPricingModeFromDocument(_defaultConfigurationDocument.Value);
            }

            return result ?? ExternalPricingMode.Off;
        }

        /// <summary>
        /// Builds the SQL parameters of the Validation with this Id from the CustomOrderValidations
        /// section, passing the section's default SQL statement to the repository. It then adds the
        /// element's NavigationAction attribute. When either the customization or the element is
        /// absent, it logs a warning and returns null.
        /// </summary>
        internal XmlOrderCustomValidationSqlParameters GetCustomOrderValidation(string extensionId)
        {
            XmlOrderCustomValidationSqlParameters result = null;
            if (_customizationDocument != null)
            {
                // The default statement is read from the customization by section name before the
                // element lookup, so it is fetched even when the element turns out to be absent.
                var defaultSqlStatement = GetDefaultSqlStatement("CustomOrderValidations");
                var customOrderValidationElement = GetCustomOrderValidationElement(extensionId);
                if (customOrderValidationElement != null)
                {
                    result = new XmlOrderCustomValidationSqlParameters(
                        _documentConfigurationRepository.GetCustomConfigurationSqlParameters(customOrderValidationElement, defaultSqlStatement));
                    result.NavigationAction = GetAttributeValue(customOrderValidationElement.Attribute("NavigationAction"));
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
            }

            return result;
        }

        /// <summary>
        /// Looks the Id up in CustomDocumentEntryValidations, but takes its default SQL statement
        /// from the CustomOrderValidations section. It returns null with a logged warning when the
        /// customization or the element is absent.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomOrderEntryValidation(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultSqlStatement = GetDefaultSqlStatement("CustomOrderValidations");
                var customOrderValidationElement = GetCustomOrderEntryValidationElement(extensionId);
                if (customOrderValidationElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParameters(customOrderValidationElement, defaultSqlStatement);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Looks the Id up among the Validation entries of CustomOrderItemValidations, using that
        /// section's default statement. It returns null with a logged warning when the
        /// customization or the element is absent.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomOrderItemValidation(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultSqlStatement = GetDefaultSqlStatement("CustomOrderItemValidations");
                var customOrderItemValidationElement = GetCustomOrderItemValidationElement(extensionId);
                if (customOrderItemValidationElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParameters(customOrderItemValidationElement, defaultSqlStatement);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Uses the WithoutLocalization variant with an empty default statement. The element is the
        /// CustomDefaultWholesaler with this Id under CustomOrderInitialization. It returns null
        /// with a warning when the customization or the element is absent.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomDefaultWholesaler(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultWholesalerElement = GetCustomDefaultWholesalerElement(extensionId);
                if (defaultWholesalerElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(defaultWholesalerElement, string.Empty);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetCustomDefaultWholesaler, but for the CustomDeliveryDate with this Id
        /// under CustomOrderInitialization.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomDefaultDeliveryDate(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultDeliveryDateElement = GetCustomDefaultDeliveryDateElement(extensionId);
                if (defaultDeliveryDateElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(defaultDeliveryDateElement, string.Empty);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Same pattern for the CustomAllowedOrderRowTypes with this Id under CustomProductList,
        /// using an empty default statement.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomAllowedOrderRowTypesSqlStatement(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var allowedOrderRowTypesElement = GetCustomAllowedOrderRowTypesElement(extensionId);
                if (allowedOrderRowTypesElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(allowedOrderRowTypesElement, string.Empty);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Returns the raw SQL text rather than XmlConfigurationSqlParameters. The text comes from
        /// the first SQLStatement at any depth in the CustomInitialSetOfProducts with this Id. Only
        /// the first child node of SQLStatement is read, and only when it is an XText, which
        /// includes CDATA. A statement that begins with a comment or a child element therefore
        /// gives null.
        /// </summary>
        internal string GetCustomProductListSqlStatement(string extensionId)
        {
            string result = null;
            if (_customizationDocument != null)
            {
                var productListSqlElement = GetCustomProductListSqlElement(extensionId);
                if (productListSqlElement != null)
                {
                    var sqlStatement = productListSqlElement.Descendants("SQLStatement").FirstOrDefault();
                    if (sqlStatement != null)
                    {
                        result = (sqlStatement.FirstNode as XText)?.Value;
                    }
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Builds the parameters for the Statistic with this Id in CustomOrderStatistics, with that
        /// section's default statement. It returns null with a warning when the customization or
        /// the element is absent.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomOrderStatistic(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultStatement = GetDefaultSqlStatement("CustomOrderStatistics");
                var orderStatisticElement = GetCustomOrderStatisticElement(extensionId);
                if (orderStatisticElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParameters(orderStatisticElement, defaultStatement);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Uses the WithoutSqlField variant with the CustomProductSortingItems default statement.
        /// The SQL it returns is an ordering expression, which the validation tests by placing it
        /// inside VerifySortingStatement.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomOrderProductSorting(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultStatement = GetDefaultSqlStatement("CustomProductSortingItems");
                var orderProductSortingELement = GetCustomOrderProductSortingElement(extensionId);
                if (orderProductSortingELement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(orderProductSortingELement, defaultStatement);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Builds the parameters for the Item with this Id in CustomProductAdditionalInfo, with
        /// that section's default statement. GetIsCustomProductAdditionalInfoDocumentRelated reads
        /// the same element for its DocumentItemRelated flag.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomProductAdditionalInfo(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultStatement = GetDefaultSqlStatement("CustomProductAdditionalInfo");
                var productAdditionalInfoElement = GetCustomProductAdditionalInfoElement(extensionId);
                if (productAdditionalInfoElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParameters(productAdditionalInfoElement, defaultStatement);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Builds the parameters for the CustomFlag with this Id in CustomProductFlags, with that
        /// section's default statement. It returns null with a warning when the customization or
        /// the element is absent.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomProductFlag(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultStatement = GetDefaultSqlStatement("CustomProductFlags");
                var productFlagElement = GetCustomProductFlagElement(extensionId);
                if (productFlagElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParameters(productFlagElement, defaultStatement);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Looks the Id up under CustomGeneralSettings and uses an empty default statement.
        /// GetOrderCancellationAvailabilityParameters relies on a non-null result here before it
        /// reports Custom.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomOrderCancellationAvailability(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var customOrderCancellationAvailabilityElement = GetCustomOrderCancellationAvailabilityElement(extensionId);
                if (customOrderCancellationAvailabilityElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(customOrderCancellationAvailabilityElement, string.Empty);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Returns OrderProductGeneralInfo only for a Dependency attribute exactly equal to
        /// ProductOnOrderGenInfo. Any other value, or no attribute, gives null without a warning.
        /// Only an absent price element or an absent customization is logged.
        /// </summary>
        internal CustomBasePriceDepends? GetBasePriceDepends(string extensionId)
        {
            CustomBasePriceDepends? result = null;
            if (_customizationDocument != null)
            {
                var customProductBasePrice = GetCustomProductBasePriceElement(extensionId);
                if (customProductBasePrice != null)
                {
                    var dependency = GetAttributeValue(customProductBasePrice.Attribute("Dependency"));
                    if (dependency != null)
                    {
                        if (dependency.Equals("ProductOnOrderGenInfo"))
                        {
                            result = CustomBasePriceDepends.OrderProductGeneralInfo;
                        }
                    }
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Looks up both the Label and the Value so that the warning is logged only when the
        /// CustomProductBasePrice has neither, or does not exist. A price with only a Value returns
        /// null here without logging.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomProductBasePriceLabel(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var customProductBasePriceValueElement = GetCustomProductBasePriceValueElement(extensionId);
                var customProductBasePriceLabelElement = GetCustomProductBasePriceLabelElement(extensionId);
                if ((customProductBasePriceValueElement == null) && (customProductBasePriceLabelElement == null))
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
                if (customProductBasePriceLabelElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(customProductBasePriceLabelElement, string.Empty);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Mirrors GetCustomProductBasePriceLabel, returning the Value element's parameters. A
        /// price with only a Label returns null here without logging.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomProductBasePriceValue(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var customProductBasePriceValueElement = GetCustomProductBasePriceValueElement(extensionId);
                var customProductBasePriceLabelElement = GetCustomProductBasePriceLabelElement(extensionId);
                if ((customProductBasePriceValueElement == null) && (customProductBasePriceLabelElement == null))
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }

                if (customProductBasePriceValueElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(customProductBasePriceValueElement, string.Empty);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Looks the Id up in CustomGeneralSettings and uses an empty default statement. It returns
        /// null with a warning when the customization or the element is absent.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetCustomOrderSignatureRequirement(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var customOrderSignatureRequirementElement = GetCustomOrderSignatureRequirementElement(extensionId);
                if (customOrderSignatureRequirementElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(customOrderSignatureRequirementElement, string.Empty);
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Fills the macros in a message from the row's columns by delegating to the shared
        /// repository.
        /// </summary>
        internal string ReplaceMacroValidation(string msgText, DbDataReaderRow readerRow)
        {
            return _documentConfigurationRepository.ReplaceMacro(msgText, readerRow);
        }

        /// <summary>
        /// Same as ReplaceMacroValidation, but passes a formatter that turns numeric column values
        /// into text.
        /// </summary>
        internal string ReplaceMacroBasePriceValue(string msgText, DbDataReaderRow readerRow, Func<decimal, string> getValueForNumberParameter)
        {
            return _documentConfigurationRepository.ReplaceMacro(msgText, readerRow, getValueForNumberParameter);
        }

        /// <summary>
        /// Starts from Optional and reads the built-in or custom signature element, falling back to
        /// the default document when neither is in the configuration. A custom element sets Custom
        /// and its Id without checking that the customization holds it, unlike cancellation
        /// availability, which requires the SQL to exist first.
        /// </summary>
        internal ValidationRepository.OrderSignatureRequirementParameters GetOrderSignatureRequirementParameters()
        {
            var orderSignatureRequirementParameters = new ValidationRepository.OrderSignatureRequirementParameters
            { SignatureRequirement = OrderSignatureRequirement.Optional };
            if (_configurationDocument != null)
            {
                var orderSignatureRequirementElement = GetOrderSignatureRequirementElement(false);
                switch (orderSignatureRequirementElement.Name.ToString())
                {
                    case "BuiltInSignatureRequirement":
                        {
                            switch (GetAttributeValue(orderSignatureRequirementElement.Attribute("Value")))
                            {
                                case "Optional":
                                    orderSignatureRequirementParameters.SignatureRequirement = OrderSignatureRequirement.Optional;
                                    break;

                                case "Mandatory":
                                    orderSignatureRequirementParameters.SignatureRequirement = OrderSignatureRequirement.Mandatory;
                                    break;

                                case "BaseOnCustomer":
                                    orderSignatureRequirementParameters.SignatureRequirement = OrderSignatureRequirement.BaseOnCustomer;
                                    break;

                                case "NoSignature":
                                    orderSignatureRequirementParameters.SignatureRequirement = OrderSignatureRequirement.NoSignature;
                                    break;
                            }
                        }

                        break;

                    case "CustomSignatureRequirement":
                        {
                            orderSignatureRequirementParameters.SignatureRequirement = OrderSignatureRequirement.Custom;
                            orderSignatureRequirementParameters.CustomId = GetAttributeValue(orderSignatureRequirementElement.Attribute("Id"));
                        }

                        break;
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return orderSignatureRequirementParameters;
        }

        /// <summary>
        /// Accepts two layouts. In the first, a DocumentEntryValidations list holds
        /// BuiltInValidation and CustomValidation children, and each takes its result type from the
        /// Type attribute. In the second, a single CreateDocumentsForCustomersWithCreditBlock
        /// element sits in GeneralSettings, and its Value attribute is itself the result type.
        /// Custom validations here are kept even without an Id, unlike order validations.
        /// </summary>
        internal List<ValidationRepository.OrderEntryValidationParameters> GetOrderEntryValidations()
        {
            var result = new List<ValidationRepository.OrderEntryValidationParameters>();
            if (_configurationDocument != null)
            {
                var xElements = GetDocumentEntryValidationsElements(false);
                foreach (var xElement in xElements)
                {
                    OrderEntryValidationFailure? validationFailure = null;
                    ValidationResultType? validationResultType = null;
                    string customId = null;

                    switch (xElement.Name.ToString())
                    {
                        case "BuiltInValidation":
                            {
                                var value = GetAttributeValue(xElement.Attribute("Value"));
                                switch (value)
                                {
                                    case "CreateDocumentsForCustomersWithCreditBlock":
                                        // The built-in entry reads its result type only when its
                                        // Value is recognized, so an unknown Value leaves both
                                        // fields null and the element is dropped.
                                        validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));
                                        validationFailure = OrderEntryValidationFailure.CreateDocumentsForCustomersWithCreditBlock;
                                        break;
                                }
                            }

                            break;

                        // This is the single-element layout, in which the element's Value
                        // attribute, rather than Type, is mapped to the result type.
                        case "CreateDocumentsForCustomersWithCreditBlock":
                            {
                                validationFailure = OrderEntryValidationFailure.CreateDocumentsForCustomersWithCreditBlock;
                                validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Value"));
                            }

                            break;

                        case "CustomValidation":
                            {
                                validationFailure = OrderEntryValidationFailure.CustomValidation;
                                customId = GetAttributeValue(xElement.Attribute("Id"));
                                validationResultType = _documentConfigurationRepository.GetValidationResultType(xElement.Attribute("Type"));
                            }

                            break;
                    }

                    if (validationFailure != null && validationResultType != null)
                    {
                        var item = new ValidationRepository.OrderEntryValidationParameters
                        {
                            OrderValidationFailure = validationFailure.Value,
                            ValidationResultType = validationResultType.Value,
                            CustomId = customId
                        };

                        result.Add(item);
                    }
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Returns true only when DocumentItemRelated equals "true" in any letter case. A blank or
        /// absent attribute, or an absent element, gives false; only an absent customization is
        /// logged.
        /// </summary>
        internal bool GetIsCustomProductAdditionalInfoDocumentRelated(string extensionId)
        {
            var result = false;
            if (_customizationDocument != null)
            {
                var productAdditionalInfoElement = GetCustomProductAdditionalInfoElement(extensionId);
                if (productAdditionalInfoElement != null)
                {
                    var value = GetAttributeValue(productAdditionalInfoElement.Attribute("DocumentItemRelated"));
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        result = "TRUE".Equals(value.ToUpper());
                    }
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Builds one parameter set for each Field element, at any depth, inside the
        /// CustomOtherHeaderFields with this Id, all sharing that section's default statement.
        /// Fields for which the repository returns null are skipped, so the list can be shorter
        /// than the number of Field elements.
        /// </summary>
        internal IEnumerable<XmlConfigurationSqlParameters> GetCustomOrderHeaderOtherFields(string extensionId)
        {
            var result = new List<XmlConfigurationSqlParameters>();
            if (_customizationDocument != null)
            {
                var customOrderHeaderOtherFieldsElement = GetCustomOrderHeaderOtherFieldsElement(extensionId);
                if (customOrderHeaderOtherFieldsElement != null)
                {
                    var defaultSqlStatement = GetDefaultSqlStatement("CustomOtherHeaderFields");
                    var fieldsElements = customOrderHeaderOtherFieldsElement.Descendants().Where(x => x.Name == "Field");
                    foreach (var fieldElement in fieldsElements)
                    {
                        var value = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(fieldElement, defaultSqlStatement);
                        if (value != null)
                        {
                            result.Add(value.Value);
                        }
                    }
                }
                else
                {
                    LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                LogWarning(OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Unlike the other custom getters, this one throws OrderException instead of logging when
        /// the customization or the referenced CopyOption is absent.
        /// </summary>
        private XmlConfigurationSqlParameters? GetCustomOrderCopyOption(string extensionId)
        {
            XmlConfigurationSqlParameters? result = null;
            if (_customizationDocument != null)
            {
                var defaultSqlStatement = GetDefaultSqlStatement("CustomCopyOptions");
                var copyOptionElement = GetCustomOrderCopyOptionElement(extensionId);
                if (copyOptionElement != null)
                {
                    result = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(copyOptionElement, defaultSqlStatement);
                }
                else
                {
                    throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization);
                }
            }
            else
            {
                throw new OrderException(Orders.OrderConfigurationAndCustomizationError.MissingReferencedCustomization);
            }

            return result;
        }

        /// <summary>
        /// Shared check for a list of configuration elements that point by Id into the
        /// customization. getElement resolves the Id, getCustomConfigurationSqlParameters builds
        /// the SQL, and CheckQuery must accept the statement. It stops at the first failure: an
        /// unresolved Id gives MissingReferencedElementInCustomization, and absent parameters or a
        /// rejected query give WrongSqlInCustomization. An empty list returns EverythingOk.
        /// </summary>
        private OrderConfigurationAndCustomizationError GetOrderConfigurationAndCustomizationError(List<XElement> customConfigElements,
            string defaultSqlStatement, Func<string, XElement> getElement, Func<XElement, string, XmlConfigurationSqlParameters?> getCustomConfigurationSqlParameters)
        {
            var result = OrderConfigurationAndCustomizationError.EverythingOk;

            foreach (var customConfigElement in customConfigElements)
            {
                var element = getElement(GetAttributeValue(customConfigElement.Attribute("Id")));
                if (element != null)
                {
                    var configurationSqlParameters = getCustomConfigurationSqlParameters(element, defaultSqlStatement);
                    if (configurationSqlParameters != null
                        && DatabaseContext.Current.Database.CheckQuery(configurationSqlParameters.Value.SqlStatement))
                    {
                        continue;
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.WrongSqlInCustomization;
                        break;
                    }
                }
                else
                {
                    result = OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks each custom feature in a fixed order, and each section runs only while the result
        /// is still EverythingOk, so the first problem wins. A configured custom reference needs a
        /// customization document, or MissingReferencedCustomization is reported. It also needs the
        /// referenced element, or MissingReferencedElementInCustomization is reported, and SQL that
        /// CheckQuery accepts, or WrongSqlInCustomization is reported. Single settings are read
        /// with onlyActualConfiguration true, so the default document is never checked here.
        /// </summary>
        private OrderConfigurationAndCustomizationError CheckMissingCustomizationOrElements()
        {
            var result = OrderConfigurationAndCustomizationError.EverythingOk;

            #region Order validations

            // Only CustomValidation children need the customization, because built-in validations
            // carry no SQL.
            var orderValidationCustomElements = GetOrderValidationsElements().Where(x => x.Name == ("CustomValidation")).ToList();
            if (orderValidationCustomElements.Count > 0 && result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                if (_customizationDocument != null)
                {
                    var defaultSqlStatement = GetDefaultSqlStatement("CustomOrderValidations");
                    result = GetOrderConfigurationAndCustomizationError(orderValidationCustomElements, defaultSqlStatement,
                        GetCustomOrderValidationElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                }
                else
                {
                    result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                }
            }

            #endregion

            #region Order entry validations

            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                // With true, the lookup reads only the configuration. The single-element
                // GeneralSettings layout contains no CustomValidation, so only a
                // DocumentEntryValidations list can trigger this check.
                var orderEntryValidationCustomElements = GetDocumentEntryValidationsElements(true).Where(x => x.Name == ("CustomValidation")).ToList();
                if (orderEntryValidationCustomElements.Count > 0 && result == OrderConfigurationAndCustomizationError.EverythingOk)
                {
                    if (_customizationDocument != null)
                    {
                        var defaultSqlStatement = GetDefaultSqlStatement("CustomOrderValidations");
                        result = GetOrderConfigurationAndCustomizationError(orderEntryValidationCustomElements, defaultSqlStatement,
                            GetCustomOrderEntryValidationElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Order item validations
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                var orderItemValidationCustomElements = GetOrderItemValidationsElements().Where(x => x.Name == ("CustomValidation")).ToList();
                if (orderItemValidationCustomElements.Count > 0)
                {
                    if (_customizationDocument != null)
                    {
                        var defaultSqlStatement = GetDefaultSqlStatement("CustomOrderItemValidations");
                        result = GetOrderConfigurationAndCustomizationError(orderItemValidationCustomElements, defaultSqlStatement,
                            GetCustomOrderItemValidationElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Product flags
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                // Only CustomFlag entries reference the customization, and each is resolved
                // against CustomProductFlags.
                var productFlagCustomElements = GetProductFlagsElements().Where(x => x.Name == "CustomFlag").ToList();
                if (productFlagCustomElements.Count > 0)
                {
                    if (_customizationDocument != null)
                    {
                        var defaultSqlStatement = GetDefaultSqlStatement("CustomProductFlags");
                        result = GetOrderConfigurationAndCustomizationError(productFlagCustomElements, defaultSqlStatement,
                            GetCustomProductFlagElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Product additional info
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                // Only CustomItem entries of ProductAdditionalInfo are checked, and each is
                // resolved against the Item entries of CustomProductAdditionalInfo.
                var productAdditionalInfoCustomElements = GetProductAdditionalInfoElements().Where(x => x.Name == "CustomItem").ToList();
                if (productAdditionalInfoCustomElements.Count > 0)
                {
                    if (_customizationDocument != null)
                    {
                        var defaultSqlStatement = GetDefaultSqlStatement("CustomProductAdditionalInfo");
                        result = GetOrderConfigurationAndCustomizationError(productAdditionalInfoCustomElements, defaultSqlStatement,
                            GetCustomProductAdditionalInfoElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Order statistics
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                // Only CustomStatistic entries of OrderStatistics are checked, and each is
                // resolved against the Statistic entries of CustomOrderStatistics.
                var orderStatisticsCustomElements = GetOrderStatisticsElements().Where(x => x.Name == "CustomStatistic").ToList();
                if (orderStatisticsCustomElements.Count > 0)
                {
                    if (_customizationDocument != null)
                    {
                        var defaultSqlStatement = GetDefaultSqlStatement("CustomOrderStatistics");
                        result = GetOrderConfigurationAndCustomizationError(orderStatisticsCustomElements, defaultSqlStatement,
                            GetCustomOrderStatisticElement, _documentConfigurationRepository.GetCustomConfigurationSqlParameters);
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Default delivery date
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                var defaultDeliveryDateElement = GetDefaultDeliveryDateElement(true);
                // Only a CustomDeliveryDate needs the customization, so a built-in choice, or no
                // setting at all, passes this section.
                defaultDeliveryDateElement = defaultDeliveryDateElement != null && defaultDeliveryDateElement.Name == ("CustomDeliveryDate") ? defaultDeliveryDateElement : null;
                if (defaultDeliveryDateElement != null)
                {
                    if (_customizationDocument != null)
                    {
                        // The single-element checks pass a null default statement, so the SQL must
                        // come from the referenced element itself.
                        result = GetOrderConfigurationAndCustomizationError(new List<XElement> { defaultDeliveryDateElement }, null,
                            GetCustomDefaultDeliveryDateElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization);
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Default wholesaler
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                var defaultWholesalerElement = GetDefaultWholesalerElement(true);
                defaultWholesalerElement = defaultWholesalerElement != null && defaultWholesalerElement.Name == "CustomWholesaler" ? defaultWholesalerElement : null;
                if (defaultWholesalerElement != null)
                {
                    if (_customizationDocument != null)
                    {
                        result = GetOrderConfigurationAndCustomizationError(new List<XElement> { defaultWholesalerElement }, null,
                            GetCustomDefaultWholesalerElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization);
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Initial set of products
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                if (_configurationDocument != null)
                {
                    var initialSetOfProductsElement = GetInitialSetOfProductsElement(_configurationDocument);
                    XElement setOfProductsElement = null;
                    if (initialSetOfProductsElement != null)
                    {
                        var element = GetSetOfProductsElement(initialSetOfProductsElement);
                        // Only a CustomSetOfProducts is checked. Its Id must name a
                        // CustomInitialSetOfProducts inside the customization's CustomProductList.
                        setOfProductsElement = element != null && element.Name == "CustomSetOfProducts" ? element : null;
                    }

                    if (setOfProductsElement != null)
                    {
                        if (_customizationDocument != null)
                        {
                            var customSetOfProductsElement = GetCustomProductListSqlElement(GetAttributeValue(setOfProductsElement.Attribute("Id")));
                            if (customSetOfProductsElement != null)
                            {
                                var sqlStatement = customSetOfProductsElement.Descendants("SQLStatement").FirstOrDefault();
                                if (sqlStatement != null)
                                {
                                    // The SQL must be the first child node of SQLStatement and
                                    // must be text, the same way GetCustomProductListSqlStatement
                                    // reads it. A non-text first node counts as wrong SQL.
                                    if (!(sqlStatement.FirstNode is XText statement)
                                        || !DatabaseContext.Current.Database.CheckQuery(statement.Value))
                                    {
                                        result = OrderConfigurationAndCustomizationError.WrongSqlInCustomization;
                                    }
                                }
                            }
                            else
                            {
                                result = OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                            }
                        }
                        else
                        {
                            result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                        }
                    }
                }
            }

            #endregion

            #region Allowed order row types
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                if (_configurationDocument != null)
                {
                    var allowedOrderRowTypesElement = GetAllowedOrderRowTypesElement(true);
                    // Only CustomOrderRowTypes needs the customization, and the referenced element
                    // is resolved under CustomProductList.
                    allowedOrderRowTypesElement = allowedOrderRowTypesElement != null && allowedOrderRowTypesElement.Name == "CustomOrderRowTypes" ? allowedOrderRowTypesElement : null;
                    if (allowedOrderRowTypesElement != null)
                    {
                        if (_customizationDocument != null)
                        {
                            result = GetOrderConfigurationAndCustomizationError(new List<XElement> { allowedOrderRowTypesElement }, null,
                                GetCustomAllowedOrderRowTypesElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization);
                        }
                        else
                        {
                            result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                        }
                    }
                }
            }

            #endregion

            #region Order cancellation availability

            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                if (_configurationDocument != null)
                {
                    var orderCancellationAvailabilityElement = GetOrderCancellationAvailabilityElement(true);
                    // Only CustomCancellationAvailability needs the customization, and the
                    // referenced element is resolved under CustomGeneralSettings.
                    orderCancellationAvailabilityElement = orderCancellationAvailabilityElement != null && orderCancellationAvailabilityElement.Name == "CustomCancellationAvailability" ? orderCancellationAvailabilityElement : null;
                    if (orderCancellationAvailabilityElement != null)
                    {
                        if (_customizationDocument != null)
                        {
                            result = GetOrderConfigurationAndCustomizationError(new List<XElement> { orderCancellationAvailabilityElement }, null,
                                GetCustomOrderCancellationAvailabilityElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization);
                        }
                        else
                        {
                            result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                        }
                    }
                }
            }

            #endregion

            #region Base price

            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                if (_configurationDocument != null)
                {
                    var basePriceElement = GetProductBasePrice(true);
                    basePriceElement = basePriceElement != null && basePriceElement.Name == "CustomProductBasePrice" ? basePriceElement : null;
                    if (basePriceElement != null)
                    {
                        if (_customizationDocument != null)
                        {
                            // Label and Value are checked separately. The price fails when either
                            // one has bad SQL, or when both are absent. For example, a price with
                            // only a Label gives EverythingOk for the Label and
                            // MissingReferencedElementInCustomization for the Value, which passes.
                            var customBasePriceLabelResult = GetOrderConfigurationAndCustomizationError(new List<XElement> { basePriceElement }, null,
                                GetCustomProductBasePriceLabelElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField);
                            var customBasePriceValueResult = GetOrderConfigurationAndCustomizationError(new List<XElement> { basePriceElement }, null,
                                GetCustomProductBasePriceValueElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField);
                            if (customBasePriceLabelResult == OrderConfigurationAndCustomizationError.WrongSqlInCustomization
                                || customBasePriceValueResult == OrderConfigurationAndCustomizationError.WrongSqlInCustomization)
                            {
                                result = OrderConfigurationAndCustomizationError.WrongSqlInCustomization;
                            }
                            else if (customBasePriceLabelResult == OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization
                                && customBasePriceValueResult == OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization)
                            {
                                result = OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                            }
                        }
                        else
                        {
                            result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                        }
                    }
                }
            }

            #endregion

            #region Order signature requirement

            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                if (_configurationDocument != null)
                {
                    var orderSignatureRequirementElement = GetOrderSignatureRequirementElement(true);
                    // Only CustomSignatureRequirement needs the customization. Unlike
                    // GetOrderSignatureRequirementParameters, this check does require the
                    // referenced element and valid SQL.
                    orderSignatureRequirementElement = orderSignatureRequirementElement != null && orderSignatureRequirementElement.Name == "CustomSignatureRequirement" ? orderSignatureRequirementElement : null;
                    if (orderSignatureRequirementElement != null)
                    {
                        if (_customizationDocument != null)
                        {
                            result = GetOrderConfigurationAndCustomizationError(new List<XElement> { orderSignatureRequirementElement }, null,
                                GetCustomOrderSignatureRequirementElement, _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization);
                        }
                        else
                        {
                            result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                        }
                    }
                }
            }

            #endregion

            #region Order header other fields

            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                var defaultOrderHeaderOtherFieldsElement = GetDefaultOrderHeaderOtherFieldsElement(true);
                defaultOrderHeaderOtherFieldsElement = defaultOrderHeaderOtherFieldsElement != null && defaultOrderHeaderOtherFieldsElement.Name == ("CustomOtherHeaderFields") ? defaultOrderHeaderOtherFieldsElement : null;
                if (defaultOrderHeaderOtherFieldsElement != null)
                {
                    if (_customizationDocument != null)
                    {
                        // The header fields are checked one Field at a time rather than through
                        // GetOrderConfigurationAndCustomizationError, because a single
                        // configuration element expands into several SQL statements here.
                        var customOrderHeaderOtherFieldsElement = GetCustomOrderHeaderOtherFieldsElement(GetAttributeValue(defaultOrderHeaderOtherFieldsElement.Attribute("Id")));
                        if (customOrderHeaderOtherFieldsElement != null)
                        {
                            var defaultSqlStatement = GetDefaultSqlStatement("CustomOtherHeaderFields");
                            var fieldsElements = customOrderHeaderOtherFieldsElement.Descendants().Where(x => x.Name == "Field");
                            foreach (var fieldElement in fieldsElements)
                            {
                                var customConfigurationSqlParameters =
                                    _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(fieldElement, defaultSqlStatement);
                                // Each Field must yield parameters with a non-null SqlStatement
                                // that CheckQuery accepts; the first failing Field stops the loop
                                // with WrongSqlInCustomization.
                                if (customConfigurationSqlParameters != null && customConfigurationSqlParameters.Value.SqlStatement != null
                                    && DatabaseContext.Current.Database.CheckQuery(customConfigurationSqlParameters.Value.SqlStatement))
                                {
                                    continue;
                                }
                                else
                                {
                                    result = OrderConfigurationAndCustomizationError.WrongSqlInCustomization;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            result = OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                        }
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region Product sorting

            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                // Only CustomSorting entries of ProductSorting are checked, and each is resolved
                // against CustomProductSortingItems.
                var productSortingItemsCustomElements = GetOrderProductSortingElements().Where(x => x.Name == "CustomSorting").ToList();
                if (productSortingItemsCustomElements.Count > 0)
                {
                    if (_customizationDocument != null)
                    {
                        foreach (var xElement in productSortingItemsCustomElements)
                        {
                            var customOrderProductSortingElement = GetCustomOrderProductSortingElement(GetAttributeValue(xElement.Attribute("Id")));
                            if (customOrderProductSortingElement != null)
                            {
                                var customConfigurationSqlParameters =
                                    _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(customOrderProductSortingElement, GetDefaultSqlStatement("CustomProductSortingItems"));
                                // The sorting SQL is an ordering expression, not a full query, so
                                // it is placed inside VerifySortingStatement before CheckQuery
                                // tests it.
                                if (customConfigurationSqlParameters != null && DatabaseContext.Current.Database.CheckQuery($"{string.Format(VerifySortingStatement, customConfigurationSqlParameters.Value.SqlStatement)}"))
                                {
                                    continue;
                                }
                                else
                                {
                                    result = OrderConfigurationAndCustomizationError.WrongSqlInCustomization;
                                }
                            }
                            else
                            {
                                result = OrderConfigurationAndCustomizationError.MissingReferencedElementInCustomization;
                                break;
                            }
                        }
                    }
                    else
                    {
                        result = OrderConfigurationAndCustomizationError.MissingReferencedCustomization;
                    }
                }
            }

            #endregion

            #region CopyOptions
            // Copy options are checked whenever a customization exists, since they are read from
            // the customization's own CustomCopyOptions section rather than from references in the
            // configuration.
            if (result == OrderConfigurationAndCustomizationError.EverythingOk)
            {
                if (_customizationDocument != null)
                {
                    var orderCopyOptionsElements = GetOrderCustomCopyOptionsElements();
                    foreach (var xElement in orderCopyOptionsElements)
                    {
                        if(xElement.Name.ToString() == "CopyOption")
                        {
                            var defaultSqlStatement = GetDefaultSqlStatement("CustomCopyOptions");
                            var copyOptionElement = GetCustomOrderCopyOptionElement(GetAttributeValue(xElement.Attribute("Id")));
                            if (copyOptionElement != null)
                            {
                                var customConfigurationSqlParameters = _documentConfigurationRepository.GetCustomConfigurationSqlParametersWithoutSqlField(copyOptionElement, defaultSqlStatement);
                                if (customConfigurationSqlParameters != null
                                    && DatabaseContext.Current.Database.CheckQuery(customConfigurationSqlParameters.Value.SqlStatement))
                                {
                                    continue;
                                }
                                else
                                {
                                    result = OrderConfigurationAndCustomizationError.WrongSqlInCustomization;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            return result;
        }

        /// <summary>
        /// Returns every descendant, at any depth, under OrderValidations in the configuration, as
        /// a materialized list. There is no default fallback, and the caller must ensure
        /// _configurationDocument is not null.
        /// </summary>
        private IEnumerable<XElement> GetOrderValidationsElements()
        {
            return _configurationDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("OrderValidations")
                .Descendants()
                .ToList();
        }

        /// <summary>
        /// KonIm <ProductBasePrice> je mozny nastavit iba raz. Viac sa neda posklada a preto, ak nie je nastevena v configuration dokumente, tak sa berie z default dokumentu. 
        /// <ProductBasePrice> sa da nastavit v jednom z dvoch nodov - podla toho ci je zadana bud jej nastavenie cez nazov nastavenej <BuiltInProductBasePrice> alebo <CustomProductBasePrice>.
        /// Pri nastaveni <ProductBasePrice> sa hodnoty prioriti preberaju od KonKr -> hod z Configuration na objednavke -> KonSpol -> def configuration
        /// </summary>
        private XElement GetProductBasePrice(bool onlyActualConfiguration)
        {
            // With onlyActualConfiguration false, a configuration that has no ProductBasePrice
            // element anywhere is replaced by the default document. With true, only the
            // configuration is searched, so the result may be null.
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var productBasePriceElements = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "ProductBasePrice");

                if (productBasePriceElements == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var builtInProductBasePriceElements = xDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductBasePrice")
                .Descendants("BuiltInProductBasePrice");
            var customProductBasePriceElements = xDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductBasePrice")
                .Descendants("CustomProductBasePrice");

            // A BuiltInProductBasePrice wins over a CustomProductBasePrice even when the custom
            // element comes first in the document.
            return builtInProductBasePriceElements.FirstOrDefault() ?? customProductBasePriceElements.FirstOrDefault();
        }

        /// <summary>
        /// KonIm <BuiltInCancellationAvailability> a <CustomCancellationAvailability> je mozny v <Configuration> nastavit max. iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu. 
        /// <BuiltInCancellationAvailability> je obsahovo spravne ak obsahuje povoleny nazov(napr "Anytime"). 
        /// <CustomCancellationAvailability> je obsahovo spravne ak <Item>, na ktory sa odkazuje pomocou Id, je v <Customization> a obsahuje v node <SQLStatement> povolenu SQL Lookup v zmysle Wiki dokumentacie platformy.
        /// Pri nastaveni <BuiltInCancellationAvailability> alebo <CustomCancellationAvailability> sa hodnoty prioriti preberaju od KonKr -> hod z Configuration na objednavke -> KonSpol -> def configuration
        /// </summary>
        private XElement GetOrderCancellationAvailabilityElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var cancelationOrderElements = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("GeneralSettings")
                    .Descendants()
                    .Where(x =>
                        x.Name == "BuiltInCancellationAvailability"
                        || x.Name == "CustomCancellationAvailability");

                // The fallback is taken only when the configuration has neither the built-in nor
                // the custom element, so a configuration holding either one never reads the
                // default document.
                if (cancelationOrderElements.FirstOrDefault() == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var builtInCancelationOrderElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "BuiltInCancellationAvailability");

            var builtInCustomCancelationOrderElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "CustomCancellationAvailability");

            // As with the base price, the built-in element is preferred, and the custom one is
            // used only when no built-in element exists.
            var cancelationOrderElement = builtInCancelationOrderElements.FirstOrDefault();
            if (cancelationOrderElement == null)
            {
                cancelationOrderElement = builtInCustomCancelationOrderElements.FirstOrDefault();
            }

            return cancelationOrderElement;
        }

        /// <summary>
        /// KonIm <BuiltInEditAvailability> je mozny v <Configuration> nastavit max. iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente,
        /// tak sa berie z default dokumentu. <BuiltInEditAvailability> je obsahovo spravne ak obsahuje povoleny nazov (napr "Anytime").
        /// Pri nastaveni <BuiltInEditAvailability> sa hodnoty prioriti preberaju od KonKr -> hod z Configuration na objednavke -> KonSpol -> def configuration
        /// </summary>
        private XElement GetOrderEditAvailabilityElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var editOrderElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("GeneralSettings")
                    .Descendants()
                    .Where(x => x.Name == "BuiltInEditAvailability");

                // The default document is used only when the configuration has no
                // BuiltInEditAvailability under GeneralSettings.
                if (editOrderElement.FirstOrDefault() == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var editOrderElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "BuiltInEditAvailability");
            return editOrderElements.FirstOrDefault();
        }

        /// <summary>
        /// KonIm <BuiltInSignatureRequirement> a <CustomSignatureRequirement> je mozny v <Configuration> nastavit max. iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente,
        /// tak sa berie z default dokumentu. <BuiltInSignatureRequirement> je obsahovo spravne ak obsahuje povoleny nazov (napr "Optional"). 
        /// <CustomSignatureRequirement> je obsahovo spravne ak <Item>, na ktory sa odkazuje pomocou Id, je v <Customization> a obsahuje v node <SQLStatement> povolenu SQL Lookup v zmysle Wiki dokumentacie platformy.
        /// Pri nastaveni <BuiltInSignatureRequirement> alebo <CustomSignatureRequirement> sa hodnoty prioriti preberaju od KonKr -> hod z Configuration na objednavke -> KonSpol -> def configuration
        /// </summary>
        private XElement GetOrderSignatureRequirementElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var signOrderElements = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("GeneralSettings")
                    .Descendants()
                    .Where(x =>
                        x.Name == "BuiltInSignatureRequirement"
                        || x.Name == "CustomSignatureRequirement");

                // The fallback is taken only when neither signature element is present in the
                // configuration; the built-in element is then preferred over the custom one.
                if (signOrderElements.FirstOrDefault() == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var builtInSignOrderElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "BuiltInSignatureRequirement");

            var builtInCustomSignOrderElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "CustomSignatureRequirement");

            var signOrderElement = builtInSignOrderElements.FirstOrDefault();
            if (signOrderElement == null)
            {
                signOrderElement = builtInCustomSignOrderElements.FirstOrDefault();
            }

            return signOrderElement;
        }

        private IEnumerable<XElement> GetDocumentEntryValidationsElements(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var createDocumentsElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("GeneralSettings")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "CreateDocumentsForCustomersWithCreditBlock");

                var documentEntryValidationsElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "DocumentEntryValidations");

                // The fallback is taken only when the configuration has neither a
                // CreateDocumentsForCustomersWithCreditBlock under GeneralSettings nor a
                // DocumentEntryValidations element anywhere.
                if (createDocumentsElement == null && documentEntryValidationsElement == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            IEnumerable<XElement> result;
            // A DocumentEntryValidations element takes precedence. When it exists, the single
            // GeneralSettings element is ignored, and every descendant of the list, at any depth,
            // is returned.
            var documentEntryValidations = xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString()).Descendants().FirstOrDefault(x => x.Name == "DocumentEntryValidations");
            if (documentEntryValidations == null)
            {
                var builtInCreateDocumentsForCustomerWithCreditBlock = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("GeneralSettings"), "CreateDocumentsForCustomersWithCreditBlock")
                    .FirstOrDefault();

                // Without a list, the result holds at most the first
                // CreateDocumentsForCustomersWithCreditBlock element, and is empty when there is
                // none.
                result = builtInCreateDocumentsForCustomerWithCreditBlock == null ? new List<XElement>() : new List<XElement> { builtInCreateDocumentsForCustomerWithCreditBlock };
            }
            else
            {
                var extendedValidations = xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("DocumentEntryValidations")
                    .Descendants();

                result = extendedValidations.ToList();
            }

            return result;
        }

        /// <summary>
        /// Returns every descendant, at any depth, under OrderItemValidations in the configuration,
        /// with no default fallback.
        /// </summary>
        private IEnumerable<XElement> GetOrderItemValidationsElements()
        {
            return _configurationDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("OrderItemValidations")
                .Descendants()
                .ToList();
        }

        /// <summary>
        /// KonIm <AvailableForPayment> je mozny nastavit iba raz.Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu. Ak by sa opakoval v jednom
        /// dokumente, berie sa prvy vyskyt.
        /// Pri nastaveni <AvailableForPayment> sa hodnoty prioriti preberaju od KonKr -> hod z Configuration na objednavke -> KonSpol -> def configuration
        /// </summary>
        private XElement GetAvailableForPaymentElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var availableForPaymentElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("GeneralSettings")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "AvailableForPayment");

                // The fallback also covers a configuration that has AvailableForPayment outside
                // GeneralSettings, because the search for it is limited to GeneralSettings.
                if (availableForPaymentElement == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            return GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "AvailableForPayment")
                .FirstOrDefault();
        }

        private XElement GetAutomaticallyAddReturnablesElement()
        {
            // Reads only the configuration, so an AutomaticallyAddReturnables setting present only
            // in the default document is never used.
            var xDocument = _configurationDocument;

            return GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "AutomaticallyAddReturnables")
                .FirstOrDefault();
        }

        private XElement GetShowApplicableRowManualDiscountsElement()
        {
            // Reads only the configuration, with no default fallback, so an absent setting leaves
            // the caller's false.
            var xDocument = _configurationDocument;

            return GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("GeneralSettings"), "ShowApplicableRowManualDiscounts")
                .FirstOrDefault();
        }

        /// <summary>
        /// KonIm <AvailableCampaignTypes> je mozny nastavit iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu.
        /// </summary>
        private XElement GetAvailableCampaignTypesElement()
        {
            var xDocument = _configurationDocument;

            var availableCampaignsElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("Campaigns")
                .Descendants()
                .FirstOrDefault(x => x.Name == "AvailableCampaignTypes");

            // There is no flag here, so the default document is used whenever the configuration
            // lacks AvailableCampaignTypes under Campaigns.
            if (availableCampaignsElement == null)
            {
                xDocument = _defaultConfigurationDocument.Value;
            }

            return GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("Campaigns"), "AvailableCampaignTypes")
                .FirstOrDefault();
        }

        /// <summary>
        /// KonIm <DefaultWholesaler> je mozny nastavit iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu.
        /// </summary>
        private XElement GetDefaultWholesalerElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var defaultWholesalerElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("OrderInitialization")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "DefaultWholesaler");

                // The default document is used only when the configuration has no
                // DefaultWholesaler under OrderInitialization.
                if (defaultWholesalerElement == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var defaultWholesalerElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("OrderInitialization"), "DefaultWholesaler");
            // The second GetAllElements call, given no name, supplies the element whose name,
            // BuiltInWholesaler or CustomWholesaler, the callers switch on.
            return GetAllElements(defaultWholesalerElements, null).FirstOrDefault();
        }

        /// <summary>
        /// KonIm <DeliveryDate> je mozny nastavit iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu.
        /// </summary>
        private XElement GetDefaultDeliveryDateElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var defaultDeliveryDateElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("OrderInitialization")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "DeliveryDate");

                if (defaultDeliveryDateElement == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var defaultDeliveryDateElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("OrderInitialization"), "DeliveryDate");

            // As with the wholesaler, the unnamed second call yields the element whose name,
            // BuiltInDeliveryDate or CustomDeliveryDate, the callers switch on.
            return GetAllElements(defaultDeliveryDateElements, null).FirstOrDefault();
        }

        /// <summary>
        /// KonIm <OtherHeaderFields> je mozny nastavit iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu.
        /// </summary>
        private XElement GetDefaultOrderHeaderOtherFieldsElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var orderHeaderElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("OrderInitialization")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "OtherHeaderFields");

                if (orderHeaderElement == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var orderHeaderElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("OrderInitialization"), "OtherHeaderFields");

            // The unnamed second call yields the element whose name the callers compare with
            // CustomOtherHeaderFields.
            return GetAllElements(orderHeaderElements, null).FirstOrDefault();
        }

        /// <summary>
        /// KonIm <AllowedOrderRowTypes> je mozny nastavit iba raz. Prioritne sa berie z configuration dokumentu, z default dokumentu sa berie len ak nie je prisutny v configuration dokumente.
        /// </summary>
        private XElement GetAllowedOrderRowTypesElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var element = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("ProductList")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "AllowedOrderRowTypes");

                if (element == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            var elements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductList"), "AllowedOrderRowTypes");

            // The unnamed second call yields the element named BuiltInOrderRowTypes or
            // CustomOrderRowTypes, on which GetAllowedOrderRowTypes switches.
            return GetAllElements(elements, null).FirstOrDefault();
        }

        /// <summary>
        /// KonIm <NextPackagingNotification> je mozny nastavit iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu.
        /// </summary>
        private XElement GetNextPackagingNotificationPercentageElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var earliestPackagingScanElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("ProductList")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "NextPackagingNotification");

                // The default document is used only when the configuration has no
                // NextPackagingNotification under ProductList.
                if (earliestPackagingScanElement == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            return GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductList"), "NextPackagingNotification")
                .FirstOrDefault();
        }

        /// <summary>
        /// KonIm <DeliverySchedule> je mozny nastavit iba raz. Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu.
        /// </summary>
        private XElement GetDeliveryScheduleElement(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;

            if (!onlyActualConfiguration)
            {
                var element = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants("ProductList")
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "DeliverySchedule");

                // The default document is used only when the configuration has no DeliverySchedule
                // under ProductList.
                if (element == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            return GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductList"), "DeliverySchedule")
                .FirstOrDefault();
        }

        /// <summary>
        /// KonIm <InitialSetOfProducts> je mozny nastavit iba raz.Viac sa neda posklada a preto, ak nie je nastavena v configuration dokumente, tak sa berie z default dokumentu.
        /// </summary>
        private OrderDraft.InitialSetOfProductsParameters GetInitialSetOfProductsFromDocument(XDocument xDocument)
        {
            // Returns empty parameters when the document has no InitialSetOfProducts or it has no
            // child element. The exclusion flags are attributes of InitialSetOfProducts, while
            // Value, Id and GroupId belong to its chosen child.
            var parameters = new OrderDraft.InitialSetOfProductsParameters();

            var initialSetOfProductsElements = GetInitialSetOfProductsElement(xDocument);
            XElement setOfProductsElement = null;
            if (initialSetOfProductsElements != null)
            {
                setOfProductsElement = GetSetOfProductsElement(initialSetOfProductsElements);
            }

            if (setOfProductsElement != null)
            {
                parameters.Type = setOfProductsElement.Name.ToString();
                switch (parameters.Type)
                {
                    case "BuiltInSetOfProducts":
                        parameters.Id = GetAttributeValue(setOfProductsElement.Attribute("Value"));
                        break;

                    case "CustomSetOfProducts":
                        parameters.Id = GetAttributeValue(setOfProductsElement.Attribute("Id"));
                        break;
                }

                var excludeService = GetAttributeValue(initialSetOfProductsElements.Attribute("ExcludeServiceProducts"));
                var excludeTradeAssets = GetAttributeValue(initialSetOfProductsElements.Attribute("ExcludeTradeAssets"));
                var excludeVirtual = GetAttributeValue(initialSetOfProductsElements.Attribute("ExcludeVirtualProducts"));
                var groupId = GetAttributeValue(setOfProductsElement.Attribute("GroupId"));
                // Each exclusion flag is true only for "true" in any letter case. An absent
                // attribute or any other text gives false.
                parameters.ExcludingService = excludeService != null && excludeService.ToLower().Equals("true".ToLower());
                parameters.ExcludingTradeAssets = excludeTradeAssets != null && excludeTradeAssets.ToLower().Equals("true".ToLower());
                parameters.ExcludingVirtual = excludeVirtual != null && excludeVirtual.ToLower().Equals("true".ToLower());
                // An empty GroupId, or one that does not parse, gives null. For example, "12"
                // gives 12, while "" or "abc" gives null.
                parameters.GroupInternalId = !string.IsNullOrEmpty(groupId) && int.TryParse(groupId, out var digit) ? digit : (int?)null;
            }

            return parameters;
        }

        private XElement GetInitialSetOfProductsElement(XDocument xDocument)
        {
            var orderSuppliementElements = GetAllElements(
                    xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                        .Descendants("ProductList"), "InitialSetOfProducts")
                .ToList();

            // Only the first InitialSetOfProducts found under ProductList is used.
            return orderSuppliementElements.FirstOrDefault();
        }

        private XElement GetSetOfProductsElement(XElement initialSetOfProductsElement)
        {
            var setOfProductsElement = GetAllElements(
                new[] { initialSetOfProductsElement }, null);

            // The unnamed GetAllElements call yields the element named BuiltInSetOfProducts or
            // CustomSetOfProducts, on which the callers switch.
            return setOfProductsElement.FirstOrDefault();
        }

        /// <summary>
        /// KonIm <ExternalPricingMode> je mozny nastavit iba raz. Prioritne sa berie z configuration dokumentu, z default dokumentu sa berie len ak nie je prisutny v configuration dokumente.
        /// </summary>
        private ExternalPricingMode? GetExternalPricingModeFromDocument(XDocument xDocument)
        {
            // Maps only Off, Mandatory and Optional. Any other Value, or no element, gives null,
            // which lets GetExternalPricingMode try the default document.
            ExternalPricingMode? result = null;
            var externalPricingModeElement = GetExternalPricingModeElement(xDocument);
            if (externalPricingModeElement != null)
            {
                switch (GetAttributeValue(externalPricingModeElement.Attribute("Value")))
                {
                    case "Off":
                        result = ExternalPricingMode.Off;
                        break;
                    case "Mandatory":
                        result = ExternalPricingMode.Mandatory;
                        break;
                    case "Optional":
                        result = ExternalPricingMode.Optional;
                        break;
                }
            }

            return result;
        }

        private XElement GetExternalPricingModeElement(XDocument xDocument)
        {
            // ExternalPricing is searched directly under Configuration rather than inside a
            // settings section, and its ExternalPricingMode child is then taken.
            var externalPricingElements = GetAllElements(xDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString()), "ExternalPricing").ToList();

            return GetAllElements(externalPricingElements, "ExternalPricingMode").FirstOrDefault();
        }

        private IEnumerable<XElement> GetProductFlagsElements()
        {
            return _configurationDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductFlags")
                .Descendants()
                .ToList();
        }

        private IEnumerable<XElement> GetProductAdditionalInfoElements()
        {
            return _configurationDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductAdditionalInfo")
                .Descendants()
                .ToList();
        }

        private IEnumerable<XElement> GetOrderStatisticsElements()
        {
            return _configurationDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("OrderStatistics")
                .Descendants()
                .ToList();
        }

        private IEnumerable<XElement> GetOrderProductSortingElements()
        {
            return _configurationDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("ProductSorting")
                .Descendants()
                .ToList();
        }

        /// <summary>
        /// Works like the other list getters but adds the default fallback: the default document is
        /// used when the configuration has no CopyOptions element anywhere.
        /// </summary>
        private IEnumerable<XElement> GetOrderCopyOptionsElements(bool onlyActualConfiguration)
        {
            var xDocument = _configurationDocument;
            if (!onlyActualConfiguration)
            {
                var copyOptionsElement = _configurationDocument.Descendants(EConfigurationAndCustomization.Configuration.ToString())
                    .Descendants()
                    .FirstOrDefault(x => x.Name == "CopyOptions");

                if (copyOptionsElement == null)
                {
                    xDocument = _defaultConfigurationDocument.Value;
                }
            }

            return xDocument
                .Descendants(EConfigurationAndCustomization.Configuration.ToString())
                .Descendants("CopyOptions")
                .Descendants()
                .ToList();
        }

        /// <summary>
        /// Reads the customization rather than the configuration, so callers must ensure
        /// _customizationDocument is not null.
        /// </summary>
        private IEnumerable<XElement> GetOrderCustomCopyOptionsElements()
        {
            return _customizationDocument
                .Descendants(EConfigurationAndCustomization.Customization.ToString())
                .Descendants("CustomCopyOptions")
                .Descendants()
                .ToList();
        }

        /// <summary>
        /// Each custom element helper searches one section under the Customization root and returns
        /// the first entry whose Id attribute equals the given id, so duplicate Ids resolve to the
        /// first. All of these helpers require a non-null _customizationDocument.
        /// </summary>
        private XElement GetCustomOrderValidationElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomOrderValidations");

            return GetAllElements(result, "Validation").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        /// <summary>
        /// Searches CustomDocumentEntryValidations, the section matched against CustomValidation
        /// entries of the configuration's DocumentEntryValidations.
        /// </summary>
        private XElement GetCustomOrderEntryValidationElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomDocumentEntryValidations");

            return GetAllElements(result, "Validation").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomOrderItemValidationElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomOrderItemValidations");

            return GetAllElements(result, "Validation").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomDefaultWholesalerElement(string extensionId)
        {
            // Wholesaler, delivery date and header field entries all live under the same
            // CustomOrderInitialization section and are told apart by element name.
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomOrderInitialization");

            return GetAllElements(result, "CustomDefaultWholesaler").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomDefaultDeliveryDateElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomOrderInitialization");

            return GetAllElements(result, "CustomDeliveryDate").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomOrderHeaderOtherFieldsElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomOrderInitialization");

            return GetAllElements(result, "CustomOtherHeaderFields").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomProductListSqlElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomProductList");

            return GetAllElements(result, "CustomInitialSetOfProducts").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomOrderStatisticElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomOrderStatistics");

            return GetAllElements(result, "Statistic").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomOrderCopyOptionElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomCopyOptions");

            return GetAllElements(result, "CopyOption").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomOrderProductSortingElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomProductSortingItems");

            return GetAllElements(result, "CustomSorting").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomProductAdditionalInfoElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomProductAdditionalInfo");

            return GetAllElements(result, "Item").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomProductFlagElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomProductFlags");

            return GetAllElements(result, "CustomFlag").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomAllowedOrderRowTypesElement(string extensionId)
        {
            // The allowed row types are searched under CustomProductList, the same section that
            // holds CustomInitialSetOfProducts.
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomProductList");

            return GetAllElements(result, "CustomAllowedOrderRowTypes").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomOrderCancellationAvailabilityElement(string extensionId)
        {
            // Cancellation availability and signature requirement share the CustomGeneralSettings
            // section.
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomGeneralSettings");

            return GetAllElements(result, "CustomCancellationAvailability").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomProductBasePriceElement(string extensionId)
        {
            // The base price is searched directly under Customization without a section wrapper,
            // unlike the other custom elements.
            var result = _customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString());

            return GetAllElements(result, "CustomProductBasePrice").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private XElement GetCustomProductBasePriceLabelElement(string extensionId)
        {
            // Returns the first Label, at any depth, of the price with this Id, or null when that
            // price does not exist.
            return GetCustomProductBasePriceElement(extensionId)?.Descendants("Label").FirstOrDefault();
        }

        private XElement GetCustomProductBasePriceValueElement(string extensionId)
        {
            // Returns the first Value element, at any depth, of the price with this Id, or null
            // when that price does not exist.
            return GetCustomProductBasePriceElement(extensionId)?.Descendants("Value").FirstOrDefault();
        }

        private XElement GetCustomOrderSignatureRequirementElement(string extensionId)
        {
            var result = GetAllElements(_customizationDocument.Descendants(EConfigurationAndCustomization.Customization.ToString()), "CustomGeneralSettings");

            return GetAllElements(result, "CustomSignatureRequirement").FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == extensionId);
        }

        private string GetDefaultSqlStatement(string customElement)
        {
            // Reads the section's default SQL from the customization document currently held, so
            // after a switch to the default configuration it works with a null document.
            return _documentConfigurationRepository.GetDefaultSqlStatement(_customizationDocument, customElement);
        }

        private IEnumerable<XElement> GetAllElements(IEnumerable<XElement> xElements, string nameElement)
        {
            // Delegates to the shared repository, whose matching rules by element name, or without
            // a name, apply throughout this class.
            return _documentConfigurationRepository.GetAllElements(xElements, nameElement);
        }

        private string GetAttributeValue(XAttribute attribute)
        {
            // Delegates attribute reading to the shared repository, so every attribute in this
            // class is read the same way.
            return _documentConfigurationRepository.GetAttributeValue(attribute);
        }

        private void LogWarning(OrderConfigurationAndCustomizationError orderConfigurationAndCustomizationError)
        {
            // The message is the fixed prefix followed by the enum member's name, for example
            // "OrderConfigurationAndCustomizationError : MissingReferencedCustomization".
            BusinessLayerStateInternal.Instance.LogWarning("OrderConfigurationAndCustomizationError : " + orderConfigurationAndCustomizationError);
        }

        private void LogSqlWarning(Exception exception)
        {
            // Logs the whole exception text after the prefix, then lets the calling method return
            // its null or false result.
            BusinessLayerStateInternal.Instance.LogWarning("OrderConfiguration sql exception : " + exception);
        }
        #endregion
    }

    #region nested

    /// <summary>
    /// Internal error codes used inside this class. They are turned into the public Orders enum by
    /// name, so every member here must also exist there, or Enum.Parse throws an ArgumentException.
    /// </summary>
    internal enum OrderConfigurationAndCustomizationError
    {
        EverythingOk,
        MissingConfiguration,
        CorruptedConfigurationOrCustomization,
        WrongSqlInCustomization,
        ConfigurationVersionHigherThanExpected,
        MissingReferencedElementInCustomization,
        MissingReferencedCustomization,
        CorruptedCustomization
    }

    #endregion
}
