using System;

using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Invoices
{
    /// <summary>
    /// Represents a invoice.
    /// </summary>
    public class Invoice
    {
        /// <summary>
        /// The left outer joins keep the invoice row even when it has no extension, payment term or
        /// related order, so those columns come back null. The join on OrderRelatedInvoices can
        /// match several rows, and "limit 1" keeps only the first.
        /// </summary>
        private const string TidSqlStatement = @"
         select Order_tab.ORD_TID as InvoiceInternalId,
                Order_tab.ORD_InvoiceID as InvoiceNumber,
                Order_tab.ORD_TotalD as TotalValue,
                Order_tab.ORD_Total as TotalValueWithoutVAT,
                Order_tab.ORD_TotalR as TotalValueWithoutDiscountsAndVAT,
                Order_tab.CUS_ID as CustomerInternalId,
                Order_tab.USR_ID as UserInternalId,
                Order_tab.DST_ID as WholesalerInternalId,
                Order_tab.ST_ID as SalesTeamId,
                Order_tab.ORD_LastChange as Date,
                Order_tab.ORD_TotalWeight as TotalWeight,
                Order_tab.ORD_DeliveryDate as DueDate,
                Order_tab.ORD_CL1 as Codelist1,
                Order_tab.ORD_CL2 as Codelist2,
                Order_tab.ORD_CL3 as Codelist3,
                Order_tab.ORD_CL4 as Codelist4,
                Order_tab.ORD_CL5 as Codelist5,
                Order_tab.ORD_CL6 as Codelist6,
                Order_tabExt.ORDE_TReserved as OrdTextField,
                Order_tabExt.ORDE_LReserved as OrdIntegerField,
                Order_tabExt.ORDE_NReserved as OrdDecimalField,
                Order_tabPaymentTerm.ORD_TID as PaymentTermInternalId,
                OrderRelatedInvoices.ORI_OrderInternalID as FinalOrderId
          from Order_tab
             left outer join Order_tabExt
                on Order_tabExt.ORD_TID = Order_tab.ORD_TID
               left outer join OrderRelatedInvoices
                 on OrderRelatedInvoices.ORI_InvoiceID = Order_tab.ORD_InvoiceID
             left outer join Order_tabPaymentTerm
                on Order_tabPaymentTerm.ORD_TID = Order_tab.ORD_TID
          where Order_tab.ORD_TID = @invoiceInternalId limit 1 ";

        /// <summary>
        /// Only the items are readonly, because they are built in the constructor; the other lazies
        /// are assigned in FillFieldsFromDataReader.
        /// </summary>
        private readonly Lazy<InvoiceItemCollection> _invoiceItems;
        private Lazy<Customer> _customer;
        private Lazy<User> _user;
        private Lazy<Customer> _wholesaler;
        private Lazy<FinalOrder> _finalOrder;
        private Lazy<VatRateCollection> _vatRates;
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
        private Lazy<PaymentTerm> _paymentTerm;
        private Lazy<SalesTeam> _salesTeam;

        /// <exception cref="RecordNotFoundException"/>
        internal Invoice(int invoiceInternalId)
        {
            // The reader is disposed before the lazies below are created, so every value the
            // lazies need is copied into locals or properties first.
            using (var tidReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                TidSqlStatement, true, new DbIntParameter("invoiceInternalId", invoiceInternalId)))
            {
                // No row for this identifier means the invoice does not exist.
                if (tidReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(tidReader);
            }

            // The items and VAT rates are built after the fill, because they read
            // InvoiceInternalId, which is set only there.
            _invoiceItems = new Lazy<InvoiceItemCollection>(() => new InvoiceItemCollection(this));
            _vatRates = new Lazy<VatRateCollection>(() => new VatRateCollection(InvoiceInternalId));
        }

        /// <summary>
        /// Gets a value that represents the internal identifier of this invoice.
        /// </summary>
        public int InvoiceInternalId { get; internal set; }

        /// <summary>
        /// Gets a value that represents the invoice number of this invoice.
        /// </summary>
        public string InvoiceNumber { get; internal set; }

        /// <summary>
        /// Gets a value that represents the total value of this invoice.
        /// </summary>
        public decimal TotalValue { get; internal set; }

        /// <summary>
        /// Gets a value that represents the total value without VAT of this invoice.
        /// </summary>
        public decimal TotalValueWithoutVAT { get; internal set; }

        /// <summary>
        /// Gets a value that represents the total value without discounts and VAT of this invoice.
        /// </summary>
        public decimal TotalValueWithoutDiscountsAndVAT { get; internal set; }

        /// <summary>
        /// Gets the customer of this invoice.
        /// </summary>
        public Customer Customer => _customer.Value;

        /// <summary>
        /// Gets the wholesaler of this invoice; <c>null</c> if not applicable.
        /// </summary>
        public Customer Wholesaler => _wholesaler.Value;

        /// <summary>
        /// Gets the sales team of this invoice.
        /// </summary>
        public SalesTeam SalesTeam => _salesTeam.Value;

        /// <summary>
        /// Gets the user that created this invoice.
        /// </summary>
        public User User => _user.Value;

        /// <summary>
        /// Gets a value that represents the date of creation of this invoice.
        /// </summary>
        public DateTime Date { get; internal set; }

        /// <summary>
        /// Gets a value that the items of this invoice.
        /// </summary>
        public InvoiceItemCollection InvoiceItems => _invoiceItems.Value;

        /// <summary>
        /// Gets a value that represents the VAT rates of this invoice.
        /// </summary>
        public VatRateCollection VatRates => _vatRates.Value;

        /// <summary>
        /// Gets a value that represents the total weight of this invoice; <c>null</c> when not specified.
        /// </summary>
        public decimal? GrossWeight { get; internal set; }

        /// <summary>
        /// Gets a value that represents the due date of this invoice.
        /// </summary>
        public DateTime DueDate { get; internal set; }

        /// <summary>
        /// Gets the final order related to this invoice.
        /// </summary>
        public FinalOrder Order => _finalOrder.Value;

        /// <summary>
        /// Gets the payment term related to this invoice.
        /// </summary>
        public PaymentTerm PaymentTerm => _paymentTerm.Value;

        /// <summary>
        /// Gets the value of the 1st codelist item related to this invoice.
        /// </summary>
        public CodelistItem Codelist1Value => _codelist1Value.Value;

        /// <summary>
        /// Gets the value of the 2nd codelist item related to this invoice.
        /// </summary>
        public CodelistItem Codelist2Value => _codelist2Value.Value;

        /// <summary>
        /// Gets the value of the 3rd codelist item related to this invoice.
        /// </summary>
        public CodelistItem Codelist3Value => _codelist3Value.Value;

        /// <summary>
        /// Gets the value of the 4th codelist item related to this invoice.
        /// </summary>
        public CodelistItem Codelist4Value => _codelist4Value.Value;

        /// <summary>
        /// Gets the value of the 5th codelist item related to this invoice.
        /// </summary>
        public CodelistItem Codelist5Value => _codelist5Value.Value;

        /// <summary>
        /// Gets the value of the 6th codelist item related to this invoice.
        /// </summary>
        public CodelistItem Codelist6Value => _codelist6Value.Value;

        /// <summary>
        /// Gets a value that represents the text of the extension field of this invoice.
        /// </summary>
        public string TextField { get; private set; }

        /// <summary>
        /// Gets a value that represents the integer of the extension field of this invoice.
        /// </summary>
        public int? IntegerField { get; private set; }

        /// <summary>
        /// Gets a value that represents the decimal of the extension field of this invoice.
        /// </summary>
        public decimal? DecimalField { get; private set; }

        /// <summary>
        /// Gets the label of the codelist 1 in the application.
        /// </summary>
        public static string Codelist1Label =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCodelist1);

        /// <summary>
        /// Gets the label of the codelist 2 in the application.
        /// </summary>
        public static string Codelist2Label =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCodelist2);

        /// <summary>
        /// Gets the label of the codelist 3 in the application.
        /// </summary>
        public static string Codelist3Label =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCodelist3);

        /// <summary>
        /// Gets the label of the codelist 4 in the application.
        /// </summary>
        public static string Codelist4Label =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCodelist4);

        /// <summary>
        /// Gets the label of the codelist 5 in the application.
        /// </summary>
        public static string Codelist5Label =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCodelist5);

        /// <summary>
        /// Gets the label of the codelist 6 in the application.
        /// </summary>
        public static string Codelist6Label =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCodelist6);

        /// <summary>
        /// Gets the label of the invoice text field in the application.
        /// </summary>
        public static string TextFieldLabel =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCustomText);

        /// <summary>
        /// Gets the label of the invoice integer field in the application.
        /// </summary>
        public static string IntegerFieldLabel =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCustomInteger);

        /// <summary>
        /// Gets the label of the invoice decimal field in the application.
        /// </summary>
        public static string DecimalFieldLabel =>
            CustomLabelLoader.GetLabel(CustomLabel.InvoiceCustomDecimal);

        private void FillFieldsFromDataReader(DbDataReaderRow dataReader)
        {
            // A null column becomes 0 here. The same holds for the totals and the dates, which
            // fall back to DateTime.MinValue.
            InvoiceInternalId = dataReader.GetIntValue("InvoiceInternalId").GetValueOrDefault();
            InvoiceNumber = dataReader.GetStringValue("InvoiceNumber", true);
            GrossWeight = dataReader.GetDecimalValue("TotalWeight");
            TotalValue = dataReader.GetDecimalValue("TotalValue").GetValueOrDefault();
            TotalValueWithoutVAT = dataReader.GetDecimalValue("TotalValueWithoutVAT").GetValueOrDefault();
            TotalValueWithoutDiscountsAndVAT =
                dataReader.GetDecimalValue("TotalValueWithoutDiscountsAndVAT").GetValueOrDefault();
            Date = dataReader.GetDateTimeValue("Date").GetValueOrDefault();
            DueDate = dataReader.GetDateTimeValue("DueDate").GetValueOrDefault();

            // A null customer becomes id 0, and the lazy still builds a Customer with id 0 instead
            // of returning null.
            int customerId = dataReader.GetIntValue("CustomerInternalId").GetValueOrDefault();
            _customer = new Lazy<Customer>(() => new Customer(customerId));

            // Each codelist id is captured before the reader is disposed. A null id gives a null
            // item and no lookup is made.
            var codelist1 = dataReader.GetIntValue("Codelist1");
            var codelist2 = dataReader.GetIntValue("Codelist2");
            var codelist3 = dataReader.GetIntValue("Codelist3");
            var codelist4 = dataReader.GetIntValue("Codelist4");
            var codelist5 = dataReader.GetIntValue("Codelist5");
            var codelist6 = dataReader.GetIntValue("Codelist6");
            _codelist1Value = new Lazy<CodelistItem>(
                                  () => codelist1 == null ?
                                      null : CodelistItemCollection.GetCodelistItem(CodelistItemId.InvoiceCodelist1, codelist1.Value));
            _codelist2Value = new Lazy<CodelistItem>(
                                  () => codelist2 == null ?
                                      null : CodelistItemCollection.GetCodelistItem(CodelistItemId.InvoiceCodelist2, codelist2.Value));
            _codelist3Value = new Lazy<CodelistItem>(
                                  () => codelist3 == null ?
                                      null : CodelistItemCollection.GetCodelistItem(CodelistItemId.InvoiceCodelist3, codelist3.Value));
            _codelist4Value = new Lazy<CodelistItem>(
                                  () => codelist4 == null ?
                                      null : CodelistItemCollection.GetCodelistItem(CodelistItemId.InvoiceCodelist4, codelist4.Value));
            _codelist5Value = new Lazy<CodelistItem>(
                                  () => codelist5 == null ?
                                      null : CodelistItemCollection.GetCodelistItem(CodelistItemId.InvoiceCodelist5, codelist5.Value));
            _codelist6Value = new Lazy<CodelistItem>(
                                  () => codelist6 == null ?
                                      null : CodelistItemCollection.GetCodelistItem(CodelistItemId.InvoiceCodelist6, codelist6.Value));
            TextField = dataReader.GetStringValue("OrdTextField", true);
            IntegerField = dataReader.GetIntValue("OrdIntegerField");
            DecimalField = dataReader.GetDecimalValue("OrdDecimalField");

            var userId = dataReader.GetIntValue("UserInternalId");
            // Unlike the customer, a null user id gives a null User.
            _user = new Lazy<User>(() => userId == null ? null : new User(userId.Value));

            // A null wholesaler id gives a null Customer, so Wholesaler is null when none is set.
            var wholesalerId = dataReader.GetIntValue("WholesalerInternalId");
            _wholesaler = new Lazy<Customer>(() => wholesalerId == null ? null : new Customer(wholesalerId.Value));

            var salesTeamId = dataReader.GetIntValue("SalesTeamId");
            _salesTeam = new Lazy<SalesTeam>(() => salesTeamId == null ? null : new SalesTeam(salesTeamId.Value));

            var finalOrderId = dataReader.GetIntValue("FinalOrderId");
            // When there is no related order, the null is chosen here rather than inside the
            // lambda; either way Order yields null.
            _finalOrder = finalOrderId == null
                              ? new Lazy<FinalOrder>(() => null)
                              : new Lazy<FinalOrder>(() => new FinalOrder(finalOrderId.Value, false));
            var paymentTermInternalId = dataReader.GetIntValue("PaymentTermInternalId");
            // The nullable id is passed to PaymentTerm as it stands.
            _paymentTerm = new Lazy<PaymentTerm>(() => paymentTermInternalId == null ? null : new PaymentTerm(paymentTermInternalId));
        }
    }
}
