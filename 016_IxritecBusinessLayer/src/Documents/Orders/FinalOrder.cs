/*
 * Loads one saved order by internal id and exposes it as a mostly read-only object. A single query
 * reads the order row together with its extension, payment-term, approval and log data.
 * FillFieldsFromDataReader copies scalar columns into properties and turns foreign-key ids into
 * Lazy values, which fetch customers, codelist items, users and similar data only on first access.
 * Items, VAT rates, approval users, invoices and the commitment also load on demand. A few
 * extension fields become writable only after Edit sets _openEdit, and each setter writes straight
 * to the temporary-order repository; Save and Print also need Edit first. Cancelling, copying and
 * reopening as an OrderDraft are passed to repositories, behind status and per-user checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Invoices;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Documents.Orders
{
  public class FinalOrder : Order
  {
    /// <summary>
    /// Reads the commitment status string for one order; the Commitment property compares the
    /// result with "Created" and "Settled".
    /// </summary>
    public const string CommitmentStatusStatement =
    @"
         select COM_Status
         from Commitment
         where Order_ORD_TID = @ordTid";
    /// <summary>
    /// Single-row query for one order. TotalNettoWeight sums quantity times the package unit's net
    /// weight; a missing weight counts as 0, and rows with no matching ProdPackU row drop out of
    /// the join. So 2 units at 1.5 plus 4 units with no weight give 3.0. TotalNumberOfEaches sums
    /// quantity times units per pack, so 2 packs of 12 plus 5 singles give 29. Dates and the
    /// cancellation reason come from log entries with the matching status parameter, newest first.
    /// Left joins leave extension, payment-term and approval columns null when those rows are
    /// absent.
    /// </summary>
    private const string TidOrderStatement =
    @"
         select Order_tab.ORD_TID as OrderInternalId,
                Order_tab.ORD_RealID as ExternalId,
                Order_tab.ORD_OrderID as OrderNumber,
                Order_tab.ORD_StornoID as CancelationNumber,
                Order_tab.ORD_TotalWeight as TotalWeight,
                (select sum(OrderRow.ORDR_QTY * coalesce(ProdPackU.PPU_NWeight,0))
                   from OrderRow
                        join ProdPackU
                          on ProdPackU.PRD_ID = OrderRow.PRD_ID
                         and ProdPackU.PPU_Name = OrderRow.ORDR_Unit
                  where OrderRow.ORD_TID = Order_tab.ORD_TID) as TotalNettoWeight,
                Order_tab.ORD_TotalVolume as TotalVolume,
                Order_tab.ORD_TotalD as TotalValue,  
                Order_tab.ORD_Total as TotalValueWithoutVAT,
                Order_tab.ORD_TotalR as TotalValueWithoutDiscountsAndVAT,
                (select sum(OrderRow.ORDR_QTY * OrderRow.ORDR_UNITQTY)
                   from OrderRow
                  where OrderRow.ORD_TID = Order_tab.ORD_TID) as TotalNumberOfEaches,
                Order_tab.ORD_Status as OrdStatus,
                Order_tab.ORD_Type as OrdType,
                Order_tab.ORD_BillTo_ID as OrdBillTo,
                Order_tab.ORD_ShipTo_ID as OrdShipTo,
                Order_tab.ORD_Payer_ID as OrdPayer,
                Order_tab.ORD_TemplateInternalID as TemplateInternalId,
                Order_tab.ORD_DeliveryDate as DeliveryDate,
                Order_tab.ORD_Delivery as DeliveryRemark,
                Order_tab.ORD_CL1 as Codelist1,
                Order_tab.ORD_CL2 as Codelist2,
                Order_tab.ORD_CL3 as Codelist3,
                Order_tab.ORD_CL4 as Codelist4,
                Order_tab.ORD_CL5 as Codelist5,
                Order_tab.ORD_CL6 as Codelist6,
                Order_tabExt.ORDE_Identifier as OrdIdentifier,
                Order_tabExt.ORDE_PONumber as OrdOrderPONumber,
                Order_tabExt.ORDE_TReserved as OrdTextField,
                Order_tabExt.ORDE_LReserved as OrdIntegerField,
                Order_tabExt.ORDE_NReserved as OrdDecimalField,
                Order_tabExt.ORDE_ShippingCarrier as OrdShippingCarrier,
                Order_tabExt.ORDE_TrackingCode as OrdTrackingCode,
                Order_tabExt.ORDE_TrackingLink as OrdTrackingLink,
                Order_tabExt.ORDE_Note as OrdNote,
                Order_tab.APP_ID as ActivityId,
                Order_tab.USR_ID as UserId,
                Order_tab.CUS_ID as CustomerId,
                Order_tab.DST_ID as WholesalerId,
                Order_tab.ST_ID as SalesTeamId,
                (select Order_tabLog_C.ORDL_Date
                   from Order_tabLog as Order_tabLog_C
                  where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_C.ORDL_Status = @statusCreated
                  order by Order_tabLog_C.ORDL_Date desc
                ) as CreatedDate,
                (select Order_tabLog_A.ORDL_Date
                   from Order_tabLog as Order_tabLog_A
                  where Order_tabLog_A.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_A.ORDL_Status = @statusAccepted
                  order by Order_tabLog_A.ORDL_Date desc
                ) as AcceptedDate,
                (select Order_tabLog_Y.ORDL_Date
                   from Order_tabLog as Order_tabLog_Y
                  where Order_tabLog_Y.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_Y.ORDL_Status = @statusDelivered
                  order by Order_tabLog_Y.ORDL_Date desc
                ) as DeliveredDate,
                (select Order_tabLog_S.ORDL_Date
                   from Order_tabLog as Order_tabLog_S
                  where Order_tabLog_S.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_S.ORDL_Status = @statusCancelled
                  order by Order_tabLog_S.ORDL_Date desc
                ) as CancelledDate,
                (select Order_tabLog_X.ORDL_Signature
                   from Order_tabLog as Order_tabLog_X
                  where Order_tabLog_X.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_X.ORDL_Signature is not null
                    and Order_tabLog_X.ORDL_Date >= (select Order_tabLog_Y.ORDL_Date 
                                                      from Order_tabLog as Order_tabLog_Y
                                                     where Order_tabLog_Y.ORDL_Status = @statusCreated
                                                       and Order_tabLog_Y.ORD_TID = Order_tab.ORD_TID
                                                     order by Order_tabLog_Y.ORDL_Date desc
                                                      limit 1)
                  order by Order_tabLog_X.ORDL_Date desc
                  limit 1
                ) as Signature,
                Order_tab.ORD_LastChange as SavedAsFinalDate,
                Order_tab.ORD_CostCenter as CostCenter,
                Order_tab.ORD_ExternalyPriced as ExternalyPriced,
                Order_tabPaymentTerm.ORD_TID as OrderPaymentTermInternalId,
                ApprovalItem.AI_ApprovalStatus as ApprovalStatus,
                ApprovalItem.AI_RejectionReason as RejectionReason,
                Order_tab.TRIP_ID as TripId,
                (select Order_tabLog_S.ORDL_Reason
                   from Order_tabLog as Order_tabLog_S
                  where Order_tabLog_S.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog_S.ORDL_Status = @statusCancelled
                  order by Order_tabLog_S.ORDL_Date desc
                ) as CancellationReason
         from Order_tab
         left outer join Order_tabExt
           on Order_tabExt.ORD_TID = Order_tab.ORD_TID
         left outer join Order_tabPaymentTerm
           on Order_tabPaymentTerm.ORD_TID = Order_tab.ORD_TID
         left outer join ApprovalItem
           on ApprovalItem.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @ordTid";

    /// <summary>
    /// Built on first OrderItems access; captures the onlyOrderedItem flag given to the
    /// constructor.
    /// </summary>
    private readonly Lazy<ReadOnlyOrderItemCollection> _readOnlyOrderRowCollection;
    /// <summary>
    /// Repositories are wrapped in Lazy, so each is constructed only when a copy, save, print or
    /// cancel path needs it.
    /// </summary>
    private readonly Lazy<CopyOrderRepository> _copyOrderRepository;
    private readonly Lazy<OrderRepository> _orderRepository;
    private readonly Lazy<OrderPrintingRepository> _orderPrintingRepository;
    /// <summary>
    /// Converts OrderStatus values to their database strings and back; used both for the query's
    /// status parameters and for reading OrdStatus.
    /// </summary>
    private readonly OrderStatusToDbValueConverter _orderStatusToDbValueConverter = new OrderStatusToDbValueConverter();
    /// <summary>
    /// Keyed by the constructor's orderInternalId argument rather than by the loaded
    /// OrderInternalId property; ApprovalUserCollection is built the same way.
    /// </summary>
    private readonly Lazy<VatRateCollection> _vatRates;
    private readonly Lazy<OrderCancelRepository> _cancelRepository;
    private readonly Lazy<ApprovalUserCollection> _approvalUserCollection;
    /// <summary>
    /// Created eagerly, unlike the repositories above; only ValidateBeforeEditAsDraft uses it.
    /// </summary>
    private readonly EntryValidationRepository _entryValidationRepository;
    private readonly Lazy<ProductCategoryCollection> _orederItemCategoryCollection;
    /// <summary>
    /// Lazy lookups built in FillFieldsFromDataReader from ids captured at load time; each yields
    /// null when its source column was null.
    /// </summary>
    private Lazy<CodelistItem> _codelist1Value;
    private Lazy<CodelistItem> _codelist2Value;
    private Lazy<CodelistItem> _codelist3Value;
    private Lazy<CodelistItem> _codelist4Value;
    private Lazy<CodelistItem> _codelist5Value;
    private Lazy<CodelistItem> _codelist6Value;
    private Lazy<CustomerActivity> _activity;
    private Lazy<Trip> _trip;
    private Lazy<ICustomerInfo> _billTo;
    private Lazy<ICustomerInfo> _shipTo;
    private Lazy<ICustomerInfo> _payer;
    private Lazy<OneTimeCustomer> _oneTimeCustomer;
    private Lazy<Customer> _customer;
    private Lazy<SalesTeam> _salesTeam;
    private Lazy<PaymentTerm> _paymentTerm;
    private Lazy<CodelistItem> _rejectionReason;
    /// <summary>
    /// Null until Invoices is first read, then cached for the object's lifetime, so invoice links
    /// added later are not seen by this instance.
    /// </summary>
    private List<Tuple<string, Invoice>> _invoices;
    private Lazy<CodelistItem> _costCenter;
    private Lazy<CodelistItem> _cancellationReason;
    /// <summary>
    /// Backing fields for the extension columns that become writable after Edit; their starting
    /// values come from Order_tabExt.
    /// </summary>
    private string _identifier;
    private string _orderPoNumber;
    private string _stringField;
    private int? _integerField;
    private decimal? _decimalField;
    private string _note;
    /// <summary>
    /// False until Edit is called; it guards the writable properties, Save and Print.
    /// </summary>
    private bool _openEdit;

    /// <summary>
    /// Cached commitment. It stays null when there is no commitment row or its status is neither
    /// Created nor Settled, and in that case every read of Commitment queries again.
    /// </summary>
    private Commitment _commitment;
    /// <summary>
    /// Never loaded from the database; holds only what the ParentCostCenter setter stores.
    /// </summary>
    private CodelistItem _parentCostCenter;

    /// <summary>
    /// The onlyOrderedItem flag is passed unchanged to ReadOnlyOrderItemCollection and decides
    /// which items OrderItems exposes.
    /// </summary>
    internal FinalOrder(int orderInternalId, bool onlyOrderedItem)
    {
      // Status parameters go through the same converter that later reads OrdStatus, so the
      // log-table filters use the stored status strings.
      using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(TidOrderStatement, true,
                                                                               new DbStringParameter("statusCreated", 
                                                                                 _orderStatusToDbValueConverter.Convert(OrderStatus.Created), 
                                                                                 true),
                                                                               new DbStringParameter("statusAccepted", 
                                                                                 _orderStatusToDbValueConverter.Convert(OrderStatus.Accepted), 
                                                                                 true),
                                                                               new DbStringParameter("statusDelivered", 
                                                                                 _orderStatusToDbValueConverter.Convert(OrderStatus.Delivered), 
                                                                                 true),
                                                                               new DbStringParameter("statusCancelled", 
                                                                                 _orderStatusToDbValueConverter.Convert(OrderStatus.Cancelled), 
                                                                                 true),
                                                                               new DbIntParameter("ordTid", orderInternalId)))
      {
        // A null row means no order has this id, and construction stops with
        // RecordNotFoundException.
        if (dataReaderRow == null)
        {
          throw new RecordNotFoundException();
        }
        // Every reader value is copied into a property or a captured local here, before the using
        // block disposes the reader; the Lazy delegates built inside never touch it.
        FillFieldsFromDataReader(dataReaderRow);
      }
      // Each collection and repository is deferred until its property or method first needs it;
      // the item and category collections receive this order instance.
      _readOnlyOrderRowCollection = new Lazy<ReadOnlyOrderItemCollection>(() => new ReadOnlyOrderItemCollection(this, onlyOrderedItem));
      _copyOrderRepository = new Lazy<CopyOrderRepository>(() => new CopyOrderRepository());
      _orderRepository = new Lazy<OrderRepository>(() => new OrderRepository());
      _orderPrintingRepository = new Lazy<OrderPrintingRepository>(() => new OrderPrintingRepository());
      _vatRates = new Lazy<VatRateCollection>(() => new VatRateCollection(orderInternalId));
      _cancelRepository = new Lazy<OrderCancelRepository>(() => new OrderCancelRepository());
      _approvalUserCollection = new Lazy<ApprovalUserCollection>(() => new ApprovalUserCollection(orderInternalId));
      _entryValidationRepository = new EntryValidationRepository();
      _orederItemCategoryCollection = new Lazy<ProductCategoryCollection>(() => new ProductCategoryCollection(this));
    }

    /// <summary>
    /// Resolved through OrderTypeInternal, which FillFieldsFromDataReader sets; null when the order
    /// has no type id.
    /// </summary>
    public CodelistItem Type
    {
      get { return OrderTypeInternal.Value; }
    }

    /// <summary>
    /// Taken from ORD_LastChange; DateTime.MinValue when that column is null.
    /// </summary>
    public DateTime LastChanged { get; internal set; }

    /// <summary>
    /// A null stored bill-to id gives one-time customer data; otherwise the historized customer
    /// data for that role. ShipTo and Payer follow the same rule.
    /// </summary>
    public ICustomerInfo BillTo
    {
      get { return _billTo.Value; }
    }

    public ICustomerInfo ShipTo
    {
      get { return _shipTo.Value; }
    }

    public ICustomerInfo Payer
    {
      get { return _payer.Value; }
    }

    /// <summary>
    /// Null when there is no sold-to one-time customer, or when its CompareTo against Customer
    /// returns true.
    /// </summary>
    public OneTimeCustomer OneTimeCustomer
    {
      get { return _oneTimeCustomer.Value; }
    }

    public int? TemplateInternalId { get; internal set; }

    public DateTime? DeliveryDate { get; internal set; }

    public string DeliveryRemark { get; internal set; }

    public OrderStatus Status { get; internal set; }

    /// <summary>
    /// Each CodelistN value resolves against its own OrderCodelistN list and is null when its
    /// column was null.
    /// </summary>
    public CodelistItem Codelist1Value
    {
      get { return _codelist1Value.Value; }
    }

    public CodelistItem Codelist2Value
    {
      get { return _codelist2Value.Value; }
    }

    public CodelistItem Codelist3Value
    {
      get { return _codelist3Value.Value; }
    }

    public CodelistItem Codelist4Value
    {
      get { return _codelist4Value.Value; }
    }

    public CodelistItem Codelist5Value
    {
      get { return _codelist5Value.Value; }
    }

    public CodelistItem Codelist6Value
    {
      get { return _codelist6Value.Value; }
    }

    /// <summary>
    /// Throws InvalidOperationException unless Edit was called first. The value is stored locally
    /// and at once written through OrderTemporaryRepository under TemporaryOrderInternalId, with no
    /// separate commit step. OrderPONumber, TextField, IntegerField, DecimalField and Note behave
    /// the same way.
    /// </summary>
    public string Identifier
    {
      get { return _identifier; }
      set
      {
        if (!_openEdit)
        {
          throw new InvalidOperationException(); 
        }
        _identifier = value;
        OrderTemporaryRepository.Value.UpdateOrderIdentifier(TemporaryOrderInternalId, value);
      }
    }

    public string OrderPONumber
    {
      get { return _orderPoNumber; }
      set
      {
        if (!_openEdit)
        {
          throw new InvalidOperationException();
        }
        _orderPoNumber = value;
        OrderTemporaryRepository.Value.UpdateOrderPoNumber(TemporaryOrderInternalId, value);
      }
    }   

    public string TextField
    {
      get { return _stringField; }
      set
      {
        if (!_openEdit)
        {
          throw new InvalidOperationException();
        }
        _stringField = value;
        OrderTemporaryRepository.Value.UpdateOrderTextField(TemporaryOrderInternalId, value);
      }
    }

    public int? IntegerField
    {
      get { return _integerField; }
      set
      {
        if (!_openEdit)
        {
          throw new InvalidOperationException();
        }
        _integerField = value;
        OrderTemporaryRepository.Value.UpdateOrderIntegerField(TemporaryOrderInternalId, value);
      }
    }

    public decimal? DecimalField
    {
      get { return _decimalField; }
      set
      {
        if (!_openEdit)
        {
          throw new InvalidOperationException();
        }
        _decimalField = value;
        OrderTemporaryRepository.Value.UpdateOrderDecimalField(TemporaryOrderInternalId, value);
      }
    }

    /// <summary>
    /// ShippingCarrier, TrackingCode and TrackingLink are set only while loading from Order_tabExt
    /// and have no write-through path like the Edit-guarded fields.
    /// </summary>
    public string ShippingCarrier { get; internal set; }

    public string TrackingCode { get; internal set; }

    public string TrackingLink { get; internal set; }

    public string Note
    {
      get { return _note; }
      set
      {
        if (!_openEdit)
        {
          throw new InvalidOperationException();
        }
        _note = value;
        OrderTemporaryRepository.Value.UpdateOrderNote(TemporaryOrderInternalId, value);
      }
    }

    public byte[] Signature { get; internal set; }

    // ReSharper disable once ReturnTypeCanBeNotNullable
    public CustomerActivity Activity
    {
      get { return _activity.Value; }
    }

    // ReSharper disable once ReturnTypeCanBeNotNullable
    public Trip Trip
    {
      // Null when the order row has no trip id.
      get { return _trip == null ? null : _trip.Value; }
    }

    // ReSharper disable once ReturnTypeCanBeNotNullable
    public User User
    {
      // UserInternal resolves through GetUserIfExists and is null when the order has no user id.
      get { return UserInternal.Value; }
    }

    /// <summary>
    /// DateTime.MinValue when the log holds no Created entry for this order.
    /// </summary>
    public DateTime CreatedDate { get; internal set; }

    public DateTime? AcceptedDate { get; internal set; }

    public DateTime? DeliveredDate { get; internal set; }

    public DateTime? CancelledDate { get; internal set; }

    public string CancelationNumber { get; internal set; }

    /// <summary>
    /// Item loading is deferred; Save checks IsLoaded and calls LoadItems before it iterates.
    /// </summary>
    public ReadOnlyOrderItemCollection OrderItems
    {
      get { return _readOnlyOrderRowCollection.Value; }
    }

    public ProductCategoryCollection OrderItemsCategories
    {
      get { return _orederItemCategoryCollection.Value; }
    }

    // ReSharper disable once ReturnTypeCanBeNotNullable
    public Customer Wholesaler
    {
      // Resolved through GetCustomerIfExist from the stored wholesaler id; null when the column
      // was null.
      get { return WholesalerInternal.Value; }
    }

    public override SalesTeam SalesTeam
    {
      // ReSharper disable once ReturnTypeCanBeNotNullable
      get { return _salesTeam.Value; }
    }

    /// <summary>
    /// NotApplicable when the order has no ApprovalItem row; otherwise the converted stored status.
    /// </summary>
    public OrderApprovalStatus ApprovalStatus { get; internal set; }

    public ApprovalUserCollection ApprovalUsers
    {
      get { return _approvalUserCollection.Value; }
    }

    /// <summary>
    /// Each pair holds a related invoice id. The second item is an Invoice when some Order_tab row
    /// has a matching ORD_InvoiceID; otherwise it is null, because of the left outer join.
    /// </summary>
    public IEnumerable<Tuple<string, Invoice>> Invoices
    {
      get
      {
        // Built once on first read, even when the query returns no rows, so an empty list is
        // cached too.
        if (_invoices == null)
        {
          _invoices = new List<Tuple<string, Invoice>>();
          const string invoiceNumberStatement =
                @"
         select OrderRelatedInvoices.ORI_InvoiceID as InvoiceID,
                Order_tab.ORD_TID as InternalInvoiceId
           from OrderRelatedInvoices
            left outer join Order_tab
              on Order_tab.ORD_InvoiceID = OrderRelatedInvoices.ORI_InvoiceID
          where OrderRelatedInvoices.ORI_OrderInternalID = @orderId";
          using (var dataReader = DatabaseContext.Current.Database.ExecuteQuery(invoiceNumberStatement,
                                                                                       false,
                                                                                       new DbIntParameter("orderId", OrderInternalId)))
          {
            foreach (var dataColumn in dataReader)
            {
              var internalId = dataColumn.GetIntValue("InternalInvoiceId");
              var invoice = new Tuple<string, Invoice>(dataColumn.GetStringValue("InvoiceID", true),
                                          internalId == null ? null : new Invoice(internalId.Value));
              _invoices.Add(invoice);
            }
          }
        }
        return _invoices;
      }
    }

    public PaymentTerm PaymentTerm
    {
      // ReSharper disable once ReturnTypeCanBeNotNullable
      get { return _paymentTerm.Value; }
    }

    // ReSharper disable once ReturnTypeCanBeNotNullable
    public Commitment Commitment
    {
      // Queries only while no commitment is cached. "Created" gives a read-only commitment that
      // holds a callback clearing the cache, so once the callback runs the next read queries
      // again. "Settled" gives a settled commitment that stays for the object's lifetime. No row,
      // or any other status, returns null.
      get
      {
        if (_commitment == null)
        {
          var status = DatabaseContext.Current.Database.ExecuteScalar<string>(CommitmentStatusStatement, true,
                                                                              new DbIntParameter("ordTid", OrderInternalId));
          if (status != null)
          {
            if (status.Equals("Created"))
            {
              _commitment = new ReadOnlyOrderCommitment(this, () => _commitment = null);
            }
            else if (status.Equals("Settled"))
            {
              _commitment = new SettledOrderCommitment(this);
            }
          }
        }
        return _commitment;
      }
    }

    public CodelistItem RejectionReason
    {
      get { return _rejectionReason.Value; }
    }

    /// <summary>
    /// The private setter swaps the lazy for a fixed value and is used by Cancel; the loaded value
    /// comes from the newest Cancelled log entry.
    /// </summary>
    public CodelistItem CancellationReason
    {
      get { return _cancellationReason.Value; }
      private set { _cancellationReason = new Lazy<CodelistItem>(() => value); }
    }

    public VatRateCollection VatRates
    {
      get { return _vatRates.Value; }
    }

    public bool IsExternalyPriced { get; private set; }

    public override Customer Customer
    {
      get { return _customer.Value; }
    }

    /// <summary>
    /// The order's internal id as a string; the writable-property setters and Print use it as their
    /// key.
    /// </summary>
    public override string TemporaryOrderInternalId
    {
      get { return OrderInternalId.ToString(); }
    }

    /// <summary>
    /// The current date and time, unless the configured pricing-date mode is DeliveryDate; in that
    /// mode it returns DeliveryDate, which may be null.
    /// </summary>
    internal DateTime? PricingDate
    {
      get { return !Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate) ? CurrentDateTime.Instance.Get() : DeliveryDate; }
    }

    internal override OrderType OrderType
    {
      get { return OrderType.FinalOrder; }
    }

    internal int? ActivityId { get; set; }

    internal int? UserId { get; set; }

    /// <summary>
    /// The setter replaces the lazily loaded value with the given item, which later reads return as
    /// is.
    /// </summary>
    internal override CodelistItem CostCenter
    {
      get { return _costCenter.Value; }
      set { _costCenter = new Lazy<CodelistItem>(() => value); }
    }

    internal override CodelistItem ParentCostCenter
    {
      get { return _parentCostCenter; }
      set { _parentCostCenter = value; }
    }

    /// <summary>
    /// ChceckOrderTypeBeforeCopy runs first with the activity's user and customer;
    /// CopyOrderRepository then builds the draft.
    /// </summary>
    public OrderDraft CopyToDraft(CustomerActivity activity, CodelistItem orderType)
    {
      ChceckOrderTypeBeforeCopy(activity.User, activity.Customer, orderType);
      return _copyOrderRepository.Value.OrderCopyToOrderDraft(this, orderType, activity);
    }

    public OrderDraft CopyToDraft(Customer customer, Trip trip, User user, CodelistItem orderType)
    {
      ChceckOrderTypeBeforeCopy(user, customer, orderType);
      return _copyOrderRepository.Value.OrderCopyToOrderDraft(this, orderType, customer, trip, user);
    }

    /// <summary>
    /// A built-in option initializes from its fixed data type. Any other option is cast to
    /// CustomOrderDraftInitializationOption, so an option of neither kind makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public OrderDraft CreateNewDraft(CustomerActivity activity, CodelistItem orderType, OrderDraftInitializationOption orderDraftInitializationOption)
    {
      ChceckOrderTypeBeforeCopy(activity.User, activity.Customer, orderType);            
      OrderDraft orderDraft;
      if (orderDraftInitializationOption.IsBuiltIn)
      {
        var buildInOrderDraftInitializationOption = (BuildInOrderDraftInitializationOption)orderDraftInitializationOption;
        var orderDraftInitializationDataType = buildInOrderDraftInitializationOption.OrderDraftInitializationDataType;
        orderDraft = OrderDraftInitializationDataRepository.Value.InitializeOrderDraft(this, orderType, activity, orderDraftInitializationDataType);
      }
      else
      {
        var customOrderDraftInitializationOption = (CustomOrderDraftInitializationOption)orderDraftInitializationOption;
        orderDraft = OrderDraftInitializationDataRepository.Value.CustomInitializeOrderDraft(this, orderType, activity.Customer, activity.User, customOrderDraftInitializationOption);
      }
      return orderDraft;
    }

    /// <summary>
    /// Same branching as the activity overload, with customer, trip and user passed separately; the
    /// custom branch is not given the trip.
    /// </summary>
    public OrderDraft CreateNewDraft(Customer customer, Trip trip, User user, CodelistItem orderType, OrderDraftInitializationOption orderDraftInitializationOption)
    {
      ChceckOrderTypeBeforeCopy(user, customer, orderType);
      OrderDraft orderDraft;
      if (orderDraftInitializationOption.IsBuiltIn)
      {
        var buildInOrderDraftInitializationOption = (BuildInOrderDraftInitializationOption)orderDraftInitializationOption;
        var orderDraftInitializationDataType = buildInOrderDraftInitializationOption.OrderDraftInitializationDataType;
        orderDraft = OrderDraftInitializationDataRepository.Value.InitializeOrderDraft(this, orderType, customer, trip, user, orderDraftInitializationDataType);
      }
      else
      {
        var customOrderDraftInitializationOption = (CustomOrderDraftInitializationOption)orderDraftInitializationOption;
        orderDraft = OrderDraftInitializationDataRepository.Value.CustomInitializeOrderDraft(this, orderType, customer, user, customOrderDraftInitializationOption);
      }
      return orderDraft;
    }

    /// <summary>
    /// Uses the shared configuration repository when the requested type matches this order's type;
    /// otherwise builds one for orderType. The result lists the configuration's custom options
    /// first, then the same four built-in options in a fixed order, so two custom options give six
    /// entries.
    /// </summary>
    public IEnumerable<OrderDraftInitializationOption> GetAvailableOrderDraftInitializationOptions(CodelistItem orderType)
    {
      var orderConfigRepository = OrderConfigurationRepository.Value;
      // A null Type also leads to a new repository, because there is no id to compare.
      if (Type == null || Type.CodelistItemInternalId != orderType.CodelistItemInternalId)
      {
        orderConfigRepository = new OrderConfigurationRepository(orderType, this);
      }
      var customOrderDraftInitializationOptions = orderConfigRepository.GetCustomOrderDraftInitializationOptions();
      var orderDraftInitializationOptions = new List<OrderDraftInitializationOption>();
      orderDraftInitializationOptions.AddRange(customOrderDraftInitializationOptions);
      orderDraftInitializationOptions.Add(new BuildInOrderDraftInitializationOption(OrderDraftInitializationDataType.All));
      orderDraftInitializationOptions.Add(new BuildInOrderDraftInitializationOption(OrderDraftInitializationDataType.AllWithoutDiscounts));
      orderDraftInitializationOptions.Add(new BuildInOrderDraftInitializationOption(OrderDraftInitializationDataType.RowsOnlyWithDiscounts));
      orderDraftInitializationOptions.Add(new BuildInOrderDraftInitializationOption(OrderDraftInitializationDataType.RowsOnlyWithoutDiscounts));
      return orderDraftInitializationOptions;
    }

    /// <summary>
    /// Returns false for a cancelled order or a null user without calling the repository; otherwise
    /// OrderCancelRepository.CanCancel decides.
    /// </summary>
    public bool CheckIfIsCancelable(User user)
    {
      var isCancelable = Status != OrderStatus.Cancelled && user != null;
      if (isCancelable)
      {
        isCancelable = _cancelRepository.Value.CanCancel(this, user);
      }
      return isCancelable;
    }

    /// <summary>
    /// Only Created or Accepted orders qualify, and CanEdit runs only after that status check
    /// passes.
    /// </summary>
    public bool CheckIfIsEditableAsDraft(User user)
    {
      return IsStatusEditable() && _cancelRepository.Value.CanEdit(this, user);
    }
    
    /// <summary>
    /// Throws InvalidOperationException when the order cannot be cancelled. The reason is set
    /// before CancelOrder runs, so any read of CancellationReason during the cancel sees the new
    /// value; a null argument makes it null.
    /// </summary>
    public void Cancel(CustomerActivity activity, CodelistItem cancellationReason = null)
    {
      if (!CheckIfIsCancelable(activity.User))
      {
        throw new InvalidOperationException();
      }
      CancellationReason = cancellationReason;
      _cancelRepository.Value.CancelOrder(this, activity);
    }

    /// <summary>
    /// Same rules as the activity overload, with the user given directly.
    /// </summary>
    public void Cancel(User user, CodelistItem cancellationReason = null)
    {
      if (!CheckIfIsCancelable(user))
      {
        throw new InvalidOperationException();
      }
      CancellationReason = cancellationReason;
      _cancelRepository.Value.CancelOrder(this, user);
    }

    /// <summary>
    /// Requires Edit first. Writes the order header, then saves the order-level GenInfo under the
    /// order id with the given user. Items are loaded if needed, and each item's GenInfo is saved
    /// under the order id and the item id.
    /// </summary>
    public void Save(User user)
    {
      if (!_openEdit)
      {
        throw new InvalidOperationException();
      }
      _orderRepository.Value.UpdateFinalOrder(this);
      GenInfoRepository.Value.Save(CurrentGenInfo, OrderInternalId.ToString(),null, user);
      if (!OrderItems.IsLoaded)
      {
        OrderItems.LoadItems();
      }
      foreach (var item in OrderItems)
      {
        GenInfoRepository.Value.Save(item.GenInfoCollection, OrderInternalId.ToString(), item.OrderItemInternalId.ToString(), UserInternal.Value);
      }
    }
    
    /// <summary>
    /// Requires Edit first. OrderPrintingRepository saves the order before the print call, and the
    /// engine receives only the order id as OrderInternalID. The result wraps the returned data
    /// with the template, the export type and Customer.
    /// </summary>
    public PrintFile Print(OrderPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
    {
      if (!_openEdit)
      {
        throw new InvalidOperationException();
      }
      _orderPrintingRepository.Value.Save(this);
      var printedFileData = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType, new PrintEngineParameter("OrderInternalID", TemporaryOrderInternalId));
      return new PrintFile(printedFileData, printTemplate, printEngineExportType, Customer);
    }

    /// <summary>
    /// Only the first call sets _openEdit and runs InitOrder(false); later calls do nothing.
    /// </summary>
    public void Edit()
    {
      if (!_openEdit)
      {
        _openEdit = true;
        InitOrder(false);
      }
    }   

    /// <summary>
    /// Returns the validation result without acting on it; EditAsDraft requires its Result to be
    /// true.
    /// </summary>
    public OrderEntryValidation ValidateBeforeEditAsDraft()
    {
      return _entryValidationRepository.GetOrderEntryValidation(this);
    }

    /// <summary>
    /// The permission check and the entry validation must both pass, or InvalidOperationException
    /// is thrown with the same message. The draft is built over this order's id with the true flag,
    /// so OrderInternalId must have a value.
    /// </summary>
    public OrderDraft EditAsDraft(User user, Customer customer)
    {
      if (!CheckIfIsEditableAsDraft(user))
      {
        throw new InvalidOperationException("FinalOrder is not valid for edit as draft!");
      }
      var orderEntryValidation = ValidateBeforeEditAsDraft();
      if (!orderEntryValidation.Result)
      {
        throw new InvalidOperationException("FinalOrder is not valid for edit as draft!");
      }
      return new OrderDraft(customer, OrderInternalId.Value, true);
    }

    /// <summary>
    /// Same checks as the other overload; the draft's customer comes from the activity.
    /// </summary>
    public OrderDraft EditAsDraft(CustomerActivity activity)
    {
      if (!CheckIfIsEditableAsDraft(activity.User))
      {
        throw new InvalidOperationException("FinalOrder is not valid for edit as draft!");
      }
      var orderEntryValidation = ValidateBeforeEditAsDraft();
      if (!orderEntryValidation.Result)
      {
        throw new InvalidOperationException("FinalOrder is not valid for edit as draft!");
      }
      return new OrderDraft(activity.Customer, OrderInternalId.Value, true);
    }

    /// <summary>
    /// Returns a new collection on every call; nothing is cached here.
    /// </summary>
    internal BudgetSpendingCollection GetBudgetSpendings()
    {
      return new BudgetSpendingCollection(this);
    }

    /// <summary>
    /// Runs once, from the constructor. Scalar columns go straight into properties. Foreign-key ids
    /// are read into locals that the Lazy delegates capture, so each lookup runs on first access.
    /// </summary>
    private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
    {
      OrderInternalId = dataReaderRow.GetIntValue("OrderInternalId");
      ExternalId = dataReaderRow.GetStringValue("ExternalId", true);
      OrderNumber = dataReaderRow.GetStringValue("OrderNumber", true);
      GrossWeight = dataReaderRow.GetDecimalValue("TotalWeight");
      NettoWeight = dataReaderRow.GetDecimalValue("TotalNettoWeight");
      TotalVolume = dataReaderRow.GetDecimalValue("TotalVolume");
      // Missing monetary and count totals become 0 rather than null; the weights and volume stay
      // nullable.
      TotalValue = dataReaderRow.GetDecimalValue("TotalValue").GetValueOrDefault();
      TotalValueWithoutVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutVAT").GetValueOrDefault();
      TotalValueWithoutDiscountsAndVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutDiscountsAndVAT").GetValueOrDefault();
      TotalNumberOfEaches = dataReaderRow.GetDecimalValue("TotalNumberOfEaches").GetValueOrDefault();           
      TemplateInternalId = dataReaderRow.GetIntValue("TemplateInternalId");      
      DeliveryDate = dataReaderRow.GetDateTimeValue("DeliveryDate");      
      DeliveryRemark = dataReaderRow.GetStringValue("DeliveryRemark", true);       
      CreatedDate = dataReaderRow.GetDateTimeValue("CreatedDate").GetValueOrDefault();       
      AcceptedDate = dataReaderRow.GetDateTimeValue("AcceptedDate");       
      DeliveredDate = dataReaderRow.GetDateTimeValue("DeliveredDate");       
      CancelledDate = dataReaderRow.GetDateTimeValue("CancelledDate");      
      // The newest non-null signature logged at or after the newest Created entry; null when there
      // is none.
      Signature = dataReaderRow.GetBlobValue("Signature", true);      
      LastChanged = dataReaderRow.GetDateTimeValue("SavedAsFinalDate").GetValueOrDefault();
      CancelationNumber = dataReaderRow.GetStringValue("CancelationNumber", true);
      // The status string is turned back into OrderStatus by the same converter used for the query
      // parameters.
      Status = _orderStatusToDbValueConverter.Convert(dataReaderRow.GetStringValue("OrdStatus", true));
      var ordTypeId = dataReaderRow.GetIntValue("OrdType");
      // Shared by the bill-to, ship-to and payer lazies, and used right away for the sold-to
      // one-time customer.
      var orderInitializationRepository = new OrderInitializationRepository(this);
      // OrderTypeInternal belongs to the base class and backs Type.
      OrderTypeInternal = new Lazy<CodelistItem>(() =>
      {
        if (ordTypeId == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderType, ordTypeId.Value);
      });
      // A null bill-to, ship-to or payer id selects one-time customer data for that role; a
      // present id selects historized customer data.
      var billToId = dataReaderRow.GetIntValue("OrdBillTo");
      var shipToId = dataReaderRow.GetIntValue("OrdShipTo");
      var payerId = dataReaderRow.GetIntValue("OrdPayer");
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _billTo = new Lazy<ICustomerInfo>(() => !billToId.HasValue
        ? orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.BillTo)
        : orderInitializationRepository.GetHistorizedCustomerData(OrderCustomerInfoType.BillTo));
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _shipTo = new Lazy<ICustomerInfo>(() => !shipToId.HasValue
        ? orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.ShipTo)
        : orderInitializationRepository.GetHistorizedCustomerData(OrderCustomerInfoType.ShipTo));
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _payer = new Lazy<ICustomerInfo>(() => !payerId.HasValue
        ? orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.Payer)
        : orderInitializationRepository.GetHistorizedCustomerData(OrderCustomerInfoType.Payer));
      // ActivityId is kept as a property; the activity itself resolves through GetActivityIfExists
      // on first access.
      ActivityId = dataReaderRow.GetIntValue("ActivityId");
      _activity = new Lazy<CustomerActivity>(() =>
      {
        if (!ActivityId.HasValue)
        {
          return null;
        }
        return GetActivityIfExists(ActivityId.Value);
      });
      var tripId = dataReaderRow.GetIntValue("TripId");      
      _trip = new Lazy<Trip>(() =>
      {
        if (!tripId.HasValue)
        {
          return null;
        }
        return new Trip(tripId.Value);
      });      
      UserId = dataReaderRow.GetIntValue("UserId");
      UserInternal = new Lazy<User>(() =>
      {
        if (UserId == null)
        {
          return null;
        }
        return GetUserIfExists(UserId.Value);
      });
      var customerId = dataReaderRow.GetIntValue("CustomerId");
      var wholesalerId = dataReaderRow.GetIntValue("WholesalerId");
      var salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _salesTeam = new Lazy<SalesTeam>(() =>
      {
        if (!salesTeamId.HasValue)
        {
          return null;
        }
        return new SalesTeam(salesTeamId.Value);
      });
      _customer = new Lazy<Customer>(() =>
      {
        if (!customerId.HasValue)
        {
          return null;
        }
        return new Customer(customerId.Value);
      });
      // ReSharper disable once ReturnTypeCanBeNotNullable
      var oneTimeCustomer = (OneTimeCustomer)orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.SoldTo);
      // The sold-to one-time customer was already fetched during load; this lazy only decides
      // whether to expose it, and evaluating it also forces Customer to load.
      _oneTimeCustomer = new Lazy<OneTimeCustomer>(() =>
      {
        if (oneTimeCustomer == null || oneTimeCustomer.CompareTo(_customer.Value))
        {
          return null;
        }
        return oneTimeCustomer;
      });
      WholesalerInternal = new Lazy<Customer>(() =>
      {
        if (!wholesalerId.HasValue)
        {
          return null;
        }
        return GetCustomerIfExist(wholesalerId.Value);
      });                         
      var codelist1 = dataReaderRow.GetIntValue("Codelist1");
      var codelist2 = dataReaderRow.GetIntValue("Codelist2");
      var codelist3 = dataReaderRow.GetIntValue("Codelist3");
      var codelist4 = dataReaderRow.GetIntValue("Codelist4");
      var codelist5 = dataReaderRow.GetIntValue("Codelist5");
      var codelist6 = dataReaderRow.GetIntValue("Codelist6");
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _codelist1Value = new Lazy<CodelistItem>(() =>
      {
        if (codelist1 == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist1, codelist1.Value);
      });
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _codelist2Value = new Lazy<CodelistItem>(() =>
      {
        if (codelist2 == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist2, codelist2.Value);
      });
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _codelist3Value = new Lazy<CodelistItem>(() =>
      {
        if (codelist3 == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist3, codelist3.Value);
      });
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _codelist4Value = new Lazy<CodelistItem>(() =>
      {
        if (codelist4 == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist4, codelist4.Value);
      });
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _codelist5Value = new Lazy<CodelistItem>(() =>
      {
        if (codelist5 == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist5, codelist5.Value);
      });
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _codelist6Value = new Lazy<CodelistItem>(() =>
      {
        if (codelist6 == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist6, codelist6.Value);
      });
      var rejectionReason = dataReaderRow.GetIntValue("RejectionReason");
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _rejectionReason = new Lazy<CodelistItem>(() =>
      {
        if (rejectionReason == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.RejectionReason, rejectionReason.Value);
      });
      // Resolved against the OrderRejectionReason codelist from the newest Cancelled log entry's
      // reason id.
      var cancellationReason = dataReaderRow.GetIntValue("CancellationReason");
      _cancellationReason = new Lazy<CodelistItem>(() =>
      {
        if (cancellationReason == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRejectionReason, cancellationReason.Value);
      });
      // The payment term is keyed by the order id found in Order_tabPaymentTerm; null when the
      // order has no payment-term row.
      var orderPaymentTermInternalId = dataReaderRow.GetIntValue("OrderPaymentTermInternalId");
      // ReSharper disable once ReturnTypeCanBeNotNullable
      _paymentTerm = new Lazy<PaymentTerm>(() =>
      {
        if (orderPaymentTermInternalId == null)
        {
          return null;
        }
        return new PaymentTerm(orderPaymentTermInternalId);
      });
      // Extension fields are null when the order has no Order_tabExt row.
      _identifier = dataReaderRow.GetStringValue("OrdIdentifier", true);
      _orderPoNumber = dataReaderRow.GetStringValue("OrdOrderPONumber", true);
      _stringField = dataReaderRow.GetStringValue("OrdTextField", true);
      _integerField = dataReaderRow.GetIntValue("OrdIntegerField");
      _decimalField = dataReaderRow.GetDecimalValue("OrdDecimalField");
      ShippingCarrier = dataReaderRow.GetStringValue("OrdShippingCarrier", true);
      TrackingCode = dataReaderRow.GetStringValue("OrdTrackingCode", true);
      TrackingLink = dataReaderRow.GetStringValue("OrdTrackingLink", true);
      _note = dataReaderRow.GetStringValue("OrdNote", true);
     
      var statusConverter = new OrderApprovalStatusToDbValueConverter();
      var approvalStatus = dataReaderRow.GetStringValue("ApprovalStatus", true);          
      // Orders with no approval row map to NotApplicable instead of being passed to the converter.
      ApprovalStatus = approvalStatus == null ? OrderApprovalStatus.NotApplicable : statusConverter.Convert(approvalStatus);
      var costCenterId = dataReaderRow.GetIntValue("CostCenter");
      _costCenter = new Lazy<CodelistItem>(() =>
      {
        if (costCenterId == null)
        {
          return null;
        }
        return CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterId.Value);
      });
      // Expects a non-null ExternalyPriced column; .Value on a null bool? throws
      // InvalidOperationException.
      IsExternalyPriced = dataReaderRow.GetBoolValue("ExternalyPriced").Value;
    }    

    /// <summary>
    /// Created and Accepted are the only statuses that allow editing as a draft.
    /// </summary>
    private bool IsStatusEditable()
    {
      return Status == OrderStatus.Created || Status == OrderStatus.Accepted;
    }
  }
}
