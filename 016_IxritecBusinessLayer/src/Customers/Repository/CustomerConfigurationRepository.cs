/*
 * Builds customer display settings from XML configuration and caches them for the whole process.
 * GetCustomerInfoItems turns each CustomerInfo element into a text plus a list of parameters, and
 * GetCustomerVisitPriorityData reads the visit-priority rules, falling back to an embedded default
 * document. Both first call InitConfiguration, which loads the configuration and customization
 * documents into instance fields and discards both when the configuration's version is missing or
 * too high. The results are stored in static fields, so every instance shares them until
 * ClearInitCache resets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Customers.Repository
{
    /// <summary>
    /// Inherits GetAllElements and GetAttributeValue from ConfigurationRepository; every XML read
    /// below goes through those two helpers.
    /// </summary>
    internal class CustomerConfigurationRepository : ConfigurationRepository
    {
        /// <summary>
        /// Highest configuration version this reader accepts. InitConfiguration passes it to
        /// IsConfigurationVersionHigher, and when that call reports the document's version as
        /// higher, both loaded documents are dropped.
        /// </summary>
        private const string ActualVersion = "1.2";

        /// <summary>
        /// Static cache shared by all instances. Null means not built yet; a non-null list, even an
        /// empty one, is returned as is until ClearInitCache sets it back to null.
        /// </summary>
        private static List<CustomerInfoItem> _cacheCustomerInfoItems;
        /// <summary>
        /// Embedded default document, used only by GetCustomerVisitPriorityData when the loaded
        /// configuration yields no visit-priority data. It is per instance, so each new repository
        /// parses it again on first use.
        /// </summary>
        private readonly Lazy<XDocument> _defaultConfiguration;
        /// <summary>
        /// Filled by InitConfiguration on each cache miss. It is null when loading failed or the
        /// version check rejected the document.
        /// </summary>
        private XDocument _configurationDocument;
        /// <summary>
        /// Filled by InitConfiguration together with the configuration and set to null with it.
        /// Custom parameters are resolved only while it is non-null.
        /// </summary>
        private XDocument _customizationDocument;

        /// <summary>
        /// Static like the info-item cache, but a null result is not cached. When neither document
        /// yields data, every later call tries again.
        /// </summary>
        private static CustomerVisitPriorityData _cacheCustomerVisitPriorityData;

        internal CustomerConfigurationRepository()
        {
            // The factory runs only the first time Value is read, so a repository that never needs
            // the fallback never loads the resource.
            _defaultConfiguration = new Lazy<XDocument>(() =>
            {
                return XmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Customers.CommonHFEConfiguration.CustomerConfiguration.xml");
            });
        }

        #region Internal Methods

        /// <summary>
        /// Produces one CustomerInfoItem per CustomerInfo element, in document order. Each item's
        /// text is chosen by the current culture and its parameters come from BuiltInParameter and
        /// CustomParameter child elements.
        /// </summary>
        internal IEnumerable<CustomerInfoItem> GetCustomerInfoItems()
        {
            if (_cacheCustomerInfoItems == null)
            {
                // The cache is set before the configuration is loaded. When the configuration is
                // missing or rejected, this empty list stays cached and is returned on later calls
                // without reloading until ClearInitCache runs.
                _cacheCustomerInfoItems = new List<CustomerInfoItem>();

                // Reloads both documents on every cache miss. It must run before
                // GetCustomerInfoElements and GetCustomCustomerInfoElement, which read the fields
                // it sets.
                InitConfiguration();
                if (_configurationDocument != null)
                {
                    foreach (var customerInfoItemElement in GetCustomerInfoElements())
                    {
                        string text = null;
                        var parameters = new List<CustomerInfoParameter>();

                        // Compares LanguageCultureName with the current culture name without
                        // regard to case. For example, "de-DE" in the XML matches a culture named
                        // "de-de", and the first match wins.
                        var localization = GetAllElements(customerInfoItemElement.Descendants("Localizations"), "Localization")
                                                .FirstOrDefault(x => GetAttributeValue(x.Attribute("LanguageCultureName")).ToLower() == CurrentCulture.Instance.Get().Name.ToLower());
                        if (localization != null)
                        {
                            text = GetAttributeValue(localization.Attribute("Text"));
                        }

                        // Falls back to the element's own Text attribute when there is no matching
                        // Localization, or when the match had no Text.
                        if (text == null)
                        {
                            text = GetAttributeValue(customerInfoItemElement.Attribute("Text"));
                        }

                        // A null name is passed to GetAllElements, so elements of any name are
                        // visited. Names other than BuiltInParameter and CustomParameter fall
                        // through the switch and leave parameter null, so they are skipped.
                        foreach (var parameterElement in GetAllElements(customerInfoItemElement.Descendants("Parameters"), null))
                        {
                            CustomerInfoParameter parameter = null;

                            var parameterId = GetAttributeValue(parameterElement.Attribute("Id"));
                            // The stored id wraps the XML Id in percent signs. For example,
                            // Id="Phone" becomes "%Phone%".
                            var materializedParameterId = "%" + parameterId + "%";
                            switch (parameterElement.Name.ToString())
                            {
                                case "BuiltInParameter":
                                    var builtInValue = GetAttributeValue(parameterElement.Attribute("Value"));
                                    switch (builtInValue)
                                    {
                                        // GenInfoLabel and GenInfoValue are handled here rather
                                        // than in GetBuiltICustomerInfoParameterType, because they
                                        // create a CustomerInfoGenInfoParameter that also carries
                                        // the element's Type attribute.
                                        case "GenInfoLabel":
                                        {
                                            parameter = new CustomerInfoGenInfoParameter(materializedParameterId, CustomerInfoParameterType.BuiltInValueGenInfoLabel, GetAttributeValue(parameterElement.Attribute("Type")));
                                            break;
                                        }
                                        case "GenInfoValue":
                                        {
                                            parameter = new CustomerInfoGenInfoParameter(materializedParameterId, CustomerInfoParameterType.BuiltInValueGenInfoValue, GetAttributeValue(parameterElement.Attribute("Type")));
                                            break;
                                        }
                                        // Any other Value is mapped by exact, case-sensitive
                                        // string match. An unrecognized value returns null, so no
                                        // parameter is added for that element.
                                        default:
                                        {
                                            var customerInfoParameterType = GetBuiltICustomerInfoParameterType(builtInValue);
                                            if (customerInfoParameterType != null)
                                            {
                                                parameter = new CustomerInfoParameter(materializedParameterId, customerInfoParameterType.Value);
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                case "CustomParameter":
                                    // Without a customization document a CustomParameter yields
                                    // nothing. The null check also guards
                                    // GetCustomCustomerInfoElement, which reads the document
                                    // without checking it.
                                    if (_customizationDocument != null)
                                    {
                                        // The default SQL for the CustomCustomerInformations
                                        // section is passed to the lookup below together with the
                                        // matching element.
                                        var defaultSqlInSelect = GetDefaultSqlStatement("CustomCustomerInformations");
                                        // Finds the CustomParameter definition in the
                                        // customization document whose Id equals the Id in the
                                        // configuration. The first definition wins if there are
                                        // duplicates.
                                        var customParameterElements = GetCustomCustomerInfoElement(parameterId);
                                        if (customParameterElements != null)
                                        {
                                            // The parameter is added only when this lookup returns
                                            // a result; its Value becomes the custom parameter's
                                            // third argument.
                                            var sqlOdKm = XmlConfigurationRepository.GetCustomConfigurationSqlParametersWithoutLocalization(customParameterElements, defaultSqlInSelect);
										    if (sqlOdKm != null)
										    {
											    parameter = new CustomerInfoCustomParameter(materializedParameterId, CustomerInfoParameterType.CustomValue, sqlOdKm.Value);
										    }
                                        }
                                    }
                                    break;
                            }

                            // Unresolved parameters are dropped silently, so an item can end up
                            // with fewer parameters than its XML lists, or with none.
                            if (parameter != null)
                            {
                                parameters.Add(parameter);
                            }
                        }

                        // An item is added even when both text and parameters are empty, so the
                        // number of items always equals the number of CustomerInfo elements found.
                        var cacheCustomerInfoItem = new CustomerInfoItem(text, parameters);
                        _cacheCustomerInfoItems.Add(cacheCustomerInfoItem);
                    }
                }
            }

            return _cacheCustomerInfoItems;
        }

        /// <summary>
        /// Returns the visit-priority settings from the loaded configuration. When those are absent
        /// or fail to parse, it uses the embedded default, and it caches whichever result it gets.
        /// </summary>
        internal CustomerVisitPriorityData GetCustomerVisitPriorityData()
        {
            if (_cacheCustomerVisitPriorityData == null)
            {
                CustomerVisitPriorityData customerVisitPriorityData = null;

                // The version check in InitConfiguration can null the configuration, which sends
                // this method to the default document.
                InitConfiguration();
                if (_configurationDocument != null)
                {
                    customerVisitPriorityData = GetCustomerVisitPriorityDataFromDocument(_configurationDocument);
                }

                // Null covers three cases: no usable configuration, no CustomerVisitPriority
                // element in it, or a parse error caught in
                // GetCustomerVisitPriorityDataFromDocument.
                if (customerVisitPriorityData == null)
                {
                    customerVisitPriorityData = GetCustomerVisitPriorityDataFromDocument(_defaultConfiguration.Value);
                }

                // If the default document also yields null, null is stored. The check above then
                // causes a full reload on the next call.
                _cacheCustomerVisitPriorityData = customerVisitPriorityData;
            }

            return _cacheCustomerVisitPriorityData;
        }

        /// <summary>
        /// Resets both static caches so the next Get call reloads and rebuilds from the XML.
        /// Clearing the list first empties it for any caller still holding the old reference.
        /// </summary>
        internal static void ClearInitCache()
        {
            if (_cacheCustomerInfoItems != null)
            {
                _cacheCustomerInfoItems.Clear();
                _cacheCustomerInfoItems = null;
            }

            _cacheCustomerVisitPriorityData = null;
        }

		#endregion

		#region Private Methods
        /// <summary>
        /// Searches every CustomCustomerInformations element under any Customization element for a
        /// CustomParameter whose Id equals parameterId. It returns null when none matches. The
        /// caller must make sure the customization document is non-null first.
        /// </summary>
        private XElement GetCustomCustomerInfoElement(string parameterId)
        {
            var customCustomerInfoElements = GetAllElements(_customizationDocument.Descendants("Customization"), "CustomCustomerInformations");
				return GetAllElements(customCustomerInfoElements, "CustomParameter")
										.FirstOrDefault(x => GetAttributeValue(x.Attribute("Id")) == parameterId);
        }

        /// <summary>
        /// Maps a BuiltInParameter Value string to its parameter type by exact string match. It
        /// returns null for any text not listed, including case variants such as "codelist1label".
        /// </summary>
        private CustomerInfoParameterType? GetBuiltICustomerInfoParameterType(string builtInValue)
        {
            CustomerInfoParameterType? customerParameterType = null;

            // Label cases map to the ...Label members and value cases to the ...Value members. The
            // Text, Integer and Decimal reserved names map to the T, L and N members, and the
            // SalesTeam names map to the St members.
            switch (builtInValue)
            {
            #region Labels
                case "GenInfoLabel":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueGenInfoLabel;
                    break;
                case "GenInfoValue":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueGenInfoValue;
                    break;
                case "Codelist1Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist1Label;
                    break;
                case "Codelist2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist2Label;
                    break;
                case "Codelist3Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist3Label;
                    break;
                case "Codelist4Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist4Label;
                    break;
                case "Codelist5Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist5Label;
                    break;
                case "Codelist6Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist6Label;
                    break;
                case "Codelist7Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist7Label;
                    break;
                case "Codelist8Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist8Label;
                    break;
                case "Codelist9Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist9Label;
                    break;
                case "Codelist10Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist10Label;
                    break;
                case "Codelist11Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist11Label;
                    break;
                case "Codelist12Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist12Label;
                    break;
                case "TextReservedLabel":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueTReservedLabel;
                    break;
                case "IntegerReservedLabel":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueLReservedLabel;
                    break;
                case "DecimalReservedLabel":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueNReservedLabel;
                    break;
                case "TextReserved2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueTReserved2Label;
                    break;
                case "IntegerReserved2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueLReserved2Label;
                    break;
                case "DecimalReserved2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueNReserved2Label;
                    break;
                case "SalesTeamCodelist1Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist1Label;
                    break;
                case "SalesTeamCodelist2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist2Label;
                    break;
                case "SalesTeamCodelist3Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist3Label;
                    break;
                case "SalesTeamCodelist4Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist4Label;
                    break;
                case "SalesTeamCodelist5Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist5Label;
                    break;
                case "SalesTeamCodelist6Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist6Label;
                    break;
                case "SalesTeamCodelist7Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist7Label;
                    break;
                case "SalesTeamCodelist8Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist8Label;
                    break;
                case "SalesTeamCodelist9Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist9Label;
                    break;
                case "SalesTeamCodelist10Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist10Label;
                    break;
                case "SalesTeamCodelist11Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist11Label;
                    break;
                case "SalesTeamCodelist12Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist12Label;
                    break;
                case "SalesTeamTextReservedLabel":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStTReservedLabel;
                    break;
                case "SalesTeamIntegerReservedLabel":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStLReservedLabel;
                    break;
                case "SalesTeamDecimalReservedLabel":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStNReservedLabel;
                    break;
                case "SalesTeamTextReserved2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStTReserved2Label;
                    break;
                case "SalesTeamIntegerReserved2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStLReserved2Label;
                    break;
                case "SalesTeamDecimalReserved2Label":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStNReserved2Label;
                    break;
            #endregion
            #region Values
                case "Codelist1Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist1Value;
                    break;
                case "Codelist2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist2Value;
                    break;
                case "Codelist3Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist3Value;
                    break;
                case "Codelist4Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist4Value;
                    break;
                case "Codelist5Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist5Value;
                    break;
                case "Codelist6Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist6Value;
                    break;
                case "Codelist7Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist7Value;
                    break;
                case "Codelist8Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist8Value;
                    break;
                case "Codelist9Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist9Value;
					break;
                case "Codelist10Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist10Value;
                    break;
                case "Codelist11Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist11Value;
                    break;
                case "Codelist12Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCodelist12Value;
                    break;
                case "TextReservedValue":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueTReservedValue;
                    break;
                case "IntegerReservedValue":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueLReservedValue;
                    break;
                case "DecimalReservedValue":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueNReservedValue;
                    break;
                case "TextReserved2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueTReserved2Value;
                    break;
                case "IntegerReserved2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueLReserved2Value;
                    break;
                case "DecimalReserved2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueNReserved2Value;
                    break;
                case "SalesTeamCodelist1Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist1Value;
                    break;
                case "SalesTeamCodelist2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist2Value;
                    break;
                case "SalesTeamCodelist3Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist3Value;
                    break;
                case "SalesTeamCodelist4Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist4Value;
                    break;
                case "SalesTeamCodelist5Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist5Value;
                    break;
                case "SalesTeamCodelist6Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist6Value;
                    break;
                case "SalesTeamCodelist7Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist7Value;
                    break;
                case "SalesTeamCodelist8Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist8Value;
                    break;
                case "SalesTeamCodelist9Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist9Value;
                    break;
                case "SalesTeamCodelist10Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist10Value;
                    break;
                case "SalesTeamCodelist11Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist11Value;
                    break;
                case "SalesTeamCodelist12Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStCodelist12Value;
                    break;
                case "SalesTeamTextReservedValue":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStTReservedValue;
                    break;
                case "SalesTeamIntegerReservedValue":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStLReservedValue;
                    break;
                case "SalesTeamDecimalReservedValue":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStNReservedValue;
                    break;
                case "SalesTeamTextReserved2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStTReserved2Value;
                    break;
                case "SalesTeamIntegerReserved2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStLReserved2Value;
                    break;
                case "SalesTeamDecimalReserved2Value":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueStNReserved2Value;
                    break;
                // From here on the names map one to one to flag-like members with the same suffix.
                case "ActivityBlock":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueActivityBlock;
                    break;
                case "DocumentBlock":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueDocumentBlock;
                    break;
                case "CreditBlock":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCreditBlock;
                    break;
                case "CashOnly":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueCashOnly;
                    break;
                case "HardListing":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueHardListing;
                    break;
                case "SoftListing":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueSoftListing;
                    break;
                case "Wholesaler":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueWholesaler;
                    break;
                case "AggregateInvoice":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueAggregateInvoice;
                    break;
                case "Indirect":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueIndirect;
                    break;
                case "Prospect":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueProspect;
                    break;
                case "LastVisitDate":
                    customerParameterType = CustomerInfoParameterType.BuiltInValueLastVisitDate;
                    break;
            #endregion
            }
            return customerParameterType;
        }

        /// <summary>
        /// Collects every CustomerInfo element at any depth under any CustomerInformations element
        /// inside Configuration. It returns an empty list when there is no CustomerInformations
        /// element.
        /// </summary>
        private IEnumerable<XElement> GetCustomerInfoElements()
        {
            var elements = new List<XElement>();

            var configurationDescendants = _configurationDocument.Descendants("Configuration");
            // This first lookup only decides whether the section exists. The collection below
            // searches again, so it gathers CustomerInfo from all CustomerInformations elements,
            // not just this first one.
            var elementInfoElement = configurationDescendants.Descendants()
                .FirstOrDefault(x => x.Name == "CustomerInformations");
            if (elementInfoElement != null)
            {
                elements.AddRange(configurationDescendants
                    .Descendants("CustomerInformations")
                    .Descendants()
                    .Where(x => x.Name == "CustomerInfo"));
            }

            return elements;
        }

        /// <summary>
        /// Returns the first element named elementName at any depth under any Configuration
        /// element, or null. Both the loaded configuration and the embedded default are searched
        /// this way.
        /// </summary>
        private XElement GetElementFromConfig(XDocument document, string elementName)
        {
            return document.Descendants("Configuration").Descendants()
                .FirstOrDefault(x => x.Name == elementName);
        }

        /// <summary>
        /// Reads from the customization document, so it is called only after the customization null
        /// check in GetCustomerInfoItems.
        /// </summary>
        private string GetDefaultSqlStatement(string customElement)
        {
            return XmlConfigurationRepository.GetDefaultSqlStatement(_customizationDocument, customElement);
        }

		/// <summary>
		/// Loads the CustomerData configuration and customization documents into the instance
		/// fields, then validates the configuration. The customization document has no version
		/// check of its own but is discarded whenever the configuration fails.
		/// </summary>
		private void InitConfiguration()
		{
			CustomerConfigurationAndCustomizationError error = CustomerConfigurationAndCustomizationError.EverythingOk;

			// Both fields are overwritten on every call, so each cache miss sees the documents as
			// they are now.
			XmlConfigurationRepository.InitConfiguration("CustomerData", out _configurationDocument, out _customizationDocument);

			if (_configurationDocument == null)
			{
				error = CustomerConfigurationAndCustomizationError.MissingConfiguration;
			}
			else
			{
				// The version is read from the Configuration element. A missing version is treated
				// like a missing document.
				var configurationVersion = _configurationDocument != null ? XmlConfigurationRepository.GetConfigurationVersion(_configurationDocument, "Configuration") : null;
				if (configurationVersion == null)
				{
					error = CustomerConfigurationAndCustomizationError.MissingConfigurationVersion;
				}
				else if (XmlConfigurationRepository.IsConfigurationVersionHigher(configurationVersion, ActualVersion))
				{
					error = CustomerConfigurationAndCustomizationError.ConfigurationVersionHigherThanExpected;
				}
			}

			// Any error clears both fields. Callers see only null and do not learn which check
			// failed.
			if (!error.Equals(CustomerConfigurationAndCustomizationError.EverythingOk))
			{
				_configurationDocument = null;
				_customizationDocument = null;
			}
		}

        /// <summary>
        /// Parses the CustomerVisitPriority element of the given document. It returns null when the
        /// element is absent or when any attribute fails to parse, because the catch-all turns
        /// every exception into null.
        /// </summary>
        private CustomerVisitPriorityData GetCustomerVisitPriorityDataFromDocument(XDocument xDocument)
        {
            CustomerVisitPriorityData customerVisitPriorityData = null;

            try
            {
                // These defaults apply when the element exists but leaves CalculationMethod or
                // LastVisitPerformedBy empty or absent.
                var performedBy = CustomerLastVisitPerformedBy.LoggedUser;
                var calculationMethod = CustomerVisitPriorityCalculationMethod.Percentage;
                var intervals = new List<CustomerVisitPriorityInterval>();

                // Searched anywhere under Configuration, so the element may be nested at any
                // depth.
                var element = GetElementFromConfig(xDocument, "CustomerVisitPriority");
                if (element != null)
                {
                    // Collects Interval elements from every ColorIntervals descendant of the
                    // element, in document order. The order and any overlaps are kept as written.
                    var intervalsElements = GetAllElements(element.Descendants("ColorIntervals"), "Interval");

                    var calculationMethodText = GetAttributeValue(element.Attribute("CalculationMethod"));
                    var lastVisitPerformedByText = GetAttributeValue(element.Attribute("LastVisitPerformedBy"));

                    // An attribute that is present but unrecognized throws InvalidDataException.
                    // The catch below turns this into null, and the caller then falls back to the
                    // default document.
                    if (!string.IsNullOrEmpty(lastVisitPerformedByText))
                    {
                        performedBy = GetCustomerLastVisitPerformedBy(lastVisitPerformedByText);
                    }

                    if (!string.IsNullOrEmpty(calculationMethodText))
                    {
                        calculationMethod = GetCustomerVisitPriorityCalculationMethod(calculationMethodText);
                    }

                    // A document with the element but no intervals still yields data with an empty
                    // Intervals list, so the default document is not used.
                    foreach (var intervalElement in intervalsElements)
                    {
                        var startText = GetAttributeValue(intervalElement.Attribute("Start"));
                        var endText = GetAttributeValue(intervalElement.Attribute("End"));
                        var colorText = GetAttributeValue(intervalElement.Attribute("Color"));

                        // Start must parse as an integer or the whole result becomes null. An
                        // empty End means open-ended. For example, Start="30" End="" gives the
                        // interval 30 to int.MaxValue.
                        intervals.Add(new CustomerVisitPriorityInterval { Start = int.Parse(startText), End = string.IsNullOrEmpty(endText) ? int.MaxValue : int.Parse(endText), Color = colorText });
                    }

                    customerVisitPriorityData = new CustomerVisitPriorityData { PerformedBy = performedBy, CalculationMethod = calculationMethod, Intervals = intervals };
                }
            }
            catch
            {
                // Any failure discards the partly built settings. One bad interval therefore sends
                // the caller to the default configuration instead of returning the remaining
                // intervals.
                customerVisitPriorityData = null;
            }

            return customerVisitPriorityData;
        }

        /// <summary>
        /// Converts the LastVisitPerformedBy text by exact, case-sensitive match to one of three
        /// values. Any other text throws.
        /// </summary>
        private CustomerLastVisitPerformedBy GetCustomerLastVisitPerformedBy(string lastVisitPerformedByText)
        {
            CustomerLastVisitPerformedBy result;

            switch (lastVisitPerformedByText)
            {
                case "LoggedUser":
                    result = CustomerLastVisitPerformedBy.LoggedUser;
                    break;
                case "AnyUser":
                    result = CustomerLastVisitPerformedBy.AnyUser;
                    break;
                case "AnyUserFromSameSalesTeam":
                    result = CustomerLastVisitPerformedBy.AnyUserFromSameSalesTeam;
                    break;
                // The exception is caught only by GetCustomerVisitPriorityDataFromDocument, where
                // it becomes a null result.
                default:
                    throw new InvalidDataException();
            }

            return result;
        }

        /// <summary>
        /// Converts the CalculationMethod text by exact, case-sensitive match to Percentage or
        /// DaysLeft.
        /// </summary>
        private CustomerVisitPriorityCalculationMethod GetCustomerVisitPriorityCalculationMethod(string calculationMethodText)
        {
            CustomerVisitPriorityCalculationMethod result;

            switch (calculationMethodText)
            {
                case "Percentage":
                    result = CustomerVisitPriorityCalculationMethod.Percentage;
                    break;
                case "DaysLeft":
                    result = CustomerVisitPriorityCalculationMethod.DaysLeft;
                    break;
                // Unrecognized text such as "percentage" throws. As with the performer, this makes
                // the document's visit-priority data null.
                default:
                    throw new InvalidDataException();
            }

            return result;
        }
		#endregion
	}
}
