/*
 * Builds the list of info lines shown for one customer in a given sales team: each configured info
 * item carries a text whose macro ids are replaced by values from the customer, its sales-team
 * data, answered general info items, custom parameters, codelist labels or activity dates.
 * GetCustomInfoAsync drives the work and hands each parameter to ReplaceBuiltInGenInfoMacro,
 * ReplaceBuiltInMacro or a custom-value lookup, most of which substitute through ReplaceMacro.
 * Every step takes the current text and a filled flag and returns both, so the flag builds up
 * across an item's parameters and decides whether that item is kept. The codelist presenter is the
 * only state kept between calls; it is created on the first label lookup and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers.Data;
using Ixritec.ApplicationLayer.GeneralInfo;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.GeneralInfo;
using GenInfoType = Ixritec.BusinessLayer.GeneralInfo.GenInfoType;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Works for the single customer given to the constructor; every lookup below reads that
    /// customer, and sales team and user come in per call.
    /// </summary>
    internal class CustomInfoRepository
    {
        /// <summary>
        /// Source of the customer-level fields, codelist values, block flags and the business-layer
        /// customer used for info items and general info.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Created once per repository and used only by GetLabelAsync, and only when no presenter
        /// has been created yet.
        /// </summary>
        private readonly CustomerCodelistsPresenterFactory _customerCodelistsPresenterFactory;
        /// <summary>
        /// Null until the first label parameter is processed; after that it holds the presenter, so
        /// later label lookups skip the asynchronous creation.
        /// </summary>
        private CustomerCodelistsPresenter _customerCodelistsPresenter;

        /// <summary>
        /// Only stores the customer and creates the presenter factory; nothing is loaded here, so
        /// the first GetCustomInfoAsync call does all the fetching.
        /// </summary>
        internal CustomInfoRepository(
            Customer customer)
        {
            _customer = customer;
            _customerCodelistsPresenterFactory = new CustomerCodelistsPresenterFactory();
        }

        /// <summary>
        /// Returns one finished text for each info item that produced at least one value. The
        /// sales-team data is fetched once and reused for every item, while general info is fetched
        /// again for each gen-info parameter. Items are checked in the order the business customer
        /// returns them, and that order is kept in the result. An item survives only if its filled
        /// flag ended true and its final text is not null or empty.
        /// </summary>
        internal async Task<IEnumerable<string>> GetCustomInfoAsync(
            SalesTeam salesTeam,
            ICustomerCustomInfoFormater customInfoFormater,
            User user)
        {
            var result = new List<string>();
            // Starts as an empty list; the scheduled lambda below overwrites it. It is read only
            // after the await, so the loop sees the assigned items.
            IEnumerable<CustomerInfoItem> customerInfoItems = new List<CustomerInfoItem>();

            // Fetched before the loop because the ST codelist, ST field and flag cases in
            // ReplaceBuiltInMacro all read from this one object.
            var customerStData = await _customer.GetSTDataAsync(salesTeam);

            await CustomTaskScheduler.Schedule(() =>
            {
                customerInfoItems = _customer.BlCustomer.GetCustomerInfoItems();
            });

            // For example, with parameters [CustomValue returning null, TReservedValue with
            // TextField1 "A"], the flag is still false after the first and turns true after the
            // second, so the item is added. If TextField1 were null too, the item would be
            // dropped.
            foreach (var customInfoItem in customerInfoItems)
            {
                // Reset for each item, so a value found in one item never causes a later item to
                // be kept.
                var valueIsFilled = false;
                var customerInfoText = customInfoItem.Text;

                // Parameters are applied one after another to the same text, so each replacement
                // sees the text left by the ones before it.
                foreach (var parameter in customInfoItem.Paramters)
                {
                    switch (parameter.Type)
                    {
                        // The label and value variants share one lookup of the first answered
                        // general info of the parameter's type; which of the two is written is
                        // decided in ReplaceBuiltInGenInfoMacro.
                        case CustomerInfoParameterType.BuiltInValueGenInfoLabel:
                        case CustomerInfoParameterType.BuiltInValueGenInfoValue:
                            {
                                // The cast assumes that both gen-info parameter types are always
                                // instances of CustomerInfoGenInfoParameter.
                                var geninfoParameter = (CustomerInfoGenInfoParameter)parameter;
                                var geninfo = await GetGenInfoAsync(salesTeam, geninfoParameter.GenInfoType);

                                // When no answered item exists, geninfo is null and the text and
                                // flag come back unchanged.
                                var replace = ReplaceBuiltInGenInfoMacro(customerInfoText, parameter.Type, parameter.MacroId,
                                    geninfo, customInfoFormater, valueIsFilled);
                                customerInfoText = replace.Item1;
                                valueIsFilled = replace.Item2;
                            }
                            break;
                        // Custom values are computed by the parameter itself from the session's
                        // current business user and the business customer. They do not use the
                        // user argument passed to this method.
                        case CustomerInfoParameterType.CustomValue:
                            var customerInfoCustomParameter = (CustomerInfoCustomParameter)parameter;

                            string customValue = null;

                            // The lambda writes into the captured local, which is read only once
                            // the await has finished.
                            await CustomTaskScheduler.Schedule(() =>
                            {
                                customValue =
                                    customerInfoCustomParameter.GetCustomValue(
                                    ApplicationSessionContext.Instance.CurrentUser.BlUser,
                                        _customer.BlCustomer);
                            });

                            // A null value leaves the text unchanged. A non-null value, including
                            // an empty string, is substituted.
                            if (customValue != null)
                            {
                                customerInfoText = ReplaceMacro(customerInfoText, parameter.MacroId, customValue);
                            }

                            // Any non-null result, even an empty string, marks the item as filled;
                            // a null result keeps whatever the flag already was.
                            valueIsFilled = customValue != null || valueIsFilled;
                            break;
                        // Every other parameter type goes to ReplaceBuiltInMacro. Types it does
                        // not list come back with the text and flag unchanged.
                        default:
                            var replace1 = await ReplaceBuiltInMacro(customerInfoText, parameter.Type, parameter.MacroId,
                                customerStData, customInfoFormater, valueIsFilled, user);
                            customerInfoText = replace1.Item1;
                            valueIsFilled = replace1.Item2;
                            break;
                    }
                }

                // Both conditions are needed: a text that still has content is dropped if no
                // parameter supplied a value, and a filled item whose text became empty is dropped
                // as well.
                if (valueIsFilled && !string.IsNullOrEmpty(customerInfoText))
                {
                    result.Add(customerInfoText);
                }
            }

            return result;
        }

        /// <summary>
        /// String.Replace swaps every occurrence of macroId, so a macro used twice in one text is
        /// filled in both places. A null value becomes an empty string, so the macro disappears
        /// from the text. A null or empty macroId makes String.Replace throw.
        /// </summary>
        private string ReplaceMacro(
            string msgText,
            string macroId,
            string value)
        {
            return msgText.Replace(macroId, value ?? string.Empty);
        }

        /// <summary>
        /// Returns the first general info item of the requested type that has an answer, or null if
        /// there is none. All loading runs inside a single scheduled lambda.
        /// </summary>
        private async Task<BusinessLayer.GeneralInfo.GenInfo> GetGenInfoAsync(
            SalesTeam salesTeam,
            string genInfoType)
        {
            // Stays null when the filtered collection is empty; callers treat null as "no value"
            // and leave the text unchanged.
            BusinessLayer.GeneralInfo.GenInfo result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Reads the sales-team data again, directly from the business customer, instead of
                // reusing the object GetCustomInfoAsync already fetched.
                var genInfoS = _customer.BlCustomer.GetSTData(salesTeam.BlSalesTeam).CreateGenInfo();

                var filterBuilder = new GenInfoCollectionFilterBuilder();
                // Both filters are set before LoadItems so that only answered items of this type
                // are loaded.
                filterBuilder.FilterOnlyGenInfoWithType(genInfoType);
                filterBuilder.FilterOnlyAnsweredGenInfo();

                genInfoS.LoadItems(filterBuilder);

                // Takes index 0 when several answered items of the type exist; any others are
                // ignored.
                if (genInfoS.Count > 0)
                {
                    result = genInfoS.GetGenInfoAtIndex(0);
                }
            });

            return result;
        }

        /// <summary>
        /// Returns the text with at most this one macro replaced, plus the updated filled flag
        /// (Item1 text, Item2 flag). A label writes the general info description but never sets the
        /// flag, so an item made only of gen-info labels is not kept. A value always sets the flag
        /// once geninfo exists, even when the answer itself is empty.
        /// </summary>
        private Tuple<string, bool> ReplaceBuiltInGenInfoMacro(
            string customerInfoText,
            CustomerInfoParameterType parameterType,
            string macroId,
            BusinessLayer.GeneralInfo.GenInfo geninfo,
            ICustomerCustomInfoFormater customInfoFormater,
            bool valueIsFilled)
        {
            // A missing general info skips both branches and returns the inputs unchanged.
            if (geninfo != null)
            {
                if (parameterType.Equals(CustomerInfoParameterType.BuiltInValueGenInfoLabel))
                {
                    // The description is substituted as it is; a null description becomes an empty
                    // string through ReplaceMacro.
                    customerInfoText = ReplaceMacro(customerInfoText, macroId, geninfo.Description);
                }
                else
                {
                    // Each answer type is cast to its concrete class and passed to the matching
                    // formatter overload. Text and one-from-many answers are substituted directly
                    // without the formatter. A type not listed here leaves the text unchanged, yet
                    // the flag below is still set.
                    switch (geninfo.Type)
                    {
                        case GenInfoType.Customer:
                            // The business-layer answer is wrapped in an application-layer
                            // Customer before formatting.
                            customerInfoText = ReplaceMacro(customerInfoText, macroId, customInfoFormater.GetValueForGenInfo(new Customer(((GenInfoOfTypeCustomer)geninfo).Answer)));
                            break;
                        case GenInfoType.Date:
                            // A missing date becomes default(DateTime) through GetValueOrDefault
                            // and is still formatted, instead of being skipped.
                            customerInfoText = ReplaceMacro(customerInfoText, macroId, customInfoFormater.GetValueForGenInfo(((GenInfoOfTypeDate)geninfo).Answer.GetValueOrDefault()));
                            break;
                        case GenInfoType.Decimal:
                            // A missing decimal is formatted as 0 rather than left empty.
                            customerInfoText = ReplaceMacro(customerInfoText, macroId, customInfoFormater.GetValueForGenInfo(((GenInfoOfTypeDecimal)geninfo).Answer.GetValueOrDefault()));
                            break;
                        case GenInfoType.Logical:
                            // A missing logical answer is formatted as false.
                            customerInfoText = ReplaceMacro(customerInfoText, macroId, customInfoFormater.GetValueForGenInfo(((GenInfoOfTypeLogical)geninfo).Answer.GetValueOrDefault()));
                            break;
                        case GenInfoType.ManyFromMany:
                            // Each selected answer option is wrapped in the application-layer
                            // option type, keeping its order, before the whole list is formatted
                            // as one value.
                            var list = new List<GeneralInfo.GenInfoAnswerOption>();
                            foreach (var answerOption in ((GenInfoOfTypeManyFromMany)geninfo).Answer)
                            {
                                list.Add(new GeneralInfo.GenInfoAnswerOption(answerOption));
                            }

                            customerInfoText = ReplaceMacro(customerInfoText, macroId, customInfoFormater.GetValueForGenInfo(list));
                            break;
                        case GenInfoType.OneFromMany:
                            // A null answer gives a null value here, so the macro is replaced with
                            // an empty string.
                            customerInfoText = ReplaceMacro(customerInfoText, macroId, ((GenInfoOfTypeOneFromMany)geninfo).Answer?.Value);
                            break;
                        case GenInfoType.Product:
                            // The business-layer product answer is wrapped in an application-layer
                            // Product before formatting.
                            customerInfoText = ReplaceMacro(customerInfoText, macroId, customInfoFormater.GetValueForGenInfo(new Product(((GenInfoOfTypeProduct)geninfo).Answer)));
                            break;
                        case GenInfoType.Text:
                            var answer = ((GenInfoOfTypeText)geninfo).Answer;
                            customerInfoText = ReplaceMacro(customerInfoText, macroId, answer);
                            break;
                    }
                    // Set for every value type, whatever the answer held, as long as an answered
                    // item was found.
                    valueIsFilled = true;
                }
            }

            return new Tuple<string, bool>(customerInfoText, valueIsFilled);
        }

        /// <summary>
        /// Handles every built-in parameter type other than general info and custom values,
        /// returning the new text and the updated flag. Label types write a label but leave the
        /// flag alone. Value types set the flag only when their source value exists, except the
        /// last-visit case, which always sets it. The flag is combined with OR, so once an earlier
        /// parameter has set it, nothing here clears it.
        /// </summary>
        private async Task<Tuple<string, bool>> ReplaceBuiltInMacro(
            string customerInfoText,
            CustomerInfoParameterType parameterType,
            string macroId,
            CustomerSTData customerStData,
            ICustomerCustomInfoFormater customInfoFormater,
            bool valueIsFilled,
            User user)
        {
            // Working copy returned as Item1. Only the last-visit case replaces it outright; all
            // other cases substitute inside it.
            var result = customerInfoText;
            switch (parameterType)
            {
                // All label types share one branch. The label text comes from the codelist
                // presenter, and the flag is not changed.
                case CustomerInfoParameterType.BuiltInValueCodelist1Label:
                case CustomerInfoParameterType.BuiltInValueCodelist2Label:
                case CustomerInfoParameterType.BuiltInValueCodelist3Label:
                case CustomerInfoParameterType.BuiltInValueCodelist4Label:
                case CustomerInfoParameterType.BuiltInValueCodelist5Label:
                case CustomerInfoParameterType.BuiltInValueCodelist6Label:
                case CustomerInfoParameterType.BuiltInValueCodelist7Label:
                case CustomerInfoParameterType.BuiltInValueCodelist8Label:
                case CustomerInfoParameterType.BuiltInValueCodelist9Label:
                case CustomerInfoParameterType.BuiltInValueCodelist10Label:
                case CustomerInfoParameterType.BuiltInValueCodelist11Label:
                case CustomerInfoParameterType.BuiltInValueCodelist12Label:
                case CustomerInfoParameterType.BuiltInValueTReservedLabel:
                case CustomerInfoParameterType.BuiltInValueLReservedLabel:
                case CustomerInfoParameterType.BuiltInValueNReservedLabel:
                case CustomerInfoParameterType.BuiltInValueTReserved2Label:
                case CustomerInfoParameterType.BuiltInValueLReserved2Label:
                case CustomerInfoParameterType.BuiltInValueNReserved2Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist1Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist2Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist3Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist4Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist5Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist6Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist7Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist8Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist9Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist10Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist11Label:
                case CustomerInfoParameterType.BuiltInValueStCodelist12Label:
                case CustomerInfoParameterType.BuiltInValueStTReservedLabel:
                case CustomerInfoParameterType.BuiltInValueStLReservedLabel:
                case CustomerInfoParameterType.BuiltInValueStNReservedLabel:
                case CustomerInfoParameterType.BuiltInValueStTReserved2Label:
                case CustomerInfoParameterType.BuiltInValueStLReserved2Label:
                case CustomerInfoParameterType.BuiltInValueStNReserved2Label:
                    {
                        // The presenter may be created on the first await here; any label type
                        // GetLabelAsync does not list yields null, which removes the macro.
                        result = ReplaceMacro(result, macroId, await GetLabelAsync(parameterType));
                        break;
                    }
                case CustomerInfoParameterType.BuiltInValueCodelist1Value:
                    {
                        // Codelist values come from the customer asynchronously and are not cached
                        // here; each parameter of this type fetches again.
                        var codelist1Value = await _customer.GetCodelist1ValueAsync();

                        // With a codelist value present but its Value null, the macro is emptied
                        // yet the flag below still becomes true.
                        result = ReplaceMacro(result, macroId, codelist1Value?.Value);
                        valueIsFilled = codelist1Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist2Value:
                    {
                        var codelist2Value = await _customer.GetCodelist2ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist2Value?.Value);
                        valueIsFilled = codelist2Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist3Value:
                    {
                        var codelist3Value = await _customer.GetCodelist3ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist3Value?.Value);
                        valueIsFilled = codelist3Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist4Value:
                    {
                        var codelist4Value = await _customer.GetCodelist4ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist4Value?.Value);
                        valueIsFilled = codelist4Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist5Value:
                    {
                        var codelist5Value = await _customer.GetCodelist5ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist5Value?.Value);
                        valueIsFilled = codelist5Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist6Value:
                    {
                        var codelist6Value = await _customer.GetCodelist6ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist6Value?.Value);
                        valueIsFilled = codelist6Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist7Value:
                    {
                        var codelist7Value = await _customer.GetCodelist7ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist7Value?.Value);
                        valueIsFilled = codelist7Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist8Value:
                    {
                        var codelist8Value = await _customer.GetCodelist8ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist8Value?.Value);
                        valueIsFilled = codelist8Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist9Value:
                    {
                        var codelist9Value = await _customer.GetCodelist9ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist9Value?.Value);
                        valueIsFilled = codelist9Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist10Value:
                    {
                        var codelist10Value = await _customer.GetCodelist10ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist10Value?.Value);
                        valueIsFilled = codelist10Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist11Value:
                    {
                        var codelist11Value = await _customer.GetCodelist11ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist11Value?.Value);
                        valueIsFilled = codelist11Value != null || valueIsFilled;
                    }
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist12Value:
                    {
                        var codelist12Value = await _customer.GetCodelist12ValueAsync();

                        result = ReplaceMacro(result, macroId, codelist12Value?.Value);
                        valueIsFilled = codelist12Value != null || valueIsFilled;
                    }
                    break;
                // Customer-level text fields are substituted directly; only a non-null text sets
                // the flag.
                case CustomerInfoParameterType.BuiltInValueTReservedValue:
                    result = ReplaceMacro(result, macroId, _customer.TextField1);
                    valueIsFilled = _customer.TextField1 != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueLReservedValue:
                    // Integer and decimal fields are formatted only when present; the cast after
                    // the null check unwraps the nullable. A missing field substitutes null, which
                    // removes the macro, and leaves the flag as it was.
                    result = ReplaceMacro(result, macroId,
                        _customer.IntegerField1 != null
                            ? customInfoFormater.GetValueForReserved((int)_customer.IntegerField1)
                            : null);
                    valueIsFilled = _customer.IntegerField1 != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueNReservedValue:
                    result = ReplaceMacro(result, macroId,
                        _customer.DecimalField1 != null
                            ? customInfoFormater.GetValueForReserved((decimal)_customer.DecimalField1)
                            : null);
                    valueIsFilled = _customer.DecimalField1 != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueTReserved2Value:
                    result = ReplaceMacro(result, macroId, _customer.TextField2);
                    valueIsFilled = _customer.TextField2 != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueLReserved2Value:
                    result = ReplaceMacro(result, macroId,
                        _customer.IntegerField2 != null
                            ? customInfoFormater.GetValueForReserved((int)_customer.IntegerField2)
                            : null);
                    valueIsFilled = _customer.IntegerField2 != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueNReserved2Value:
                    result = ReplaceMacro(result, macroId,
                        _customer.DecimalField2 != null
                            ? customInfoFormater.GetValueForReserved((decimal)_customer.DecimalField2)
                            : null);
                    valueIsFilled = _customer.DecimalField2 != null || valueIsFilled;
                    break;
                // The ST cases read the per-sales-team data fetched once in GetCustomInfoAsync,
                // not the customer-level fields.
                case CustomerInfoParameterType.BuiltInValueStCodelist1Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist1Value?.Value);
                    valueIsFilled = customerStData.STCodelist1Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist2Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist2Value?.Value);
                    valueIsFilled = customerStData.STCodelist2Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist3Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist3Value?.Value);
                    valueIsFilled = customerStData.STCodelist3Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist4Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist4Value?.Value);
                    valueIsFilled = customerStData.STCodelist4Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist5Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist5Value?.Value);
                    valueIsFilled = customerStData.STCodelist5Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist6Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist6Value?.Value);
                    valueIsFilled = customerStData.STCodelist6Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist7Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist7Value?.Value);
                    valueIsFilled = customerStData.STCodelist7Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist8Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist8Value?.Value);
                    valueIsFilled = customerStData.STCodelist8Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist9Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist9Value?.Value);
                    valueIsFilled = customerStData.STCodelist9Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist10Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist10Value?.Value);
                    valueIsFilled = customerStData.STCodelist10Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist11Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist11Value?.Value);
                    valueIsFilled = customerStData.STCodelist11Value != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist12Value:
                    result = ReplaceMacro(result, macroId, customerStData.STCodelist12Value?.Value);
                    valueIsFilled = customerStData.STCodelist12Value != null || valueIsFilled;
                    break;
                // Same rule as the customer-level text fields, but the values come from the
                // sales-team data.
                case CustomerInfoParameterType.BuiltInValueStTReservedValue:
                    result = ReplaceMacro(result, macroId, customerStData.STTextField);
                    valueIsFilled = customerStData.STTextField != null || valueIsFilled;
                    break;
                // Formatted only when the ST integer exists, following the same null check and
                // cast pattern as the customer-level integer.
                case CustomerInfoParameterType.BuiltInValueStLReservedValue:
                    result = ReplaceMacro(result, macroId,
                        customerStData.STIntegerField != null
                            ? customInfoFormater.GetValueForReserved((int)customerStData.STIntegerField)
                            : null);
                    valueIsFilled = customerStData.STIntegerField != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStNReservedValue:
                    result = ReplaceMacro(result, macroId,
                        customerStData.STDecimalField != null
                            ? customInfoFormater.GetValueForReserved((decimal)customerStData.STDecimalField)
                            : null);
                    valueIsFilled = customerStData.STDecimalField != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStTReserved2Value:
                    result = ReplaceMacro(result, macroId, customerStData.STTextField2);
                    valueIsFilled = customerStData.STTextField2 != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStLReserved2Value:
                    result = ReplaceMacro(result, macroId,
                        customerStData.STIntegerField2 != null
                            ? customInfoFormater.GetValueForReserved((int)customerStData.STIntegerField2)
                            : null);
                    valueIsFilled = customerStData.STIntegerField2 != null || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueStNReserved2Value:
                    result = ReplaceMacro(result, macroId,
                        customerStData.STDecimalField2 != null
                            ? customInfoFormater.GetValueForReserved((decimal)customerStData.STDecimalField2)
                            : null);
                    valueIsFilled = customerStData.STDecimalField2 != null || valueIsFilled;
                    break;
                // Each flag case writes the formatter's fixed text only when the condition is
                // true. When it is false, the macro is removed and the flag is not changed, so an
                // item made of false flags alone is dropped.
                case CustomerInfoParameterType.BuiltInValueActivityBlock:
                    result = ReplaceMacro(result, macroId, _customer.IsActivityBlocked ? customInfoFormater.ActivityBlock : null);
                    valueIsFilled = _customer.IsActivityBlocked || valueIsFilled;
                    break;
                // The block condition here comes from the sales-team data, while activity and
                // credit blocks come from the customer.
                case CustomerInfoParameterType.BuiltInValueDocumentBlock:
                    result = ReplaceMacro(result, macroId, customerStData.HasOrdersBlocked ? customInfoFormater.DocumentBlock : null);
                    valueIsFilled = customerStData.HasOrdersBlocked || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueCreditBlock:
                    result = ReplaceMacro(result, macroId, _customer.IsCreditBlocked ? customInfoFormater.CreditBlock : null);
                    valueIsFilled = _customer.IsCreditBlocked || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueCashOnly:
                    result = ReplaceMacro(result, macroId, customerStData.IsCashPaymentOnly ? customInfoFormater.CashOnly : null);
                    valueIsFilled = customerStData.IsCashPaymentOnly || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueHardListing:
                    result = ReplaceMacro(result, macroId, customerStData.IsUsingHardListing ? customInfoFormater.HardListing : null);
                    valueIsFilled = customerStData.IsUsingHardListing || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueSoftListing:
                    result = ReplaceMacro(result, macroId, customerStData.IsUsingSoftListing ? customInfoFormater.SoftListing : null);
                    valueIsFilled = customerStData.IsUsingSoftListing || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueWholesaler:
                    result = ReplaceMacro(result, macroId, _customer.IsWholesaler ? customInfoFormater.Wholesaler : null);
                    valueIsFilled = _customer.IsWholesaler || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueAggregateInvoice:
                    result = ReplaceMacro(result, macroId, customerStData.IsUsingAggregatedInvoices ? customInfoFormater.AggregateInvoice : null);
                    valueIsFilled = customerStData.IsUsingAggregatedInvoices || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueIndirect:
                    result = ReplaceMacro(result, macroId, customerStData.IsIndirect ? customInfoFormater.Indirect : null);
                    valueIsFilled = customerStData.IsIndirect || valueIsFilled;
                    break;
                case CustomerInfoParameterType.BuiltInValueProspect:
                    result = ReplaceMacro(result, macroId, customerStData.IsProspect ? customInfoFormater.Prospect : null);
                    valueIsFilled = customerStData.IsProspect || valueIsFilled;
                    break;
                // Unlike every other case, this one replaces the whole working text with the
                // formatter's output instead of substituting macroId. Anything before it in the
                // item is discarded, and later parameters then operate on the new text. The flag
                // is set however the date lookup turns out.
                case CustomerInfoParameterType.BuiltInValueLastVisitDate:
                {
                    valueIsFilled = true;
                    DateTime? nextPlannedActivityDate = null;

                    // A fresh presenter is created for each such parameter and is asked for the
                    // customer's next planned activity for the given user.
                    var activityServicePresenter = new ActivitiesPresenter();
                    var plannedResult = await activityServicePresenter.GetNextPlanedDayAsync(user, _customer);

                    // Only a successful request with a non-null activity counts. Any other result
                    // type falls back to the last-visit lookup.
                    if (
                        plannedResult.Type ==
                        Activities.RequestActivityServiceResultType.Successful &&
                        plannedResult.Value != null)
                    {
                        var nextPlannedActivity = plannedResult.Value;
                        nextPlannedActivityDate = nextPlannedActivity.Start;
                    }

                    // A planned date wins over the last visit. For example, with a planned start
                    // and a past visit both present, only the next-activity text is produced.
                    if (nextPlannedActivityDate != null)
                    {
                        result = customInfoFormater.GetNextActivityDateText((DateTime)nextPlannedActivityDate);
                    }
                    else
                    {
                        // Reached only when there is no usable planned activity; the last visit is
                        // looked up for the same user.
                        var activtyLastDate = await _customer.GetLastVisitAsync(user);
                        
                        if (activtyLastDate != null)
                        {
                            result = customInfoFormater.GetLastActivityDateText((DateTime) activtyLastDate);
                        }
                        else
                        {
                            // Used when neither a planned nor a past activity exists, so this case
                            // always yields some text.
                            result = customInfoFormater.GetActivityNeverDoneText();
                        }
                    }
                }
                    break;
            }

            // Item1 is the possibly rewritten text and Item2 the flag, which callers copy back
            // before the next parameter.
            return new Tuple<string, bool>(result, valueIsFilled);
        }

        /// <summary>
        /// Maps a label parameter type to the matching label on the codelist presenter. The result
        /// is null for any type without a case.
        /// </summary>
        private async Task<string> GetLabelAsync(CustomerInfoParameterType parameterLabelType)
        {
            string result = null;

            // The presenter is created on the first call and stored in the field, so later calls,
            // including those for other items and other GetCustomInfoAsync calls on this instance,
            // reuse it.
            _customerCodelistsPresenter = _customerCodelistsPresenter ?? await _customerCodelistsPresenterFactory.CreateCustomerCodelistsPresenterAsync();

            switch (parameterLabelType)
            {
                // The twelve customer-level codelists are followed by the customer-level text,
                // integer and decimal field labels, then the same set for the sales-team data.
                case CustomerInfoParameterType.BuiltInValueCodelist1Label:
                    result = _customerCodelistsPresenter.Codelist1Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist2Label:
                    result = _customerCodelistsPresenter.Codelist2Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist3Label:
                    result = _customerCodelistsPresenter.Codelist3Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist4Label:
                    result = _customerCodelistsPresenter.Codelist4Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist5Label:
                    result = _customerCodelistsPresenter.Codelist5Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist6Label:
                    result = _customerCodelistsPresenter.Codelist6Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist7Label:
                    result = _customerCodelistsPresenter.Codelist7Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist8Label:
                    result = _customerCodelistsPresenter.Codelist8Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist9Label:
                    result = _customerCodelistsPresenter.Codelist9Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist10Label:
                    result = _customerCodelistsPresenter.Codelist10Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist11Label:
                    result = _customerCodelistsPresenter.Codelist11Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueCodelist12Label:
                    result = _customerCodelistsPresenter.Codelist12Label;
                    break;
                // The reserved label types map to the presenter's text, integer and decimal field
                // labels in that order, first set then second set.
                case CustomerInfoParameterType.BuiltInValueTReservedLabel:
                    result = _customerCodelistsPresenter.TextField1Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueLReservedLabel:
                    result = _customerCodelistsPresenter.IntegerField1Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueNReservedLabel:
                    result = _customerCodelistsPresenter.DecimalField1Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueTReserved2Label:
                    result = _customerCodelistsPresenter.TextField2Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueLReserved2Label:
                    result = _customerCodelistsPresenter.IntegerField2Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueNReserved2Label:
                    result = _customerCodelistsPresenter.DecimalField2Label;
                    break;
                // The St label types read the presenter's ST-prefixed labels, matching the ST
                // values ReplaceBuiltInMacro reads from the sales-team data.
                case CustomerInfoParameterType.BuiltInValueStCodelist1Label:
                    result = _customerCodelistsPresenter.STCodelist1Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist2Label:
                    result = _customerCodelistsPresenter.STCodelist2Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist3Label:
                    result = _customerCodelistsPresenter.STCodelist3Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist4Label:
                    result = _customerCodelistsPresenter.STCodelist4Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist5Label:
                    result = _customerCodelistsPresenter.STCodelist5Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist6Label:
                    result = _customerCodelistsPresenter.STCodelist6Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist7Label:
                    result = _customerCodelistsPresenter.STCodelist7Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist8Label:
                    result = _customerCodelistsPresenter.STCodelist8Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist9Label:
                    result = _customerCodelistsPresenter.STCodelist9Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist10Label:
                    result = _customerCodelistsPresenter.STCodelist10Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist11Label:
                    result = _customerCodelistsPresenter.STCodelist11Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStCodelist12Label:
                    result = _customerCodelistsPresenter.STCodelist12Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStTReservedLabel:
                    result = _customerCodelistsPresenter.STTextFieldLabel;
                    break;
                case CustomerInfoParameterType.BuiltInValueStLReservedLabel:
                    result = _customerCodelistsPresenter.STIntegerFieldLabel;
                    break;
                case CustomerInfoParameterType.BuiltInValueStNReservedLabel:
                    result = _customerCodelistsPresenter.STDecimalFieldLabel;
                    break;
                case CustomerInfoParameterType.BuiltInValueStTReserved2Label:
                    result = _customerCodelistsPresenter.STTextField2Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStLReserved2Label:
                    result = _customerCodelistsPresenter.STIntegerField2Label;
                    break;
                case CustomerInfoParameterType.BuiltInValueStNReserved2Label:
                    result = _customerCodelistsPresenter.STDecimalField2Label;
                    break;

            }

            // A null label here becomes an empty string through ReplaceMacro in the caller.
            return result;
        }
    }
}
