/*
 * Works out the initial header values of an order (wholesaler, bill-to, ship-to, payer, delivery
 * date, one-time customer addresses, extra header fields and allowed row types) from the order's
 * configuration repository and the database. Most defaults are driven by configuration records
 * whose Type picks a built-in rule or a custom SQL statement, and whose Id names the rule or the
 * custom entry. The wholesaler and delivery date loops try records in order and stop at the first
 * that yields a value. Custom values come from a single-row reader returned by
 * GetResultCustomSqlStatement, read by the configured field name and disposed in a finally block.
 * The nested parameter types carry those configuration records.
 */
using System;
using System.Globalization;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class OrderInitializationRepository
    {
        /// <summary>
        /// Picks the distributor of this user's most recent order of the same order type and
        /// internal type that is created, accepted or delivered. Orders are ranked by their newest
        /// log entry with the created status, latest first, and only the top row is read. Because
        /// of the left outer join, PrefDst is empty when the order's distributor is not flagged as
        /// a distributor.
        /// </summary>
        private const string LastUsedWholesalerIdStatement = @"
         select Distributor.CUS_ID as PrefDst
           from Order_tab 
                left outer join Customer as Distributor
                  on Distributor.CUS_ID = Order_tab.DST_ID
                 and Distributor.CUS_Distrib = 1 
          where Order_tab.USR_ID = @usrId
            and Order_tab.ORD_Type = @ordType
            and Order_tab.ORD_Status in (@statusCreated, @statusAccepted, @statusDelivered)
            and Order_tab.ORD_INTTYPE = @orderIntType 
           order by (select datetime(Order_tabLog_C.ORDL_Date,'localtime')
                       from Order_tabLog as Order_tabLog_C
                      where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
                        and Order_tabLog_C.ORDL_Status = @statusCreated
                      order by Order_tabLog_C.ORDL_Date desc) desc";

        /// <summary>
        /// Reads the stored address block of one customer role on a saved order, keyed by the
        /// integer order id and the role's integer value.
        /// </summary>
        private const string SelectOneTimeCustomerIfExist = @"
         select Order_tabCusInfo.ORDCI_Name1 as ORDCIName1,
                Order_tabCusInfo.ORDCI_Name2 as ORDCIName2,
                Order_tabCusInfo.ORDCI_Name3 as ORDCIName3,
                Order_tabCusInfo.ORDCI_Name4 as ORDCIName4,
                Order_tabCusInfo.ORDCI_Addr1 as ORDCIAddr1,
                Order_tabCusInfo.ORDCI_Addr2 as ORDCIAddr2,
                Order_tabCusInfo.ORDCI_City as ORDCICity,
                Order_tabCusInfo.ORDCI_ZIP as ORDCIZIP,
                Order_tabCusInfo.ORDCI_District as ORDCIDistrict,
                Order_tabCusInfo.ORDCI_State as ORDCIState,
                Order_tabCusInfo.ORDCI_Country as ORDCICountry
           from Order_tabCusInfo
          where Order_tabCusInfo.ORD_TID = @ordId
            and Order_tabCusInfo.ORDCI_ID = @cusType";


        /// <summary>
        /// Same column aliases as SelectOneTimeCustomerIfExist, so one reader mapping serves both.
        /// This one reads draft data keyed by the temporary order id and the role name as text.
        /// </summary>
        private const string SelectTemporaryOneTimeCustomerIfExist = @"
         select TemporaryOneTimeCustomerInfo.OneTimeCustomerName1 as ORDCIName1,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerName2 as ORDCIName2,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerName3 as ORDCIName3,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerName4 as ORDCIName4,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerAddress1 as ORDCIAddr1,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerAddress2 as ORDCIAddr2,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerCity as ORDCICity,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerZIP as ORDCIZIP,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerDistrict as ORDCIDistrict,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerState as ORDCIState,
                TemporaryOneTimeCustomerInfo.OneTimeCustomerCountry as ORDCICountry
           from TemporaryOneTimeCustomerInfo
          where TemporaryOneTimeCustomerInfo.OrderInternalId = @ordId
            and TemporaryOneTimeCustomerInfo.OneTimeCustomerType = @cusType";

        /// <summary>
        /// Source of the customer, sales team, user, order type, ids and configuration repository
        /// that every lookup here reads.
        /// </summary>
        private readonly Order _order;
        /// <summary>
        /// Created once per repository and used by both built-in delivery-date rules.
        /// </summary>
        private readonly DeliveryDateCalculator _deliveryDateCalculator;

        internal OrderInitializationRepository(Order order)
        {
            _order = order;
            _deliveryDateCalculator = new DeliveryDateCalculator();
        }

        /// <summary>
        /// Walks the configured wholesaler records in order and returns the first non-null result,
        /// or null when no record yields one. A BuiltInWholesaler record whose rule finds nothing,
        /// or whose Id matches none of the three names, falls back to the first customer flagged as
        /// global wholesaler. Because of that fallback, the loop ends at a built-in record whenever
        /// any global wholesaler exists. A CustomWholesaler record gets no such fallback, so the
        /// loop moves on to the next record.
        /// </summary>
        internal Customer GetDefaultWholesaler()
        {
            Customer wholesaler = null;

            foreach (DefaultWholesalerParameters wholesalerParameters in _order.OrderConfigurationRepository.Value.GetDefaultWholesaler()) {
                switch (wholesalerParameters.Type) {
                    case "BuiltInWholesaler":
                        switch (wholesalerParameters.Id) {
                            case "GlobalWholesaler":
                                wholesaler = GetGlobalWholesaler();
                                break;
                            case "PreferredWholesaler":
                                wholesaler = GetPreferredWholesalerForCustomerST();
                                break;
                            case "LastUsedWholesaler":
                                wholesaler = GetLastUsedWholesaler();
                                break;
                        }
                        // This fallback repeats GetGlobalWholesaler. For the GlobalWholesaler Id
                        // it runs the same query a second time, which can only return null again.
                        if (wholesaler == null) {
                            var customerCollection = new CustomerCollection();
                            var filter = new CustomerCollectionFilterBuilder();
                            filter.FilterCustomersWhereCustomerIsGlobalWholesaler();
                            customerCollection.LoadItems(filter);
                            if (customerCollection.Count > 0) {
                                wholesaler = customerCollection.GetCustomer(0);
                            }
                        }
                        break;
                    case "CustomWholesaler":
                        wholesaler = GetCustomDefaultWholesaler(wholesalerParameters.Id);
                        break;
                }

                // The first record that produces a wholesaler wins. Later records are never
                // evaluated.
                if (wholesaler != null) {
                    break;
                }
            }
            return wholesaler;
        }

        /// <summary>
        /// Bill-to, ship-to and payer each read the preferred customer stored for the order's
        /// customer within the order's sales team.
        /// </summary>
        internal Customer GetDefaultBillTo()
        {         
            return GetOrderCustomerSTData().PreferredBillTo;
        }

        internal Customer GetDefaultShipTo()
        {
            return GetOrderCustomerSTData().PreferredShipTo;
        }

        internal Customer GetDefaultPayer()
        {
            return GetOrderCustomerSTData().PreferredPayer;
        }

        /// <summary>
        /// Without a draft, this always reads the saved order's table and never the temporary one.
        /// </summary>
        internal ICustomerInfo GetOneTimeCustomer(OrderCustomerInfoType customerType)
        {
            return GetOneTimeCustomerIfExist(customerType, null);
        }

        /// <summary>
        /// Reads the same saved-order address row as the draftless GetOneTimeCustomer, but returns
        /// it as historized data, and returns null when no row exists for this role.
        /// </summary>
        internal ICustomerInfo GetHistorizedCustomerData(OrderCustomerInfoType customerType)
        {
            return GetHistorizedCustomerDataIfExist(customerType);
        }
        /// <summary>
        /// When an address is found, it is also bound to the given draft. A null result is returned
        /// unchanged.
        /// </summary>
        internal ICustomerInfo GetOneTimeCustomer(OrderCustomerInfoType customerType, OrderDraft orderDraft)
        {
            OneTimeCustomer oneTimeCustomer = GetOneTimeCustomerIfExist(customerType, orderDraft);
            if (oneTimeCustomer != null) {
                oneTimeCustomer.SetForOrderDraft(orderDraft);
            }
            return oneTimeCustomer;
        }

        /// <summary>
        /// Tries the configured delivery-date records in order and returns the first non-null date,
        /// or null. Basic passes the record's DaysFromNow and SkipDays strings through unchanged.
        /// The three scheduled-visit Ids share one calculation, so their names do not change the
        /// result here. An unknown built-in Id leaves the date null and the next record is tried.
        /// </summary>
        internal DateTime? GetDefaultDeliveryDate()
        {
            DateTime? deliveryDate = null;

            foreach (var deliveryDateParameters in _order.OrderConfigurationRepository.Value.GetDefaultDeliveryDate()) {
                switch (deliveryDateParameters.Type) {
                    case "BuiltInDeliveryDate":
                        switch (deliveryDateParameters.Id) {
                            case "Basic":
                                // The clock is given as a delegate that returns today's date with
                                // the time part removed, so the calculator works in whole days.
                                deliveryDate = _deliveryDateCalculator.GetDefaultDateBasic(() => CurrentDateTime.Instance.Get().Date,
                                                                                            deliveryDateParameters.DaysFromNow, 
                                                                                            deliveryDateParameters.SkipDays,
                                                                                            _order.Customer.GetSTData(_order.SalesTeam), 
                                                                                            _order.UserInternal.Value);
                                break;
                            case "ScheduledVisitsOnly":
                            case "ScheduledVisitsAndCutOffTime":
                            case "ScheduledVisitsAndCutOffTimeAndDeliveryRelevant":
                                deliveryDate = _deliveryDateCalculator.GetDefaultDateScheduledVisits(() => CurrentDateTime.Instance.Get().Date,
                                                                                                     _order.Customer.GetSTData(_order.SalesTeam),
                                                                                                     _order.Customer, 
                                                                                                     _order.UserInternal.Value);
                                break;
                        }
                        break;
                    case "CustomDeliveryDate":
                        deliveryDate = GetCustomDefaultDeliveryDate(deliveryDateParameters.Id);          
                        break;
                }

                // Stops at the first record that yields a date.
                if (deliveryDate != null) {
                    break;
                }
            }
            return deliveryDate;
        }


        /// <summary>
        /// Fills header defaults only when a default header configuration exists, then applies
        /// every custom record listed under its Id. Each record's Type selects the target field,
        /// and a record with an unknown Type is ignored. When two records share a Type, the later
        /// one overwrites the earlier. Fields with no record keep the values of a freshly
        /// constructed object. orderDraft supplies the codelist collections, so it must be non-null
        /// whenever a codelist record is present.
        /// </summary>
        internal OrderOtherHeaderFieldsInitializationValues GetDefaultOrderHeaderOtherFields(OrderDraft orderDraft)
        {
            OrderOtherHeaderFieldsInitializationValues defaultValues = new OrderOtherHeaderFieldsInitializationValues();
            OrderHeaderFieldParameters xmlConfigParams = _order.OrderConfigurationRepository.Value.GetDefaultOrderHeaderOtherFields();
            
            if (xmlConfigParams != null) {
                foreach (var xmlConfigParRec in _order.OrderConfigurationRepository.Value.GetCustomOrderHeaderOtherFields(xmlConfigParams.Id)) {
                    switch (xmlConfigParRec.Type) {
                        case "Codelist1":
                            defaultValues.Codelist1 = GetCustomDefaultOrderHeaderOtherCodelistField(xmlConfigParRec, orderDraft.Codelist1PossibleValues);
                            break;

                        case "Codelist2":
                            defaultValues.Codelist2 =  GetCustomDefaultOrderHeaderOtherCodelistField(xmlConfigParRec, orderDraft.Codelist2PossibleValues);
                            break;

                        case "Codelist3":
                            defaultValues.Codelist3 =  GetCustomDefaultOrderHeaderOtherCodelistField(xmlConfigParRec, orderDraft.Codelist3PossibleValues);
                            break;

                        case "Codelist4":
                            defaultValues.Codelist4 =  GetCustomDefaultOrderHeaderOtherCodelistField(xmlConfigParRec, orderDraft.Codelist4PossibleValues);
                            break;

                        case "Codelist5":
                            defaultValues.Codelist5 =  GetCustomDefaultOrderHeaderOtherCodelistField(xmlConfigParRec, orderDraft.Codelist5PossibleValues);
                            break;

                        case "Codelist6":
                            defaultValues.Codelist6 =  GetCustomDefaultOrderHeaderOtherCodelistField(xmlConfigParRec, orderDraft.Codelist6PossibleValues);
                            break;

                        case "ReservedInteger":
                            defaultValues.IntegerReserved = GetCustomDefaultOrderHeaderOtherIntegerField(xmlConfigParRec);
                            break;

                        case "ReservedDecimal":
                            defaultValues.DecimalReserved = GetCustomDefaultOrderHeaderOtherDecimalField(xmlConfigParRec);
                            break;

                        case "Note":
                            defaultValues.Note =            GetCustomDefaultOrderHeaderOtherStringField(xmlConfigParRec);
                            break;

                        case "ReservedText":
                            defaultValues.TextReserved =    GetCustomDefaultOrderHeaderOtherStringField(xmlConfigParRec);
                            break;

                        case "DeliveryRemark":
                            defaultValues.DeliveryRemark =  GetCustomDefaultOrderHeaderOtherStringField(xmlConfigParRec);
                            break;
                    }
                }
            }
            return defaultValues;
        }
             
        /// <summary>
        /// Returns the configured record that selects which order row types are allowed.
        /// </summary>
        internal AllowedOrderRowTypesParameters GetAllowedOrderRowTypesParameters()
        {
            return _order.OrderConfigurationRepository.Value.GetAllowedOrderRowTypes();
        }

        /// <summary>
        /// Looks up the custom SQL statement for a custom row-type Id. Returns null when no such
        /// entry exists.
        /// </summary>
        internal XmlConfigurationSqlParameters? GetDocumentCustomConfigurationSqlParameters(string customId)
        {
            return _order.OrderConfigurationRepository.Value.GetCustomAllowedOrderRowTypesSqlStatement(customId);
        }

        /// <summary>
        /// Always returns a collection. A built-in record whose Id is not "All", an unknown Type,
        /// or a custom Id with no SQL entry all end in the full row-type codelist for the order's
        /// sales team.
        /// </summary>
        internal CodelistItemCollection GetAllowedOrderRowTypes(Product product)
        {
            CodelistItemCollection codelistItems = null;
            AllowedOrderRowTypesParameters orderRowTypesParameters = GetAllowedOrderRowTypesParameters();
            switch (orderRowTypesParameters.Type) {
                case "BuiltInOrderRowTypes":
                    if (orderRowTypesParameters.Id == "All") {
                        codelistItems = GetAllowedOrderRowTypesAll();
                    }
                    break;
                case "CustomOrderRowTypes":
                    codelistItems = GetCustomAllowedOrderRowTypes(orderRowTypesParameters.Id, product);
                    break;
            }

            return codelistItems ?? GetAllowedOrderRowTypesAll();
        }

        /// <summary>
        /// The custom collection is built from the configured SQL together with the order and the
        /// product, so the allowed types can depend on the product. Returns null when the Id has no
        /// configuration, which makes the caller fall back to all row types.
        /// </summary>
        private CodelistItemCollection GetCustomAllowedOrderRowTypes(string customId, Product product)
        {
            CodelistItemCollection codelistItemCollection = null;
            XmlConfigurationSqlParameters? xmlConfigParams = GetDocumentCustomConfigurationSqlParameters(customId);

            if (xmlConfigParams != null) {
                codelistItemCollection = new CodelistItemCollection(xmlConfigParams.Value, _order, product);
            }

            return codelistItemCollection;
        }

        /// <summary>
        /// A new collection for the order-row-type codelist, scoped to the order's sales team.
        /// </summary>
        private CodelistItemCollection GetAllowedOrderRowTypesAll()
        {
            return new CodelistItemCollection(CodelistItemId.OrderRowType, _order.SalesTeam);
        }

        /// <summary>
        /// Loads every customer flagged as global wholesaler and takes the first one in the
        /// collection's order. Returns null when there is none.
        /// </summary>
        private Customer GetGlobalWholesaler()
        {
            Customer wholesaler = null;
            var customerCollection = new CustomerCollection();
            var filter = new CustomerCollectionFilterBuilder();
            filter.FilterCustomersWhereCustomerIsGlobalWholesaler();
            customerCollection.LoadItems(filter);
            if (customerCollection.Count > 0) {
                wholesaler = customerCollection.GetCustomer(0);
            }
            return wholesaler;
        }

        /// <summary>
        /// Returns null when the query yields no row or an empty PrefDst. Otherwise it builds a
        /// Customer from the id alone.
        /// </summary>
        private Customer GetLastUsedWholesaler()
        {
            Customer wholesaler = null;
            int? customerId = null;
            OrderStatusToDbValueConverter statusConverter = new OrderStatusToDbValueConverter();
            // All three status parameters are converted to their database form with the same
            // converter, so they match the stored ORD_Status and ORDL_Status values.
            using (DbDataReaderRow db = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                                        LastUsedWholesalerIdStatement,
                                        true,
                                        new DbStringParameter("orderIntType", "Order", true),
                                        new DbStringParameter("statusCreated", statusConverter.Convert(OrderStatus.Created), true),
                                        new DbIntParameter("usrId", _order.UserInternal.Value.UserInternalId),
                                        new DbIntParameter("ordType", _order.OrderTypeInternal.Value.CodelistItemInternalId),
                                        new DbStringParameter("statusAccepted", statusConverter.Convert(OrderStatus.Accepted), true),
                                        new DbStringParameter("statusDelivered", statusConverter.Convert(OrderStatus.Delivered), true))) {
                if (db != null) {
                    customerId = db.GetIntValue("PrefDst");
                }
            }

            if (customerId != null) {
                wholesaler = new Customer(customerId.Value);
            }
            return wholesaler;
        }

        /// <summary>
        /// Maps the one saved-order row to HistorizedCustomerData, or returns null when the order
        /// has no row for this customer role.
        /// </summary>
        private HistorizedCustomerData GetHistorizedCustomerDataIfExist(OrderCustomerInfoType customerType)
        {
            HistorizedCustomerData oneTimeCustomer = null;
            using (DbDataReaderRow db = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                                        SelectOneTimeCustomerIfExist,
                                        true,
                                        new DbIntParameter("ordId", _order.OrderInternalId),
                                        new DbIntParameter("cusType", (int)customerType))){
                if (db != null) {
                    oneTimeCustomer = new HistorizedCustomerData() {
                        Name = db.GetStringValue("ORDCIName1", true),
                        Name2 = db.GetStringValue("ORDCIName2", true),
                        Name3 = db.GetStringValue("ORDCIName3", true),
                        Name4 = db.GetStringValue("ORDCIName4", true),
                        Address1 = db.GetStringValue("ORDCIAddr1", true),
                        Address2 = db.GetStringValue("ORDCIAddr2", true),
                        City = db.GetStringValue("ORDCICity", true),
                        Zip = db.GetStringValue("ORDCIZIP", true),
                        District = db.GetStringValue("ORDCIDistrict", true),
                        State = db.GetStringValue("ORDCIState", true),
                        Country = db.GetStringValue("ORDCICountry", true),
                    };
                }
            }
            return oneTimeCustomer;
        }


        /// <summary>
        /// A draft created from a temporary order reads the temporary table, with the temporary
        /// order id and the role name as strings. Any other case, including a null draft, reads the
        /// saved order's table with the integer order id and the role cast to int. Both branches
        /// map the same aliased columns and return null when no row is found.
        /// </summary>
        private OneTimeCustomer GetOneTimeCustomerIfExist(OrderCustomerInfoType customerType, OrderDraft orderDraft)
        {
            OneTimeCustomer oneTimeCustomer = null;
            if (orderDraft != null && orderDraft.IsCreatedFromTemporary) {
                using (DbDataReaderRow db = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                                            SelectTemporaryOneTimeCustomerIfExist,
                                            true,
                                            new DbStringParameter("ordId", _order.TemporaryOrderInternalId, true),
                                            new DbStringParameter("cusType", customerType.ToString(), true))) {
                    if (db != null) {
                        oneTimeCustomer = new OneTimeCustomer() {
                            Name = db.GetStringValue("ORDCIName1", true),
                            Name2 = db.GetStringValue("ORDCIName2", true),
                            Name3 = db.GetStringValue("ORDCIName3", true),
                            Name4 = db.GetStringValue("ORDCIName4", true),
                            Address1 = db.GetStringValue("ORDCIAddr1", true),
                            Address2 = db.GetStringValue("ORDCIAddr2", true),
                            City = db.GetStringValue("ORDCICity", true),
                            Zip = db.GetStringValue("ORDCIZIP", true),
                            District = db.GetStringValue("ORDCIDistrict", true),
                            State = db.GetStringValue("ORDCIState", true),
                            Country = db.GetStringValue("ORDCICountry", true),
                        };
                    }
                }
            }
            else {
                using (DbDataReaderRow db = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                                            SelectOneTimeCustomerIfExist,
                                            true,
                                            new DbIntParameter("ordId", _order.OrderInternalId),
                                            new DbIntParameter("cusType", (int)customerType))) {
                    if (db != null) {
                        oneTimeCustomer = new OneTimeCustomer() {
                            Name = db.GetStringValue("ORDCIName1", true),
                            Name2 = db.GetStringValue("ORDCIName2", true),
                            Name3 = db.GetStringValue("ORDCIName3", true),
                            Name4 = db.GetStringValue("ORDCIName4", true),
                            Address1 = db.GetStringValue("ORDCIAddr1", true),
                            Address2 = db.GetStringValue("ORDCIAddr2", true),
                            City = db.GetStringValue("ORDCICity", true),
                            Zip = db.GetStringValue("ORDCIZIP", true),
                            District = db.GetStringValue("ORDCIDistrict", true),
                            State = db.GetStringValue("ORDCIState", true),
                            Country = db.GetStringValue("ORDCICountry", true),
                        };
                    }
                }
            }

            return oneTimeCustomer;
        }
        /// <summary>
        /// Used by the PreferredWholesaler rule and read from the same sales-team data as bill-to
        /// and ship-to.
        /// </summary>
        private Customer GetPreferredWholesalerForCustomerST()
        {
            return GetOrderCustomerSTData().PreferredWholesaler;
        }

        /// <summary>
        /// Runs the custom SQL configured for customId and reads one integer from its configured
        /// field. That id is then looked up among all customers flagged as wholesaler, so an id
        /// that is not a wholesaler's gives no match from that collection. An empty field is looked
        /// up as 0.
        /// </summary>
        private Customer GetCustomDefaultWholesaler(string customId)
        {
            Customer wholesaler = null;
            XmlConfigurationSqlParameters? xmlConfigParams = _order.OrderConfigurationRepository.Value.GetCustomDefaultWholesaler(customId);
            if (xmlConfigParams != null) {
                var reultDataReader = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(xmlConfigParams.Value.SqlStatement);
                try {
                    if (reultDataReader != null) {
                        CustomerCollection customers = new CustomerCollection();
                        CustomerCollectionFilterBuilder filter = new CustomerCollectionFilterBuilder();
                        filter.FilterCustomersWhereCustomerIsWholesaler();
                        customers.LoadItems(filter);
                        int? customerResultId = reultDataReader.GetIntValue(xmlConfigParams.Value.SqlField);
                        wholesaler = customers.GetCustomerByInternalId(customerResultId ?? 0);
                    }
                }
                finally {
                    // The reader is disposed even if the lookup throws. The same pattern repeats
                    // in the other custom readers below.
                    if (reultDataReader != null)
                        ((IDisposable)reultDataReader).Dispose();
                }
            }
            return wholesaler;
        }

        /// <summary>
        /// Reads the configured field of the custom SQL result as text and parses it with the
        /// invariant culture. Only the date part is kept, so any time component is dropped. Text
        /// that fails to parse gives null, which makes the caller try the next delivery-date
        /// record.
        /// </summary>
        private DateTime? GetCustomDefaultDeliveryDate(string customId)
        {
            DateTime? deliveryDate = null;
            XmlConfigurationSqlParameters? xmlConfigParams = _order.OrderConfigurationRepository.Value.GetCustomDefaultDeliveryDate(customId);
            if (xmlConfigParams != null) {
                var reultDataReader = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(xmlConfigParams.Value.SqlStatement);
                try {
                    if (reultDataReader != null) {
                        var dateString = reultDataReader.GetStringValue(xmlConfigParams.Value.SqlField, true);
                        deliveryDate = DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result) ? result.Date : (DateTime?)null;                       
                    }
                }
                finally {
                    if (reultDataReader != null)
                        ((IDisposable)reultDataReader).Dispose();
                }
            }
            return deliveryDate;
        }

        /// <summary>
        /// Parses the field text with int.TryParse under the current culture and integer style. For
        /// example, "42" gives 42, while "42.0" or an empty field gives null.
        /// </summary>
        private int? GetCustomDefaultOrderHeaderOtherIntegerField(XmlConfigurationSqlParameters xmlConfigParams)
        {
            int? valueFromQuery = null;

            DbDataReaderRow resultDataReader = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(xmlConfigParams.SqlStatement);
            try {
                if (resultDataReader != null) {
                    valueFromQuery = int.TryParse(resultDataReader.GetStringValue(xmlConfigParams.SqlField, true), out int result) ? result : (int?)null;
                }
            }
            finally {
                if (resultDataReader != null)
                    ((IDisposable)resultDataReader).Dispose();
            }

            return valueFromQuery;
        }

        /// <summary>
        /// Parses with NumberStyles.Any and the invariant culture. For example, "1,234.50" gives
        /// 1234.50, because the comma is read as a group separator. Text that does not parse gives
        /// null.
        /// </summary>
        private decimal? GetCustomDefaultOrderHeaderOtherDecimalField(XmlConfigurationSqlParameters xmlConfigParams)
        {
            decimal? valueFromQuery = null;

            DbDataReaderRow resultDataReader = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(xmlConfigParams.SqlStatement);
            try {
                if (resultDataReader != null) {
                    valueFromQuery = decimal.TryParse(resultDataReader.GetStringValue(xmlConfigParams.SqlField, true), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result) ? result : (decimal?)null;
                }
            }
            finally {
                if (resultDataReader != null)
                    ((IDisposable)resultDataReader).Dispose();
            }

            return valueFromQuery;
        }

        /// <summary>
        /// Returns the field text as read, or null when the custom SQL yields no reader.
        /// </summary>
        private string GetCustomDefaultOrderHeaderOtherStringField(XmlConfigurationSqlParameters xmlConfigParams)
        {
            string valueFromQuery = null;

            DbDataReaderRow resultDataReader = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(xmlConfigParams.SqlStatement);
            try {
                if (resultDataReader != null) {
                    valueFromQuery = resultDataReader.GetStringValue(xmlConfigParams.SqlField, true);
                }
            }
            finally {
                if (resultDataReader != null)
                    ((IDisposable)resultDataReader).Dispose();
            }

            return valueFromQuery;
        }

        /// <summary>
        /// The field must parse as an integer before the draft's codelist collection is loaded. The
        /// collection is filled before it is searched for the item with that id. A non-numeric
        /// value gives null without loading the collection.
        /// </summary>
        private CodelistItem GetCustomDefaultOrderHeaderOtherCodelistField(XmlConfigurationSqlParameters xmlConfigParams, CodelistItemCollection codelistItemCollection)
        {
            CodelistItem codelistItem = null;

            DbDataReaderRow resultDataReader = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(xmlConfigParams.SqlStatement);
            try {
                if (resultDataReader != null && int.TryParse(resultDataReader.GetStringValue(xmlConfigParams.SqlField, true), out int result)) {
                    codelistItemCollection.LoadItems();
                    codelistItem = codelistItemCollection.GetCodelistItem(result);
                }
            }
            finally {
                if (resultDataReader != null)
                    ((IDisposable)resultDataReader).Dispose();
            }

            return codelistItem;
        }

        /// <summary>
        /// The customer's data for the order's sales team. It is fetched again on every call.
        /// </summary>
        private CustomerSTData GetOrderCustomerSTData()
        {
            return _order.Customer.GetSTData(_order.SalesTeam);
        }

        /// <summary>
        /// The default header-field configuration. Only its Id is used, to look up the custom field
        /// records.
        /// </summary>
        internal class OrderHeaderFieldParameters
        {
            internal string Id { get; set; }
        }

        /// <summary>
        /// Type is "BuiltInOrderRowTypes" or "CustomOrderRowTypes". Id is either "All" or a custom
        /// configuration key.
        /// </summary>
        internal struct AllowedOrderRowTypesParameters
        {
            internal string Type;
            internal string Id;
        }

        /// <summary>
        /// Selects a built-in or custom delivery-date rule. DaysFromNow and SkipDays stay as
        /// strings and are handed to the calculator only by the Basic rule.
        /// </summary>
        internal struct DefaultDeliveryDateParameters
        {
            internal string Type;
            internal string Id;
            internal string DaysFromNow;
            internal string SkipDays;
        }
        /// <summary>
        /// Type chooses between built-in and custom wholesaler rules. Id names the built-in rule or
        /// the custom configuration key.
        /// </summary>
        internal struct DefaultWholesalerParameters
        {
            internal string Type;
            internal string Id;
        }
    }
}
