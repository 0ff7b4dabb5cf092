using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Documents.Invoices;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    /// <summary>
    /// Represents an open item in Logistea ERP5 database.
    /// </summary>
    public class OpenItem
    {
        /// <summary>
        /// Loads a single Receivables row by internal ID. The customer and user are used only for
        /// the lazily built configuration repository.
        /// </summary>
        internal OpenItem(int openItemInternalId, User user, Customer customer)
        {
            var database = DatabaseContext.Current.Database;
            // The repository is built only when the configuration XML is first read, so loading an
            // open item does not touch the configuration.
            ReceivablePaymentConfigurationRepository = new Lazy<ReceivablePaymentConfigurationRepository>(() =>
            {
                return new ReceivablePaymentConfigurationRepository(customer, user, this);
            });
            // The type values are trimmed strings that choose which Order_tab rows count as orders
            // and which count as invoices in the joins below.
            using (var dataReaderRow = database.ExecuteQueryTopOne(OpenItemStatement, true,
                new DbIntParameter("@rcvId", openItemInternalId),
                new DbStringParameter("@orderIntType", "Order", trim: true),
                new DbStringParameter("@replenishmentOrderIntType", "ReplenishmentOrder", trim: true),
                new DbStringParameter("@invoiceIntType", "InvoiceWithDelivery", trim: true)))
            {
                // No row means the ID does not exist; a RecordNotFoundException is thrown instead
                // of returning a half-filled object.
                if (dataReaderRow == null)
                    throw new Infrastructure.RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Internal ID of the open item.
        /// </summary>
        public int OpenItemInternalId { get; internal set; }

        /// <summary>
        /// ID of the open item.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Overall sum of the open item.
        /// </summary>
        public decimal SumOverall { get; internal set; }

        /// <summary>
        /// Paid sum of the open item.
        /// </summary>
        public decimal SumPaid { get; internal set; }

        /// <summary>
        /// Type of the open item.
        /// </summary>
        public OpenItemType Type
        {
            get 
            {
                // The type is worked out from the sign of SumOverall, not read from a column. For
                // example, -50 gives Credit, while 0 and 120 give Receivable.
                OpenItemType type = OpenItemType.Receivable;

                if (SumOverall < 0)
                    type = OpenItemType.Credit;

                return type;
            }
        }

        /// <summary>
        /// Issued date of the open item.
        /// </summary>
        public DateTime IssuedDate { get; internal set; }

        /// <summary>
        /// Due date of the open item.
        /// </summary>
        public DateTime DueDate { get; internal set; }

        /// <summary>
        /// Last payment date of the open item.
        /// </summary>
        public DateTime? LastPaymentDate { get; internal set; }

        /// <summary>
        /// Order number of the open item.
        /// </summary>
        public string OrderNumber { get; internal set; }

        /// <summary>
        /// Delivery date of the open item's order.
        /// </summary>
        public DateTime? OrderDeliveryDate{ get; internal set; }

        /// <summary>
        /// Bill date of the open item's order.
        /// </summary>
        public DateTime? OrderBillDate { get; internal set; }

        /// <summary>
        /// User name of the user who created the open item's order.
        /// </summary>
        public string OrderUserName { get; internal set; }

        /// <summary>
        /// Invoice number of the open item.
        /// </summary>
        public string InvoiceNumber { get; internal set; }

        /// <summary>
        /// Collection of original payments of the open item.
        /// </summary>
        public HistoricalReceivablePaymentCollection HistoricalReceivablePayments
        {
            get
            {
                // A new collection is built on every read, so repeated reads do not share loaded
                // state.
                return new HistoricalReceivablePaymentCollection(this);
            }
        }

        /// <summary>
        /// Order of the open item.
        /// </summary>
        public FinalOrder Order
        {
            get
            {
                // Null when the open item has no matching order row with an order or
                // replenishment-order type.
                return _order.Value;
            }
        }

        /// <summary>
        /// Invoice of the open item.
        /// </summary>
        public Invoice Invoice
        {
            get
            {
                // Null when no invoice row with a matching invoice ID and type exists.
                return _invoice.Value;
            }
        }

        /// <summary>
        /// Label of the codelist 1 of the open item.
        /// </summary>
        public static string Codelist1Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCodelist1); }
        }

        /// <summary>
        /// Value of the codelist 1 of the open item.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value.Value; }
        }

        /// <summary>
        /// Shared by all instances and loaded once, on first access, for the life of the process.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _codelist1Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.OpenItemCodelist1);
        });

        /// <summary>
        /// List of possible values for the codelist 1.
        /// </summary>
        public static CodelistItemCollection Codelist1PossibleValues
        {
            get { return _codelist1Collection.Value; }
        }

        /// <summary>
        /// Label of the codelist 2 of the open item.
        /// </summary>
        public static string Codelist2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCodelist2); }
        }

        /// <summary>
        /// Value of the codelist 2 of the open item.
        /// </summary>
        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _codelist2Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.OpenItemCodelist2);
        });

        /// <summary>
        /// List of possible values for the codelist 2.
        /// </summary>
        public static CodelistItemCollection Codelist2PossibleValues
        {
            get { return _codelist2Collection.Value; }
        }

        /// <summary>
        /// Label of the codelist 3 of the open item.
        /// </summary>
        public static string Codelist3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCodelist3); }
        }

        /// <summary>
        /// Value of the codelist 3 of the open item.
        /// </summary>
        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _codelist3Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.OpenItemCodelist3);
        });

        /// <summary>
        /// List of possible values for the codelist 3.
        /// </summary>
        public static CodelistItemCollection Codelist3PossibleValues
        {
            get { return _codelist3Collection.Value; }
        }

        /// <summary>
        /// Label of the codelist 4 of the open item.
        /// </summary>
        public static string Codelist4Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCodelist4); }
        }

        /// <summary>
        /// Value of the codelist 4 of the open item.
        /// </summary>
        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _codelist4Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.OpenItemCodelist4);
        });

        /// <summary>
        /// List of possible values for the codelist 4.
        /// </summary>
        public static CodelistItemCollection Codelist4PossibleValues
        {
            get { return _codelist4Collection.Value; }
        }

        /// <summary>
        /// Label of the codelist 5 of the open item.
        /// </summary>
        public static string Codelist5Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCodelist5); }
        }

        /// <summary>
        /// Value of the codelist 5 of the open item.
        /// </summary>
        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _codelist5Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.OpenItemCodelist5);
        });

        /// <summary>
        /// List of possible values for the codelist 5.
        /// </summary>
        public static CodelistItemCollection Codelist5PossibleValues
        {
            get { return _codelist5Collection.Value; }
        }

        /// <summary>
        /// Label of the codelist 6 of the open item.
        /// </summary>
        public static string Codelist6Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCodelist6); }
        }

        /// <summary>
        /// Value of the codelist 6 of the open item.
        /// </summary>
        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value.Value; }
        }

        private static readonly Lazy<CodelistItemCollection> _codelist6Collection = new Lazy<CodelistItemCollection>(() =>
        {
            return new CodelistItemCollection(CodelistItemId.OpenItemCodelist6);
        });

        /// <summary>
        /// List of possible values for the codelist 6.
        /// </summary>
        public static CodelistItemCollection Codelist6PossibleValues
        {
            get { return _codelist6Collection.Value; }
        }


        /// <summary>
        /// String value of a custom field of the open item.
        /// </summary>
        public string TextField { get; internal set; }

        /// <summary>
        /// Label of the custom field TextField.
        /// </summary>
        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCustomText); }
        }

        /// <summary>
        /// Decimal value of a custom field of the open item.
        /// </summary>
        public decimal? DecimalField { get; internal set; }

        /// <summary>
        /// Label of the custom field DecimalField.
        /// </summary>
        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCustomDecimal); }
        }

        /// <summary>
        /// Integer value of a custom field of the open item.
        /// </summary>
        public int? IntegerField { get; internal set; }

        /// <summary>
        /// Label of the custom field IntegerField.
        /// </summary>
        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OpenItemCustomInteger); }
        }

        /// <summary>
        /// Payer ot the open item.
        /// </summary>
        public Customer Payer
        {
            get { return _payer.Value; }
        }

        /// <summary>
        /// Internal ID of the payer of the open item.
        /// </summary>
        public int? PayerInternalId { get; private set; }

        /// <summary>
        /// Customer of the open item.
        /// </summary>
        public Customer Customer
        {
            get { return _customer.Value; }
        }

        /// <summary>
        /// Internal ID of the customer of the open item.
        /// </summary>
        public int CustomerInternalId { get; private set; }

        /// <summary>
        /// Note for the open item.
        /// </summary>
        public string Note { get; internal set; }

        /// <summary>
        /// Configuration (xml) of the surrounding open item.
        /// </summary>
        public string ActualConfigurationXml
        {
            get { 
                // Reading this builds the configuration repository on first access.
                return ReceivablePaymentConfigurationRepository.Value.ConfigurationXml; 
            }
        }

        /// <summary>
        /// Default configuration (xml) of the surrounding open item.
        /// </summary>
        public string DefaultConfigurationXml
        {
            get { return ReceivablePaymentConfigurationRepository.Value.DefaultConfigurationXml; }
        }

        /// <summary>
        /// Transaction number of the open item.
        /// </summary>
        public string TransactionNumber { get; private set; }

        /// <summary>
        /// Gets custom extensions for the open item.
        /// </summary>
        public CustomReceivablePaymentExtensions GetCustomReceivablePaymentExtensions()
        {
            return new CustomReceivablePaymentExtensions(this);
        }

        internal Lazy<ReceivablePaymentConfigurationRepository> ReceivablePaymentConfigurationRepository { get; private set; }

        /// <summary>
        /// Fills the fields of this open item from the provided database data reader.
        /// </summary>
        /// <param name="dataReaderRow">Database data reader from which to read the data.</param>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Non-nullable columns fall back to defaults when the value is null: 0 for IDs and
            // sums, DateTime.MinValue for dates.
            OpenItemInternalId = dataReaderRow.GetIntValue("OpenItemInternalId").GetValueOrDefault();
            Id = dataReaderRow.GetStringValue("Id", trim: true);
            SumOverall = dataReaderRow.GetDecimalValue("SumOverall").GetValueOrDefault();
            SumPaid = dataReaderRow.GetDecimalValue("SumPaid").GetValueOrDefault();
            IssuedDate = dataReaderRow.GetDateTimeValue("IssuedDate").GetValueOrDefault();
            OrderDeliveryDate = dataReaderRow.GetDateTimeValue("OrderDeliveryDate");
            OrderBillDate = dataReaderRow.GetDateTimeValue("OrderBillDate");
            OrderUserName = dataReaderRow.GetStringValue("OrderUserName", trim: true);
            DueDate = dataReaderRow.GetDateTimeValue("DueDate").GetValueOrDefault();
            LastPaymentDate = dataReaderRow.GetDateTimeValue("LastPaymentDate");
            TextField = dataReaderRow.GetStringValue("TextField", trim: true);
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            OrderNumber = dataReaderRow.GetStringValue("OrderNumber", trim: true);
            InvoiceNumber = dataReaderRow.GetStringValue("InvoiceNumber", trim: true);
            Note = dataReaderRow.GetStringValue("Note", trim: true);
            TransactionNumber = dataReaderRow.GetStringValue("TransactionNumber", trim: true);

            // A null customer ID becomes 0, which the Customer getter then resolves through
            // CheckIfExists.
            CustomerInternalId = dataReaderRow.GetIntValue("CustomerId").GetValueOrDefault();

            int? invoiceInternalId = dataReaderRow.GetIntValue("InvoiceInternalId");
            int? orderInternalId = dataReaderRow.GetIntValue("OrderInternalId");
            // PayerInternalId is the raw RCV_PayerID. PayerId is set only when that customer row
            // exists, through the left join.
            PayerInternalId = dataReaderRow.GetIntValue("PayerInternalId");
            int? payerId = dataReaderRow.GetIntValue("PayerId");
            int? codelist1 = dataReaderRow.GetIntValue("Codelist1");
            int? codelist2 = dataReaderRow.GetIntValue("Codelist2");
            int? codelist3 = dataReaderRow.GetIntValue("Codelist3");
            int? codelist4 = dataReaderRow.GetIntValue("Codelist4");
            int? codelist5 = dataReaderRow.GetIntValue("Codelist5");
            int? codelist6 = dataReaderRow.GetIntValue("Codelist6");
            // Returns null rather than throwing when the customer record no longer exists.
            _customer = new Lazy<Customer>(() =>
            {
                if (!Customer.CheckIfExists(CustomerInternalId))
                    return null;

                return new Customer(CustomerInternalId);
            });

            // Uses the joined PayerId, so a payer ID pointing to a deleted customer gives null
            // instead of a failed load.
            _payer = new Lazy<Customer>(() =>
            {
                if (!payerId.HasValue)
                    return null;
                return new Customer(payerId.Value);
            });

            _order = new Lazy<FinalOrder>(() =>
            {
                if (!orderInternalId.HasValue)
                    return null;
                // The values below are captured in closures, so nothing is loaded until the
                // matching property is first read.
                return new FinalOrder(orderInternalId.Value, true);
            });

            _invoice = new Lazy<Invoice>(() =>
            {
                if (!invoiceInternalId.HasValue)
                    return null;
                return new Invoice(invoiceInternalId.Value);
            });

            _codelist1Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist1.HasValue)
                    return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OpenItemCodelist1, codelist1.Value);
            });

            _codelist2Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist2.HasValue)
                    return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OpenItemCodelist2, codelist2.Value);
            });

            _codelist3Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist3.HasValue)
                    return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OpenItemCodelist3, codelist3.Value);
            });

            _codelist4Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist4.HasValue)
                    return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OpenItemCodelist4, codelist4.Value);
            });

            _codelist5Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist5.HasValue)
                    return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OpenItemCodelist5, codelist5.Value);
            });

            _codelist6Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist6.HasValue)
                    return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OpenItemCodelist6, codelist6.Value);
            });
        }

        private Lazy<Customer> _customer;
        private Lazy<Customer> _payer;
        private Lazy<FinalOrder> _order;
        private Lazy<Invoice> _invoice;
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;


        /// <summary>
        /// If several Order_tab rows match an order or invoice number, the joins multiply rows;
        /// ExecuteQueryTopOne keeps only the first.
        /// </summary>
        private const string OpenItemStatement = @"
         select Receivables.RCV_ID as OpenItemInternalId,
                Receivables.RCV_RealID as Id,
                Receivables.RCV_Sum as SumOverall,
                Receivables.RCV_SumP as SumPaid,
                Receivables.RCV_Issued as IssuedDate,
                Receivables.RCV_Due as DueDate,
                Receivables.RCV_Paid as LastPaymentDate,
                Receivables.RCV_OrdDelDate as OrderDeliveryDate,
                Receivables.RCV_OrdBillDate as OrderBillDate,
                Receivables.RCV_OrdUsrName as OrderUserName,
                Receivables.RCV_CL1 as Codelist1,
                Receivables.RCV_CL2 as Codelist2,
                Receivables.RCV_CL3 as Codelist3,
                Receivables.RCV_CL4 as Codelist4,
                Receivables.RCV_CL5 as Codelist5,
                Receivables.RCV_CL6 as Codelist6,
                Receivables.RCV_TReserved as TextField,
                Receivables.RCV_LReserved as IntegerField,
                Receivables.RCV_NReserved as DecimalField,
                Receivables.RCV_CusID as CustomerId,
                Receivables.RCV_PayerID as PayerInternalId,
                Payer.CUS_ID as PayerId,
                Receivables.RCV_Note as Note,
                InvoicesTid.Ord_Tid as InvoiceInternalId,
                Receivables.RCV_OrderID as OrderNumber,
                Orders.Ord_tid as OrderInternalId,
                Receivables.RCV_InvoiceID as InvoiceNumber,
                Receivables.RCV_TransactionID as TransactionNumber
         from Receivables
         left join Order_tab as Orders
              on Orders.ORD_OrderID = Receivables.RCV_OrderID
              and (Orders.Ord_IntType = @orderIntType
                   or Orders.Ord_IntType = @replenishmentOrderIntType)
         left join Order_tab as InvoicesTid
              on InvoicesTid.Ord_InvoiceId = Receivables.RCV_InvoiceID
              and InvoicesTid.Ord_IntType in (@invoiceIntType)  
         left join Customer as Payer
              on Payer.Cus_id = Receivables.RCV_PayerID
         where Receivables.RCV_ID = @rcvId";
    }

}
