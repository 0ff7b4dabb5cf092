/*
 * Keeps an editable sales order draft whose header and rows live in temporary tables keyed by a
 * temporary order id, and turns it into a stored draft or a final order. Three constructors load
 * the header from the temporary tables, load it from a stored order, or start a new one for a
 * customer and sales team; a fourth starts one from an activity. Related objects sit in Lazy
 * fields, so database reads wait until first use. Most setters, OrderItems and the save methods
 * need Edit to have run, because it sets the open-edit flag and creates the pricing repository;
 * Type, in contrast, may only change before Edit. Header setters write the new value to the
 * temporary tables and reset validation, and those that touch prices also restart pricing and
 * recompute the available product set. Saving validates first, then persists the order and its
 * general information at header, product and row level.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class OrderDraft : Order
    {
        #region Private Fields

        /// <summary>
        /// Cache of historical order data per product internal id. GetHistoricalOrderDataForProduct
        /// fills it on the first request for a product, and it is kept for the life of the draft.
        /// </summary>
        private readonly Dictionary<int, HistoricalProductOrderDataCollection>
            _historicalProductOrderDataCollectionDictionary = new Dictionary<int, HistoricalProductOrderDataCollection>();

        /// <summary>
        /// Key of this draft in the temporary order tables. It is the given id when built from a
        /// temporary order, the stored order id as text when loaded from a stored order, or a new
        /// GUID for a new draft.
        /// </summary>
        private readonly string _temporaryOrderInternalId;
        private readonly Lazy<EditableOrderItemCollection> _editableOrderRowCollection;
        private readonly Lazy<OrderRepository> _orderRepository;
        private readonly Lazy<OrderPrintingRepository> _orderPrintingRepository;
        private readonly Lazy<OrderInitializationRepository> _orderInitializationRepository;
        private readonly Lazy<CopyOrderRepository> _copyOrderRepository;
        private readonly Lazy<ValidationManager> _validationManager;
        private readonly Lazy<ExternalPricingRepository> _externalPricingRepository;
        private readonly Lazy<CodelistItemCollection> _codelist1Collection;
        private readonly Lazy<CodelistItemCollection> _codelist2Collection;
        private readonly Lazy<CodelistItemCollection> _codelist3Collection;
        private readonly Lazy<CodelistItemCollection> _codelist4Collection;
        private readonly Lazy<CodelistItemCollection> _codelist5Collection;
        private readonly Lazy<CodelistItemCollection> _codelist6Collection;
        private readonly Lazy<CampaignCollection> _campaignCollection;
        private readonly EntryValidationRepository _entryValidationRepository;
        /// <summary>
        /// The user's primary territory ids. The lambda set in
        /// InitializeIgnoredSecondaryTerritoryUserAllowance fills it on first use, and
        /// IsBudgetSpendingAllowed reads it.
        /// </summary>
        private Lazy<List<int>> _userPrimaryTerritoryIds;
        /// <summary>
        /// Parent territories that match both user and customer, or the user's parent primary
        /// territories when the customer has none. Only budgets spendable on subterritories use it.
        /// </summary>
        private Lazy<List<int>> _userParentPrimaryAndCustomerTerritoryIds;
        /// <summary>
        /// Not readonly because ReInitAvailableProducts swaps in a fresh Lazy, so the next
        /// AvailableProducts read builds a new collection over the moved product rows.
        /// </summary>
        private Lazy<OrderProductCollection> _availableProductCollection;
        private Lazy<CustomerActivity> _activity;
        private Lazy<Trip> _trip;
        private Lazy<CodelistItem> _codelistItem1;
        private Lazy<CodelistItem> _codelistItem2;
        private Lazy<CodelistItem> _codelistItem3;
        private Lazy<CodelistItem> _codelistItem4;
        private Lazy<CodelistItem> _codelistItem5;
        private Lazy<CodelistItem> _codelistItem6;
        private Lazy<Customer> _customer;
        private Lazy<SalesTeam> _salesTeam;
        private Lazy<ICustomerInfo> _billTo;
        private Lazy<ICustomerInfo> _shipTo;
        private Lazy<ICustomerInfo> _payer;
        private Lazy<OneTimeCustomer> _oneTimeCustomer;
        private Lazy<PaymentTerm> _paymentTerm;
        private Lazy<CodelistItem> _costCenter;
        /// <summary>
        /// Plain field, unlike CostCenter. Edit passes it to cost center tracking when the draft
        /// has no cost center of its own.
        /// </summary>
        private CodelistItem _parentCostCenter;
        /// <summary>
        /// Created by the first ApplicableManualDiscounts read and kept afterwards.
        /// </summary>
        private ApplicableManualDiscountCollection _applicableManualDiscount;
        /// <summary>
        /// Created by the first Commitment read with this draft as owner.
        /// </summary>
        private EditableCommitment _commitment;
        private Lazy<DateTime?> _deliveryDate;
        private string _deliveryRemark;
        private string _identifier;
        private string _orderPoNumber;
        private string _stringField;
        private int? _integerField;
        private decimal? _decimalField;
        private string _note;
        private byte[] _signature;

        /// <summary>
        /// Cached commitment of the stored final order with the same internal id. Null means not
        /// loaded yet, and zero means loaded with no commitment found. SaveAsFinal clears this
        /// field and the two below, so the next GetOriginalTotalSpentAmount reloads them.
        /// </summary>
        private decimal? _finalOrderTotalCommitment;
        private Budget _finalOrderCommitmentBudget;
        private BudgetSpendingCollection _finalOrderBudgetSpendings;

        /// <summary>
        /// Pending manual discount requests, guarded by locking the list itself. Each request is
        /// removed once ManualDiscountRequestFinished has handed it its discounts.
        /// </summary>
        private List<ManualDiscountProductRequest> _manualDiscountProductRequests = new List<ManualDiscountProductRequest>();
        /// <summary>
        /// Set by the private Edit and never cleared in this class. CheckIfIsEditable tests it to
        /// guard most mutating members, and the Type setter refuses changes once it is set.
        /// </summary>
        private bool _openEdit;
        /// <summary>
        /// Set after a successful SaveAsFinal. From then on a second SaveAsFinal, or any
        /// SaveAsDraft, throws.
        /// </summary>
        private bool _isSaveAsFinal;
        /// <summary>
        /// Makes InitAvailableProducts build the initial product set only once per instance.
        /// </summary>
        private bool _isInitAvailableProducts;
        /// <summary>
        /// Chooses in Edit what a draft built from a source order keeps: discounts, the delivery
        /// date check, or a reset of wholesaler and delivery date to defaults.
        /// </summary>
        private OrderDraftInitializationDataType _initializationDataType;
        /// <summary>
        /// Temporary key for the product set recalculated after a header change. The set stays
        /// under this key until ReInitAvailableProducts moves it to this draft or drops it. Null
        /// means nothing is pending.
        /// </summary>
        private string _recalculateOrderInternalIdForAvailableProducts;
        /// <summary>
        /// Cache for IsOfInTransitRelatedOrderType. Only that getter assigns it, after its first
        /// query.
        /// </summary>
        private bool? _isOfInTransitRelatedOrderType;
        /// <summary>
        /// True only when the draft was opened from the temporary tables; Edit then skips
        /// initialization and only restarts pricing. ExecuteAfterInitialization clears it so the
        /// copy branch runs instead.
        /// </summary>
        private bool _isCreatedFromTemporary;
        private readonly Lazy<ReadOnlyOrderItemCollection> _readOnlyOrderRowCollection;
        private readonly bool _isCreatedFromFinal;

        #endregion Private Fields

        #region Private Statements

        /// <summary>
        /// Reads a stored order by ORD_TID together with its extension row. TotalNettoWeight sums
        /// quantity times the net weight of the row's unit, counting a missing weight as zero: 3
        /// units at 0.5 plus 2 units without a weight give 1.5. Rows whose unit has no ProdPackU
        /// entry drop out of that inner join. TotalNumberOfEaches sums quantity times eaches per
        /// unit, so 2 cases of 12 give 24. The signature is the newest logged one dated no earlier
        /// than the latest log entry with the created status. With no such entry the date
        /// comparison is against null, and the signature reads as null.
        /// </summary>
        private const string OrderStatement = @"
         select Order_tab.ORD_TID as OrderInternalId,
                Order_tab.ORD_RealID as ExternalId,
                Order_tab.ORD_OrderID as OrderNumber,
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
                Order_tab.ORD_RoundSum as RoundTotalValue,
                (select sum(OrderRow.ORDR_QTY * OrderRow.ORDR_UNITQTY)
                  from OrderRow
                 where OrderRow.ORD_TID = Order_tab.ORD_TID) as TotalNumberOfEaches,
                Order_tab.ORD_Type as OrdType,
                Order_tab.ORD_TemplateInternalID as TemplateInternalId,
                Order_tab.ORD_Delivery as OrdDelivery,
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
                Order_tabExt.ORDE_Note as OrdNote,
                Order_tab.APP_ID as ActivityId,
                Order_tab.USR_ID as UserId,
                Order_tab.CUS_ID as CustomerId,
                Order_tab.ST_ID as SalesTeamId,
                Order_tab.ORD_DeliveryDate as OrdDeliveryDate,
                Order_tab.ORD_BillTo_ID as OrdBillTo,
                Order_tab.ORD_ShipTo_ID as OrdShipTo,
                Order_tab.ORD_Payer_ID as OrdPayer,
                Order_tab.DST_ID as WholesalerId,
                Order_tab.PT_ID as PaymentTermInternalId,
                (select Order_tabLog.ORDL_Signature
                   from Order_tabLog
                  where Order_tabLog.ORD_TID = Order_tab.ORD_TID
                    and Order_tabLog.ORDL_Signature is not null
                    and Order_tabLog.ORDL_Date >= (select Order_tabLog.ORDL_Date from Order_tabLog
                                                     where Order_tabLog.ORDL_Status = @statusCreated
                                                       and Order_tabLog.ORD_TID = Order_tab.ORD_TID
                                                     order by Order_tabLog.ORDL_Date desc
                                                     limit 1)
                  order by Order_tabLog.ORDL_Date desc
                  limit 1
                ) as OrdSignature,
                Order_tab.ORD_LastChange as LastChangedDate,
                Order_tab.ORD_CostCenter as CostCenter,
                Order_tab.ORD_ExternalyPriced as ExternalyPriced,
                Order_tab.TRIP_ID as TripId
         from Order_tab
         left outer join Order_tabExt
           on Order_tabExt.ORD_TID = Order_tab.ORD_TID
        where Order_tab.ORD_TID = @ordTid";

        /// <summary>
        /// Reads a draft from the temporary tables using the column names of OrderStatement, so
        /// FillFieldsFromDataReader serves both. Activity, user, last change, cost center and trip
        /// still come from Order_tab, joined on the given order id. With a null order id the status
        /// test is skipped. With an id, a row comes back only if that Order_tab row has the draft
        /// status, so a missing or non-draft order yields no row. ExternalyPriced is the constant 0
        /// here.
        /// </summary>
        private const string TemporaryOrderStatement = @"
         select Order_tab.ORD_TID as OrderInternalId,
                Order_tab.ORD_RealID as ExternalId,
                TemporaryOrder.OrderNumber as OrderNumber,
                TemporaryOrder.TotalWeight as TotalWeight,
                (select sum(TemporaryOrderItem.Quantity * coalesce(ProdPackU.PPU_NWeight,0))
                   from TemporaryOrderItem
                        join ProdPackU
                          on ProdPackU.PRD_ID = TemporaryOrderItem.ProductInternalId
                         and ProdPackU.PPU_Name = TemporaryOrderItem.UoM
                  where TemporaryOrderItem.OrderInternalId = TemporaryOrder.OrderInternalId) as TotalNettoWeight,
                TemporaryOrder.TotalVolume as TotalVolume,
                TemporaryOrder.TotalValue as TotalValue,  
                TemporaryOrder.TotalValueWithoutVAT as TotalValueWithoutVAT,
                TemporaryOrder.TotalValueWithoutDiscountsAndVAT as TotalValueWithoutDiscountsAndVAT,
                TemporaryOrder.RoundTotalValue as RoundTotalValue,
                (select sum(TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM)
                   from TemporaryOrderItem
                  where TemporaryOrderItem.OrderInternalId = TemporaryOrder.OrderInternalId) as TotalNumberOfEaches,
                TemporaryOrder.OrderType as OrdType,
                TemporaryOrder.TemplateInternalId as TemplateInternalId,
                TemporaryOrder.DeliveryRemark as OrdDelivery,
                TemporaryOrder.Codelist1 as Codelist1,
                TemporaryOrder.Codelist2 as Codelist2,
                TemporaryOrder.Codelist3 as Codelist3,
                TemporaryOrder.Codelist4 as Codelist4,
                TemporaryOrder.Codelist5 as Codelist5,
                TemporaryOrder.Codelist6 as Codelist6,
                TemporaryOrder.Identifier as OrdIdentifier,
                TemporaryOrder.PONumber as OrdOrderPONumber,
                TemporaryOrder.ReservedText as OrdTextField,
                TemporaryOrder.ReservedInteger as OrdIntegerField,
                TemporaryOrder.ReservedDecimal as OrdDecimalField,
                TemporaryOrder.Note as OrdNote,
                Order_tab.APP_ID as ActivityId,
                Order_tab.USR_ID as UserId,
                TemporaryOrder.CustomerInternalId as CustomerId,
                TemporaryOrder.SalesTeamInternalId as SalesTeamId,
                TemporaryOrder.DeliveryDate as OrdDeliveryDate,
                TemporaryOrder.BillToInternalId as OrdBillTo,
                TemporaryOrder.ShipToInternalId as OrdShipTo,
                TemporaryOrder.PayerInternalId as OrdPayer,
                TemporaryOrder.WholesalerInternalId as WholesalerId,
                TemporaryOrder.PaymentTermInternalId as PaymentTermInternalId,
                TemporaryOrder.CustomerSignature as OrdSignature,
                Order_tab.ORD_LastChange as LastChangedDate,
                Order_tab.ORD_CostCenter as CostCenter,
                0 as ExternalyPriced,
                Order_tab.TRIP_ID as TripId
          from TemporaryOrder
          left outer join Order_tab
            on Order_tab.ORD_TID = @orderInternalId
         where TemporaryOrder.OrderInternalId = @temporaryOrderInternalId
           and (   @orderInternalId is null
                or Order_tab.ORD_Status = @ordStatus)";

        /// <summary>
        /// Rereads the header values that pricing and header edits change in the temporary tables.
        /// It leaves out net weight, partners, wholesaler, type and ids, so RefreshOrderDraft keeps
        /// those as they are.
        /// </summary>
        private const string RefreshTemporaryOrderStatement = @"
         select TemporaryOrder.OrderInternalId as OrderInternalId,
                TemporaryOrder.OrderNumber as OrderNumber,
                TemporaryOrder.TotalWeight as TotalWeight,
                TemporaryOrder.TotalVolume as TotalVolume,
                TemporaryOrder.TotalValue as TotalValue,  
                TemporaryOrder.TotalValueWithoutVAT as TotalValueWithoutVAT,
                TemporaryOrder.TotalValueWithoutDiscountsAndVAT as TotalValueWithoutDiscountsAndVAT,
                TemporaryOrder.RoundTotalValue as RoundTotalValue,
                TemporaryOrder.DeliveryDate as DeliveryDate,
                (select sum(TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM)
                   from TemporaryOrderItem
                  where TemporaryOrderItem.OrderInternalId = TemporaryOrder.OrderInternalId) as TotalNumberOfEaches,
                TemporaryOrder.DeliveryRemark as OrdDelivery,
                TemporaryOrder.Codelist1 as Codelist1,
                TemporaryOrder.Codelist2 as Codelist2,
                TemporaryOrder.Codelist3 as Codelist3,
                TemporaryOrder.Codelist4 as Codelist4,
                TemporaryOrder.Codelist5 as Codelist5,
                TemporaryOrder.Codelist6 as Codelist6,
                TemporaryOrder.Identifier as OrdIdentifier,
                TemporaryOrder.PONumber as OrdOrderPONumber,
                TemporaryOrder.ReservedText as OrdTextField,
                TemporaryOrder.ReservedInteger as OrdIntegerField,
                TemporaryOrder.ReservedDecimal as OrdDecimalField,
                TemporaryOrder.Note as OrdNote,
                TemporaryOrder.CustomerSignature as OrdSignature, 
                TemporaryOrder.PaymentTermInternalId as PaymentTermInternalId
           from TemporaryOrder
          where TemporaryOrder.OrderInternalId = @temporaryOrderInternalId";

        /// <summary>
        /// Only the partner, wholesaler and delivery-date columns of a stored order, read by
        /// FillInitializationFields.
        /// </summary>
        private const string InitOrderStatement = @"
         select Order_tab.ORD_DeliveryDate as OrdDeliveryDate,
                Order_tab.ORD_BillTo_ID as OrdBillTo,
                Order_tab.ORD_ShipTo_ID as OrdShipTo,
                Order_tab.ORD_Payer_ID as OrdPayer,
                Order_tab.DST_ID as WholesalerId
         from Order_tab
         where Order_tab.ORD_TID = @ordTid";

        /// <summary>
        /// Returns a row when at least one product listed for the customer in the sales team is
        /// also in this draft's available product set.
        /// </summary>
        private const string OnlyAvailableOrderListedProductsStatement = @"
         select 1
           from Customer
          where Customer.CUS_ID = @cusId
            and exists(select 1
                         from ListedProducts
                              join TemporaryOrderAvailableProducts
                                on TemporaryOrderAvailableProducts.OrderInternalId = @orderInternalId 
                               and TemporaryOrderAvailableProducts.ProductInternalId = ListedProducts.ProductId
                        where ListedProducts.CustomerId = Customer.CUS_ID
                          and ListedProducts.SalesTeamId = @stId)";

        /// <summary>
        /// Reads whether the document type configuration marks the given order type as in-transit
        /// related.
        /// </summary>
        private const string InTransitDocumentType = @"
         select DocumentTypeConfiguration.DTC_InTransitRelated as InTransitRelated
           from DocumentTypeConfiguration 
          where DocumentTypeConfiguration.CL_ID = @clId
            and DocumentTypeConfiguration.CL_Key = @clKey;";

        /// <summary>
        /// Returns a row when the customer has at least one product with a customer-specific
        /// external code in the sales team.
        /// </summary>
        private const string ExistsCustomerProductCodeStatement = @"
         select 1
         from ProductIdMappingView
         where CustomerId = @customerId
           and SalesTeamId = @salesTeamId
           and ProductExternalId is not null
         limit 1;";

        /// <summary>
        /// Returns a row when a temporary order exists under the id and the Order_tab row with the
        /// same id is either missing or still has the draft status.
        /// </summary>
        private const string CheckTemporaryInternalIdStatement = @"
         select 1
         from TemporaryOrder
          left outer join Order_tab
            on Order_tab.ORD_TID = @temporaryOrderInternalId
         where TemporaryOrder.OrderInternalId = @temporaryOrderInternalId
         and (   Order_tab.ORD_TID is null
                         or Order_tab.ORD_Status = @ordStatus)
         limit 1;";

        #endregion Private Statements

        #region Internal Properties and Fields
        /// <summary>
        /// Every constructor path sets this to an empty dictionary through
        /// InitializeIgnoredSecondaryTerritoryUserAllowance. This class only creates it and never
        /// adds entries.
        /// </summary>
        internal Dictionary<BudgetDiscountIdentifier, List<BudgetData>> BudgetDiscountIgnoredSecondaryTerritoryUserAllowance { get; private set; }
        /// <summary>
        /// The repository is created on first access with this draft as owner. The new-draft
        /// constructor forces it while it binds the default partner lazies.
        /// </summary>
        internal OrderInitializationRepository OrderInitializationRepository
        {
            get
            {
                return _orderInitializationRepository.Value;
            }
        }
        /// <summary>
        /// Set by ExecuteAfterInitialization. A non-null value sends Edit down the branch that
        /// copies rows from that source order.
        /// </summary>
        internal int? InitializationSourceOrderInternalId { get; private set; }
        /// <summary>
        /// Created by the private Edit. Members that read it, such as IsPricingRunning,
        /// InitializePricing and WaitUntilAllOperationsFinish, depend on Edit having run.
        /// </summary>
        internal CommonPricingRepository CommonPricingRepository { get; set; }
        internal IPricing Pricing { get; set; }
        /// <summary>
        /// Rounded total from the header row. Unlike TotalValue and its siblings, it stays null
        /// when the column is null.
        /// </summary>
        internal decimal? RoundTotalValue { get; set; }
        /// <summary>
        /// FillFieldsFromDataReader sets up the first Lazy, which resolves the stored id through
        /// the cost center codelist. Assigning wraps the new value in a fresh Lazy.
        /// </summary>
        internal override CodelistItem CostCenter
        {
            get
            {
                return _costCenter.Value;
            }
            set
            {
                _costCenter = new Lazy<CodelistItem>(() => value);
            }
        }

        internal override CodelistItem ParentCostCenter
        {
            get
            {
                return _parentCostCenter;
            }
            set
            {
                _parentCostCenter = value;
            }
        }

        #endregion

        /// <summary>
        /// Configuration of the initial product set. Type picks built-in or custom sets, Id names
        /// the set, and the exclusion flags and group id go to the repository call that fills it.
        /// </summary>
        internal struct InitialSetOfProductsParameters
        {
            internal string Type;
            internal string Id;
            internal bool ExcludingTradeAssets;
            internal bool ExcludingService;
            internal bool ExcludingVirtual;
            internal int? GroupInternalId;
        }

        #region Events

        /// <summary>
        /// Declared with new, so these hide the base class events. Handlers added through an
        /// Order-typed reference attach to the base events, which ChangePricesOrder and
        /// ChangePricesOrderItem do not raise.
        /// </summary>
        public new event EventHandler PricesChanged;
        public new event EventHandler<int> PricesChangedOrderItem;
        /// <summary>
        /// Raised by PricingInitFinished.
        /// </summary>
        public event EventHandler PricingInitilizationFinished;
        /// <summary>
        /// Raised by FinishExternalPricing, after IsExternalyPriced has been updated for a
        /// successful result.
        /// </summary>
        public event EventHandler<NotifyExternalPricingFinishedEventArgs> ExternalPricingFinished;
        /// <summary>
        /// Raised by SetPaymentTerm each time a term is stored, including one derived from a new
        /// payer.
        /// </summary>
        public event EventHandler PaymentTermRefreshNeeded;

        /// <summary>
        /// ItemChanged and ItemAdded are raised through OnItemChanged and OnItemAdded.
        /// </summary>
        public event EventHandler<EditableOrderItem> ItemChanged;
        public event EventHandler<EditableOrderItem> ItemAdded;

        #endregion

        #region Statuses

        /// <summary>
        /// Status value matched against Order_tab in the SQL, to accept only orders that are still
        /// drafts.
        /// </summary>
        internal static string StatusIdentifier => "Draft";
        
        #endregion
        
        #region Constructors
        /// <summary>
        /// Opens a draft saved in the temporary tables, optionally tied to a stored draft order. It
        /// throws RecordNotFoundException when the temporary row is missing, or when the linked
        /// order is missing or no longer a draft.
        /// </summary>
        public OrderDraft(string temporaryOrderInternalId, int? orderInternalId, bool isExternalyPriced, CodelistItem parentCostCenter = null)
        {
            _isCreatedFromTemporary = true;
            _temporaryOrderInternalId = temporaryOrderInternalId;
            _parentCostCenter = parentCostCenter;

            _orderRepository = new Lazy<OrderRepository>(() => new OrderRepository());
            _orderPrintingRepository = new Lazy<OrderPrintingRepository>(() => new OrderPrintingRepository());
            _orderInitializationRepository = new Lazy<OrderInitializationRepository>(() => new OrderInitializationRepository(this));
            
            // The order id may be null; the statement then loads the temporary row alone.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
               TemporaryOrderStatement,
               true,
               new DbIntParameter("orderInternalId", orderInternalId),
               new DbStringParameter("ordStatus", StatusIdentifier, true),
               new DbStringParameter("temporaryOrderInternalId", temporaryOrderInternalId, true))
           )
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                // No fallback customer is passed, so a null customer column leaves Customer null.
                FillFieldsFromDataReader(dataReaderRow, null);
            }

            // Codelist choices are built for SalesTeam, so these lazies are created only after
            // FillFieldsFromDataReader has set the sales team.
            _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist1, SalesTeam));
            _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist2, SalesTeam));
            _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist3, SalesTeam));
            _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist4, SalesTeam));
            _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist5, SalesTeam));
            _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist6, SalesTeam));
            _campaignCollection = new Lazy<CampaignCollection>(() => new CampaignCollection(this));
            _editableOrderRowCollection = new Lazy<EditableOrderItemCollection>(() => new EditableOrderItemCollection(this));
            _copyOrderRepository = new Lazy<CopyOrderRepository>(() => new CopyOrderRepository());
            _validationManager = new Lazy<ValidationManager>(() => new ValidationManager(this));
            _externalPricingRepository = new Lazy<ExternalPricingRepository>(() => new ExternalPricingRepository(this));
            _availableProductCollection = new Lazy<OrderProductCollection>(() => new OrderProductCollection(this));
            ReturnableProductRepository = new Lazy<ReturnableProductRepository>(() => new ReturnableProductRepository(this));
            _readOnlyOrderRowCollection = new Lazy<ReadOnlyOrderItemCollection>(() => new ReadOnlyOrderItemCollection(this, false));
            _entryValidationRepository = new EntryValidationRepository();
            // Set after FillFieldsFromDataReader, which read the constant 0 of the temporary
            // statement as false, so the caller's flag wins.
            IsExternalyPriced = isExternalyPriced;
            IsInitOrder = true;
            _initializationDataType = OrderDraftInitializationDataType.All;
            // The validation manager was created lazily just above. It is reset so that no earlier
            // result survives the load.
            ValidationManager.ResetAllValidation();
			
			CreateGenInfo();

            // Prepares the budget territory lookups. They read User and Customer only when first
            // used.
            InitializeIgnoredSecondaryTerritoryUserAllowance();
        }

        /// <summary>
        /// Loads a stored order by internal id so it can be edited as a draft, with the id in text
        /// form as the temporary key. The customer argument is used only when the stored row has no
        /// customer. A missing order throws RecordNotFoundException.
        /// </summary>
        internal OrderDraft(Customer customer, int orderInternalId, bool isCreatedFromFinal = false)
        {
            _temporaryOrderInternalId = orderInternalId.ToString();
            // Converts the created status to its database value for the signature subquery.
            var orderStatusToDbValueConverter = new OrderStatusToDbValueConverter();
            _orderRepository = new Lazy<OrderRepository>(() => new OrderRepository());
            _orderPrintingRepository = new Lazy<OrderPrintingRepository>(() => new OrderPrintingRepository());
            _orderInitializationRepository = new Lazy<OrderInitializationRepository>(() => new OrderInitializationRepository(this));
            ReturnableProductRepository = new Lazy<ReturnableProductRepository>(() => new ReturnableProductRepository(this));
            // Kept so SaveAsDraft can refuse drafts opened from a final order.
            _isCreatedFromFinal = isCreatedFromFinal;
            _isCreatedFromTemporary = false;
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
               OrderStatement,
               true,
               new DbIntParameter("ordTid", orderInternalId),
               new DbStringParameter("statusCreated", orderStatusToDbValueConverter.Convert(OrderStatus.Created), true))
           )
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow, customer);
            }
            _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist1, SalesTeam));
            _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist2, SalesTeam));
            _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist3, SalesTeam));
            _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist4, SalesTeam));
            _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist5, SalesTeam));
            _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist6, SalesTeam));
            _campaignCollection = new Lazy<CampaignCollection>(() => new CampaignCollection(this));
            _editableOrderRowCollection = new Lazy<EditableOrderItemCollection>(() => new EditableOrderItemCollection(this));
            _copyOrderRepository = new Lazy<CopyOrderRepository>(() => new CopyOrderRepository());
            _validationManager = new Lazy<ValidationManager>(() => new ValidationManager(this));
            _externalPricingRepository = new Lazy<ExternalPricingRepository>(() => new ExternalPricingRepository(this));
            _availableProductCollection = new Lazy<OrderProductCollection>(() => new OrderProductCollection(this));
            _readOnlyOrderRowCollection = new Lazy<ReadOnlyOrderItemCollection>(() => new ReadOnlyOrderItemCollection(this, false));
            _entryValidationRepository = new EntryValidationRepository();
            _initializationDataType = OrderDraftInitializationDataType.All;

            InitializeIgnoredSecondaryTerritoryUserAllowance();
        }

        /// <summary>
        /// Starts a new draft from an activity. The chained constructor takes trip and user from
        /// the activity, then the activity and parent cost center are stored here. The activity
        /// must not be null, because its Trip and User are read before this body runs.
        /// </summary>
        internal OrderDraft(Customer customer,
            SalesTeam salesTeam,
            CodelistItem orderType,
            CustomerActivity activity,
            CodelistItem parentCostCenter = null)
            : this(customer, salesTeam, orderType, activity.Trip, activity.User)
        {
            _parentCostCenter = parentCostCenter;

            // Replaces the null activity set by the chained constructor.
            _activity = new Lazy<CustomerActivity>(() => activity);
        }

        /// <summary>
        /// Starts a new draft for a customer and sales team. It throws InvalidOperationException
        /// when the customer's sales-team data reports blocked orders. Nothing is written to the
        /// temporary tables here; Edit inserts the header row later.
        /// </summary>
        internal OrderDraft(Customer customer,
            SalesTeam salesTeam,
            CodelistItem orderType,
            Trip trip,
            User user)
        {
            var storedProcedureResult = customer.GetSTData(salesTeam);

            if (storedProcedureResult.HasOrdersBlocked)
            {
                throw new InvalidOperationException("Can not add order because customer has blocking orders!");
            }

            // A fresh GUID keys the new draft in the temporary tables.
            _temporaryOrderInternalId = Guid.NewGuid().ToString();
            _isCreatedFromTemporary = false;
            
            OrderTypeInternal = new Lazy<CodelistItem>(() => orderType);

            _orderRepository = new Lazy<OrderRepository>(() => new OrderRepository());
            _orderPrintingRepository = new Lazy<OrderPrintingRepository>(() => new OrderPrintingRepository());
            _orderInitializationRepository = new Lazy<OrderInitializationRepository>(() => new OrderInitializationRepository(this));
            ReturnableProductRepository = new Lazy<ReturnableProductRepository>(() => new ReturnableProductRepository(this));

            _activity = new Lazy<CustomerActivity>(() => null);
            _trip = new Lazy<Trip>(() => trip);
            UserInternal = new Lazy<User>(() => user);

            _customer = new Lazy<Customer>(() => customer);
            _salesTeam = new Lazy<SalesTeam>(() => salesTeam);

            // These method groups are bound now, which already creates the initialization
            // repository. Each default is computed only when its partner is first read.
            WholesalerInternal = new Lazy<Customer>(_orderInitializationRepository.Value.GetDefaultWholesaler);
            _billTo = new Lazy<ICustomerInfo>(_orderInitializationRepository.Value.GetDefaultBillTo);
            _shipTo = new Lazy<ICustomerInfo>(_orderInitializationRepository.Value.GetDefaultShipTo);
            _payer = new Lazy<ICustomerInfo>(_orderInitializationRepository.Value.GetDefaultPayer);
            // Reading _payer.Value forces the default payer now, so the payment term follows it.
            // PaymentTermRefreshNeeded fires here before any handler could subscribe.
            UpdatePaymentTermBasedOnNewPayer(_payer.Value);
            _deliveryDate = new Lazy<DateTime?>(_orderInitializationRepository.Value.GetDefaultDeliveryDate);

            // New drafts start with empty codelist values; Edit fills the defaults through
            // InitOrderHeaderOtherFields.
            _codelistItem1 = new Lazy<CodelistItem>(() => null);
            _codelistItem2 = new Lazy<CodelistItem>(() => null);
            _codelistItem3 = new Lazy<CodelistItem>(() => null);
            _codelistItem4 = new Lazy<CodelistItem>(() => null);
            _codelistItem5 = new Lazy<CodelistItem>(() => null);
            _codelistItem6 = new Lazy<CodelistItem>(() => null);

            _oneTimeCustomer = new Lazy<OneTimeCustomer>(() => null);

            _costCenter = new Lazy<CodelistItem>(() => null);

            _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist1, SalesTeam));
            _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist2, SalesTeam));
            _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist3, SalesTeam));
            _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist4, SalesTeam));
            _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist5, SalesTeam));
            _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderCodelist6, SalesTeam));
            _campaignCollection = new Lazy<CampaignCollection>(() => new CampaignCollection(this));
            _editableOrderRowCollection = new Lazy<EditableOrderItemCollection>(() => new EditableOrderItemCollection(this));
            _validationManager = new Lazy<ValidationManager>(() => new ValidationManager(this));
            _copyOrderRepository = new Lazy<CopyOrderRepository>(() => new CopyOrderRepository());
            _externalPricingRepository = new Lazy<ExternalPricingRepository>(() => new ExternalPricingRepository(this));
            _availableProductCollection = new Lazy<OrderProductCollection>(() => new OrderProductCollection(this));
            _readOnlyOrderRowCollection = new Lazy<ReadOnlyOrderItemCollection>(() => new ReadOnlyOrderItemCollection(this, false));
            _entryValidationRepository = new EntryValidationRepository();
            _initializationDataType = OrderDraftInitializationDataType.All;

            InitializeIgnoredSecondaryTerritoryUserAllowance();
        }
        #endregion

        #region Public Props

        public CodelistItem Type
        {
            get
            {
                return OrderTypeInternal.Value;
            }
            // Changing the order type is allowed only before editing is opened. The configuration
            // is reloaded and the partner fields are re-read from the stored order, or set to
            // defaults when no stored order exists.
            set
            {
                if (_openEdit)
                {
                    throw new InvalidOperationException();
                }

                // A change happens only when the type differs: from null to a value, or from a
                // value to a different value or null. Setting null over null, or an equal type,
                // does nothing.
                if ((OrderTypeInternal.Value == null && value != null)
                    || ((OrderTypeInternal.Value != null && !OrderTypeInternal.Value.Equals(value))))
                {
                    OrderTypeInternal = new Lazy<CodelistItem>(() => value);
                    OrderConfigurationRepository.Value.InitConfiguration();
                    FillInitializationFields(true);
                    ValidationManager.ResetAllValidation();
                }
            }
        }

        public DateTime? LastChangedDate { get; internal set; }

        /// <summary>
        /// Stores the bill-to partner. A regular customer is only recorded on the header, while a
        /// one-time customer is bound to this draft and kept in the temporary one-time table under
        /// the bill-to role. Pricing is not restarted, unlike for ShipTo and Payer.
        /// </summary>
        public ICustomerInfo BillTo
        {
            get
            {
                return _billTo.Value;
            }
            set
            {
                CheckIfIsEditable();

                // Replacing an existing partner: clearing it removes the stored one-time record of
                // this role. A one-time customer over another one-time customer updates that
                // record, and over a regular customer it inserts one.
                if (_billTo.Value != null)
                {
                    if (value == null)
                    {
                        OrderTemporaryRepository.Value.RemoveTemporaryOneTimeCustomer(TemporaryOrderInternalId, OrderCustomerInfoType.BillTo);
                    }
                    else if (value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        ((OneTimeCustomer)value).SetForOrderDraft(this);
                        if (_billTo.Value.Type == CustomerInfoType.OneTimeCustomer)
                        {
                            OrderTemporaryRepository.Value.UpdateTemporaryOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.BillTo);
                        }
                        else
                        {
                            OrderTemporaryRepository.Value.InsertOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.BillTo);
                        }
                    }
                }
                else
                {
                    // No previous partner, so only a one-time customer needs a record inserted.
                    if (value != null && value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        ((OneTimeCustomer)value).SetForOrderDraft(this);
                        OrderTemporaryRepository.Value.InsertOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.BillTo);
                    }
                }
                // The field is replaced before the header update, so the getter returns the new
                // partner from here on.
                _billTo = new Lazy<ICustomerInfo>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderBillTo(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Same one-time handling as BillTo under the ship-to role, followed by a pricing restart
        /// and a validation reset.
        /// </summary>
        public ICustomerInfo ShipTo
        {
            get
            {
                return _shipTo.Value;
            }
            set
            {
                CheckIfIsEditable();

                if (_shipTo.Value != null)
                {
                    if (value == null)
                    {
                        OrderTemporaryRepository.Value.RemoveTemporaryOneTimeCustomer(TemporaryOrderInternalId, OrderCustomerInfoType.ShipTo);
                    }
                    else if (value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        ((OneTimeCustomer)value).SetForOrderDraft(this);
                        if (_shipTo.Value.Type == CustomerInfoType.OneTimeCustomer)
                        {
                            OrderTemporaryRepository.Value.UpdateTemporaryOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.ShipTo);
                        }
                        else
                        {
                            OrderTemporaryRepository.Value.InsertOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.ShipTo);
                        }
                    }
                }
                else
                {
                    if (value != null && value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        ((OneTimeCustomer)value).SetForOrderDraft(this);
                        OrderTemporaryRepository.Value.InsertOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.ShipTo);
                    }
                }
                _shipTo = new Lazy<ICustomerInfo>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderShipTo(TemporaryOrderInternalId, value);
                // CheckIfIsEditable above has ensured Edit ran, so CommonPricingRepository exists
                // for this call.
                InitializePricing();
                ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Same one-time handling under the payer role. A new payer also replaces the payment term
        /// before pricing restarts.
        /// </summary>
        public ICustomerInfo Payer
        {
            get
            {
                return _payer.Value;
            }
            set
            {
                CheckIfIsEditable();

                if (_payer.Value != null)
                {
                    if (value == null)
                    {
                        OrderTemporaryRepository.Value.RemoveTemporaryOneTimeCustomer(TemporaryOrderInternalId, OrderCustomerInfoType.Payer);
                    }
                    else if (value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        ((OneTimeCustomer)value).SetForOrderDraft(this);
                        if (_payer.Value.Type == CustomerInfoType.OneTimeCustomer)
                        {
                            OrderTemporaryRepository.Value.UpdateTemporaryOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.Payer);
                        }
                        else
                        {
                            OrderTemporaryRepository.Value.InsertOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.Payer);
                        }
                    }
                }
                else
                {
                    if (value != null && value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        ((OneTimeCustomer)value).SetForOrderDraft(this);
                        OrderTemporaryRepository.Value.InsertOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.Payer);
                    }
                }
                _payer = new Lazy<ICustomerInfo>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderPayer(TemporaryOrderInternalId, value);
                // The term is stored before InitializePricing runs, so pricing starts with the
                // term derived from the new payer.
                UpdatePaymentTermBasedOnNewPayer(value);
                InitializePricing();
                ValidationManager.ResetAllValidation();

            }
        }

        /// <summary>
        /// One-time sold-to data. The value is typed OneTimeCustomer, so a non-null value is bound
        /// to this draft and inserted or updated under the sold-to role, and clearing it removes
        /// the stored record. No header column is written and pricing is not restarted.
        /// </summary>
        public OneTimeCustomer OneTimeCustomer
        {
            get
            {
                return _oneTimeCustomer.Value;
            }
            set
            {
                CheckIfIsEditable();

                if (_oneTimeCustomer.Value != null)
                {
                    if (value == null)
                    {
                        OrderTemporaryRepository.Value.RemoveTemporaryOneTimeCustomer(TemporaryOrderInternalId, OrderCustomerInfoType.SoldTo);
                    }
                    else if (value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        value.SetForOrderDraft(this);
                        OrderTemporaryRepository.Value.UpdateTemporaryOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.SoldTo);
                    }
                }
                else
                {
                    if (value != null && value.Type == CustomerInfoType.OneTimeCustomer)
                    {
                        value.SetForOrderDraft(this);
                        OrderTemporaryRepository.Value.InsertOneTimeCustomer(TemporaryOrderInternalId, value, OrderCustomerInfoType.SoldTo);
                    }
                }
                _oneTimeCustomer = new Lazy<OneTimeCustomer>(() => value);
                ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Built lazily for this draft; ReInitAvailableProducts swaps in a new instance after
        /// moving the recalculated product rows.
        /// </summary>
        public OrderProductCollection AvailableProducts
        {
            get
            {
                return _availableProductCollection.Value;
            }
        }

        /// <summary>
        /// Set by RecalculateSomeProductsChangedBasedOnChangedOrderHeader after a delivery date or
        /// wholesaler change, and cleared by ReInitAvailableProducts.
        /// </summary>
        public bool AreSomeOrderedProductsRemovedBasedOnChangedOrderHeader { get; private set; }

        public bool AreSomeProductsChangedBasedOnChangedOrderHeader { get; private set; }

        /// <summary>
        /// Set once the initial product set has been chosen from the customer's listing type.
        /// </summary>
        public bool HasProductsBasedOnCustomerListingType { get; private set; }

        /// <summary>
        /// Keeps only the date part, so a value at 15:30 is stored as midnight of that day. It then
        /// refreshes the base price order and pricing and recalculates the available products under
        /// a side key, leaving the flags for ReInitAvailableProducts.
        /// </summary>
        public DateTime? DeliveryDate
        {
            get
            {
                return _deliveryDate.Value;
            }
            set
            {
                CheckIfIsEditable();

                DateTime? deliveryDate = value == null ? (DateTime?)null : value.Value.Date;
                _deliveryDate = new Lazy<DateTime?>(() => deliveryDate);
                OrderTemporaryRepository.Value.UpdateOrderDeliveryDate(TemporaryOrderInternalId, deliveryDate);
                OrderTemporaryRepository.Value.SetBasePriceOrder(this);
                InitializePricing();
                ValidationManager.ResetAllValidation();
                RecalculateSomeProductsChangedBasedOnChangedOrderHeader();
            }
        }

        /// <summary>
        /// The configuration chooses between the delivery date and the current date and time. In
        /// delivery-date mode it is null while no delivery date is set.
        /// </summary>
        public DateTime? PricingDate
        {
            get
            {
                return Configuration.PricingDateMode.Equals(PricingDateMode.DeliveryDate)
                    ? DeliveryDate
                    : (DateTime?)CurrentDateTime.Instance.Get();
            }
        }

        public string DeliveryRemark
        {
            get
            {
                return _deliveryRemark;
            }
            set
            {
                CheckIfIsEditable();

                _deliveryRemark = value;
                OrderTemporaryRepository.Value.UpdateOrderDeliveryRemark(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Possible values for each of the six order codelists, built for the draft's sales team on
        /// first access.
        /// </summary>
        public CodelistItemCollection Codelist1PossibleValues
        {
            get
            {
                return _codelist1Collection.Value;
            }
        }

        public CodelistItemCollection Codelist2PossibleValues
        {
            get
            {
                return _codelist2Collection.Value;
            }
        }

        public CodelistItemCollection Codelist3PossibleValues
        {
            get
            {
                return _codelist3Collection.Value;
            }
        }

        public CodelistItemCollection Codelist4PossibleValues
        {
            get
            {
                return _codelist4Collection.Value;
            }
        }

        public CodelistItemCollection Codelist5PossibleValues
        {
            get
            {
                return _codelist5Collection.Value;
            }
        }

        public CodelistItemCollection Codelist6PossibleValues
        {
            get
            {
                return _codelist6Collection.Value;
            }
        }

        /// <summary>
        /// Each CodelistNValue setter runs the same steps: check editing, replace the lazy value,
        /// write that codelist column of the temporary header and reset validation. None of them
        /// restarts pricing.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelistItem1.Value;
            }
            set
            {
                CheckIfIsEditable();
                _codelistItem1 = new Lazy<CodelistItem>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderCodelist1(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public CodelistItem Codelist2Value
        {
            get
            {
                return _codelistItem2.Value;
            }
            set
            {
                CheckIfIsEditable();
                _codelistItem2 = new Lazy<CodelistItem>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderCodelist2(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public CodelistItem Codelist3Value
        {
            get
            {
                return _codelistItem3.Value;
            }
            set
            {
                CheckIfIsEditable();
                _codelistItem3 = new Lazy<CodelistItem>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderCodelist3(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public CodelistItem Codelist4Value
        {
            get
            {
                return _codelistItem4.Value;
            }
            set
            {
                CheckIfIsEditable();
                _codelistItem4 = new Lazy<CodelistItem>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderCodelist4(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public CodelistItem Codelist5Value
        {
            get
            {
                return _codelistItem5.Value;
            }
            set
            {
                CheckIfIsEditable();
                _codelistItem5 = new Lazy<CodelistItem>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderCodelist5(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public CodelistItem Codelist6Value
        {
            get
            {
                return _codelistItem6.Value;
            }
            set
            {
                CheckIfIsEditable();
                _codelistItem6 = new Lazy<CodelistItem>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderCodelist6(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Identifier, PO number, reserved text, integer and decimal fields and note use the same
        /// write-through pattern as the codelist values.
        /// </summary>
        public string Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                CheckIfIsEditable();
                _identifier = value;
                OrderTemporaryRepository.Value.UpdateOrderIdentifier(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public string OrderPONumber
        {
            get
            {
                return _orderPoNumber;
            }
            set
            {
                CheckIfIsEditable();
                _orderPoNumber = value;
                OrderTemporaryRepository.Value.UpdateOrderPoNumber(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public string TextField
        {
            get
            {
                return _stringField;
            }
            set
            {
                CheckIfIsEditable();
                _stringField = value;
                OrderTemporaryRepository.Value.UpdateOrderTextField(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public int? IntegerField
        {
            get
            {
                return _integerField;
            }
            set
            {
                CheckIfIsEditable();
                _integerField = value;
                OrderTemporaryRepository.Value.UpdateOrderIntegerField(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public decimal? DecimalField
        {
            get
            {
                return _decimalField;
            }
            set
            {
                CheckIfIsEditable();
                _decimalField = value;
                OrderTemporaryRepository.Value.UpdateOrderDecimalField(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                CheckIfIsEditable();
                _note = value;
                OrderTemporaryRepository.Value.UpdateOrderNote(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }

        public int? TemplateInternalId { get; internal set; }
        /// <summary>
        /// Besides the edit check, the setter throws when the signature mandatoriness for this
        /// draft is NotAllowed.
        /// </summary>
        public byte[] Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                CheckIfIsEditable();
                CheckIfSignatureIsAllowed();
                _signature = value;
                OrderTemporaryRepository.Value.UpdateOrderSignature(TemporaryOrderInternalId, value);
                ValidationManager.ResetAllValidation();
            }
        }
        public CustomerActivity Activity
        {
            get
            {
                return _activity.Value;
            }
        }

        /// <summary>
        /// Returns null both when no trip Lazy exists and when it holds null.
        /// </summary>
        public Trip Trip
        {
            get
            {
                if (_trip == null)
                {
                    return null;
                }
                return _trip.Value;
            }
        }

        public User User
        {
            get
            {
                return UserInternal.Value;
            }
        }

        /// <summary>
        /// Requires open editing. ReadOnlyOrderItems has no such check and serves reading outside
        /// editing.
        /// </summary>
        public EditableOrderItemCollection OrderItems
        {
            get
            {
                CheckIfIsEditable();
                return _editableOrderRowCollection.Value;
            }
        }

        public ReadOnlyOrderItemCollection ReadOnlyOrderItems
        {
            get
            {
                return _readOnlyOrderRowCollection.Value;
            }
        }

        /// <summary>
        /// Created on first access with a null second argument, then reused.
        /// </summary>
        public ApplicableManualDiscountCollection ApplicableManualDiscounts =>
            _applicableManualDiscount ?? (_applicableManualDiscount =
                new ApplicableManualDiscountCollection(this, null));

        /// <summary>
        /// The last full validation of the draft, filled by ValidateOrderOnServerSide and
        /// UpdateOrderValidation.
        /// </summary>
        public OrderValidation OrderValidation { get; set; } = new OrderValidation(true);

        /// <summary>
        /// Changing it refreshes the base price order and pricing and recalculates the available
        /// products, the same steps as DeliveryDate.
        /// </summary>
        [MandatoryField]
        public Customer Wholesaler
        {
            get
            {
                return WholesalerInternal.Value;
            }
            set
            {
                CheckIfIsEditable();
                WholesalerInternal = new Lazy<Customer>(() => value);
                OrderTemporaryRepository.Value.UpdateOrderWholesaler(TemporaryOrderInternalId, value);
                OrderTemporaryRepository.Value.SetBasePriceOrder(this);
                InitializePricing();
                ValidationManager.ResetAllValidation();
                RecalculateSomeProductsChangedBasedOnChangedOrderHeader();
            }
        }

        public override SalesTeam SalesTeam
        {
            get
            {
                return _salesTeam.Value;
            }
        }

        /// <summary>
        /// Reads CommonPricingRepository, which exists only after Edit.
        /// </summary>
        public bool IsPricingRunning
        {
            get { return CommonPricingRepository.IsPricingRunning; }
        }

        /// <summary>
        /// A manually set term is stored and announced through SetPaymentTerm before pricing
        /// restarts. A later Payer change overwrites it with the payer-derived term.
        /// </summary>
        public PaymentTerm PaymentTerm
        {
            get
            {
                return _paymentTerm.Value;
            }
            set
            {
                CheckIfIsEditable();
                SetPaymentTerm(value);
                InitializePricing();
                ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Created on first access and kept for the life of the draft.
        /// </summary>
        public EditableCommitment Commitment
        {
            get
            {
                return _commitment ?? (_commitment = new EditableCommitment(this));
            }

        }

        /// <summary>
        /// Comes from the external pricing repository. SaveAsFinal refuses to finish when it is
        /// Mandatory and the draft has not been priced externally.
        /// </summary>
        public ExternalPricingMode ExternalPricingMode
        {
            get { return _externalPricingRepository.Value.ExternalPricingMode; }
        }

        /// <summary>
        /// Loaded from the stored flag or the constructor argument. A successful external pricing
        /// sets it to true, and Edit sets it to false when it initializes a stored or new order.
        /// </summary>
        public bool IsExternalyPriced { get; internal set; }
        public override Customer Customer
        {
            get { return _customer.Value; }
        }

        public override string TemporaryOrderInternalId
        {
            get { return _temporaryOrderInternalId; }
        }

        /// <summary>
        /// Computed by the validation manager on every read. The Signature setter relies on it to
        /// reject signatures.
        /// </summary>
        public OrderSignatureMandatoriness SignatureMandatoriness
        {
            get { return ValidationManager.GetSignatureMandatoriness(); }
        }

        public CampaignCollection Campaigns
        {
            get
            {
                return _campaignCollection.Value;
            }
        }

        #endregion

        #region Internal Props
        internal override OrderType OrderType
        {
            get { return OrderType.OrderDraft; }
        }

        internal bool IsManualDiscountsRunning => CommonPricingRepository.IsManualDiscountsRunning;

        internal bool OpenEdit => _openEdit;

        internal bool IsCreatedFromTemporary => _isCreatedFromTemporary;

        internal ValidationManager ValidationManager => _validationManager.Value;

        /// <summary>
        /// Runs the query once with the current order type's codelist key, so Type must be set.
        /// ExecuteScalar&lt;bool&gt; always yields a value, so later reads return the cached
        /// result.
        /// </summary>
        internal bool? IsOfInTransitRelatedOrderType
        {
            get
            {
                if (!_isOfInTransitRelatedOrderType.HasValue)
                {
                    _isOfInTransitRelatedOrderType = DatabaseContext.Current.Database.ExecuteScalar<bool>(
                        InTransitDocumentType,
                        true,
                        new DbIntParameter("clId", (int)CodelistItemId.OrderType),
                        new DbIntParameter("clKey", Type.CodelistItemInternalId));
                }

                return _isOfInTransitRelatedOrderType;
            }
        }
        /// <summary>
        /// Each constructor path creates this with the draft as owner.
        /// </summary>
        internal Lazy<ReturnableProductRepository> ReturnableProductRepository { get; }

        public bool IsCreatedFromFinal
        {
            get
            { return _isCreatedFromFinal; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the listed-products table for the customer and sales team first, so the query
        /// checks current listings against this draft's available products.
        /// </summary>
        public bool CheckIfExistAnyListedProduct()
        {
             ListedProducts.InsertListedProducts(Customer.CustomerInternalId, SalesTeam.SalesTeamInternalId);

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                           OnlyAvailableOrderListedProductsStatement,
                           true,
                           new DbIntParameter("cusId", Customer.CustomerInternalId),
                           new DbStringParameter("orderInternalId", TemporaryOrderInternalId, true),
                           new DbIntParameter("stId", SalesTeam.SalesTeamInternalId))
                   )
            {
                return dataReaderRow != null;
            }
        }

        /// <summary>
        /// True when the customer has its own product codes in the draft's sales team.
        /// </summary>
        public bool CheckIfExistAnyCustomerProductCodes()
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                      ExistsCustomerProductCodeStatement,
                      true,
                      new DbIntParameter("customerId", Customer.CustomerInternalId),
                      new DbIntParameter("salesTeamId", SalesTeam.SalesTeamInternalId))
              )
            {
                return dataReaderRow != null;
            }
        }

        /// <summary>
        /// Static check whether a temporary draft can be opened under this id. The same text is
        /// compared with both the temporary id and Order_tab.ORD_TID.
        /// </summary>
        public static bool CheckIfExists(string temporaryOrderInternalId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                      CheckTemporaryInternalIdStatement,
                      true,
                      new DbStringParameter("temporaryOrderInternalId", temporaryOrderInternalId, true),
                      new DbStringParameter("ordStatus", StatusIdentifier, true))
              )
            {
                return dataReaderRow != null;
            }
        }

        /// <summary>
        /// Copies only a draft that has an order internal id and returns null otherwise. The order
        /// type is checked for the activity's user and customer before the copy repository builds
        /// the new draft.
        /// </summary>
        public OrderDraft Copy(CustomerActivity activity, CodelistItem orderType)
        {
            OrderDraft result = null;

            if (OrderInternalId.HasValue)
            {
                ChceckOrderTypeBeforeCopy(activity.User, activity.Customer, orderType);
                result = _copyOrderRepository.Value.OrderCopyToOrderDraft(this, orderType, activity);
            }

            return result;
        }

        /// <summary>
        /// Same as the activity overload, with customer, trip and user given directly.
        /// </summary>
        public OrderDraft Copy(Customer customer, Trip trip, User user, CodelistItem orderType)
        {
            OrderDraft result = null;

            if (OrderInternalId.HasValue)
            {
                ChceckOrderTypeBeforeCopy(user, customer, orderType);
                result = _copyOrderRepository.Value.OrderCopyToOrderDraft(this, orderType, customer, trip, user);
            }

            return result;
        }

        /// <summary>
        /// Builds a new draft from this stored one, keeping the parts named by
        /// initializationDataType. It returns null when this draft has no order internal id.
        /// </summary>
        public OrderDraft CreateNewDraft(CustomerActivity activity, CodelistItem orderType, OrderDraftInitializationDataType initializationDataType)
        {
            OrderDraft result = null;

            if (OrderInternalId.HasValue)
            {
                ChceckOrderTypeBeforeCopy(activity.User, activity.Customer, orderType);
                result = OrderDraftInitializationDataRepository.Value.InitializeOrderDraft(this, orderType, activity, initializationDataType);
            }

            return result;
        }

        public OrderDraft CreateNewDraft(Customer customer, Trip trip, User user, CodelistItem orderType, OrderDraftInitializationDataType initializationDataType)
        {
            OrderDraft result = null;

            if (OrderInternalId.HasValue)
            {
                ChceckOrderTypeBeforeCopy(user, customer, orderType);

                result = OrderDraftInitializationDataRepository.Value.InitializeOrderDraft(this, orderType, customer, trip, user, initializationDataType);
            }

            return result;
        }

        /// <summary>
        /// Turns the open draft into a final order. The checks run in this order: pricing idle,
        /// editing open, external pricing done when mandatory, not already final, and full
        /// validation including the signature. Any failure throws InvalidOperationException before
        /// anything is saved.
        /// </summary>
        public FinalOrder SaveAsFinal()
        {
            if (IsPricingRunning)
            {
                throw new InvalidOperationException("Pricing running");
            }

            CheckIfIsEditable();

            if (ExternalPricingMode.Equals(ExternalPricingMode.Mandatory)
                && !IsExternalyPriced)
            {
                throw new InvalidOperationException("External pricing is mandatory !");
            }

            if (_isSaveAsFinal)
            {
                throw new InvalidOperationException("Order is save as final !");
            }

            if (!Validate(true).Result)
            {
                throw new InvalidOperationException("Order is not valid !");
            }

            var finalOrder = _orderRepository.Value.SaveFinalOrder(this);

            // General information is saved after the order and keyed by the order internal id:
            // once for the header, once for each product key and once for each order row.
            GenInfoRepository.Value.Save(CurrentGenInfo, OrderInternalId.ToString(), null, UserInternal.Value);
            foreach (var gi in CurrentGenInfoPerProduct)
            {
                GenInfoRepository.Value.Save(gi.Value, OrderInternalId.ToString(), gi.Key.ToString(), UserInternal.Value);
            }

            // Rows are loaded first if needed, so every row's general information gets saved.
            if (!OrderItems.IsLoaded) {
                OrderItems.LoadItems();
            }
            foreach (var item in OrderItems)
            {
                GenInfoRepository.Value.Save(item.GenInfoCollection, OrderInternalId.ToString(), item.OrderItemInternalId.ToString(), UserInternal.Value);
            }

            // Marks the draft final and drops the cached final-order spending, so
            // GetOriginalTotalSpentAmount reloads it from the new final order.
            _isSaveAsFinal = true;
            _finalOrderTotalCommitment = null;
            _finalOrderCommitmentBudget = null;
            _finalOrderBudgetSpendings = null;

            return finalOrder;
        }

        /// <summary>
        /// Stores the draft without finishing it. Besides the pricing and edit checks of
        /// SaveAsFinal, it refuses drafts opened from a final order and drafts already saved as
        /// final. It uses draft validation instead of the full one, and its exceptions carry no
        /// message.
        /// </summary>
        public void SaveAsDraft()
        {
            if (IsPricingRunning)
            {
                throw new InvalidOperationException("Pricing running");
            }

            CheckIfIsEditable();

            if (IsCreatedFromFinal)
            {
                throw new InvalidOperationException();
            }

            if (_isSaveAsFinal)
            {
                throw new InvalidOperationException();
            }

            if (!ValidateAsDraft().Result)
            {
                throw new InvalidOperationException();
            }

            _orderRepository.Value.SaveOrderDraft(this);
            GenInfoRepository.Value.Save(CurrentGenInfo, OrderInternalId.ToString(), null, UserInternal.Value);
            foreach (var gi in CurrentGenInfoPerProduct)
            {
                GenInfoRepository.Value.Save(gi.Value, OrderInternalId.ToString(), gi.Key.ToString(), UserInternal.Value);
            }
            if (!OrderItems.IsLoaded)
            {
                OrderItems.LoadItems();
            }
            foreach (var item in OrderItems)
            {
                GenInfoRepository.Value.Save(item.GenInfoCollection, OrderInternalId.ToString(), item.OrderItemInternalId.ToString(), UserInternal.Value);
            }

            // Validation is reset after saving, so the next validation runs against the saved
            // state.
            ValidationManager.ResetAllValidation();
        }

        /// <summary>
        /// Needs open editing but does not check external pricing, unlike CheckIfIsEditable. The
        /// print data is saved first, because the print engine is given only the temporary order
        /// id.
        /// </summary>
        public PrintFile Print(OrderPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            if (!_openEdit)
            {
                throw new InvalidOperationException();
            }

            if (IsPricingRunning)
            {
                throw new InvalidOperationException("Pricing running");
            }

            _orderPrintingRepository.Value.Save(this);

            var printEngineResult = BusinessLayerStateInternal.Instance
                .PrintEngine.Print(
                    printTemplate,
                    printEngineExportType,
                    new PrintEngineParameter("OrderInternalID", TemporaryOrderInternalId));

            return new PrintFile(printEngineResult, printTemplate, printEngineExportType, Customer);
        }

        /// <summary>
        /// Throws while pricing is running; otherwise the validation manager builds the result,
        /// with or without the signature rules.
        /// </summary>
        public OrderValidation Validate(bool includeSignatureConfiguration)
        {
            if (IsPricingRunning)
            {
                throw new InvalidOperationException();
            }

            var result = ValidationManager.GetOrderValidation(includeSignatureConfiguration);

            return result;
        }

        /// <summary>
        /// Checks whether the draft may be opened for editing; both public Edit overloads throw
        /// when this fails.
        /// </summary>
        public OrderEntryValidation ValidateBeforeEdit()
        {
            return _entryValidationRepository.GetOrderEntryValidation(this);
        }

        public OrderValidation ValidateAsDraft()
        {
            if (IsPricingRunning)
            {
                throw new InvalidOperationException();
            }

            var result = ValidationManager.GetOrderDraftValidation();

            return result;
        }

        /// <summary>
        /// Ends the running edit operations: waits until pricing has finished, so the validation
        /// that follows sees the settled draft.
        /// </summary>
        public void BreakEditing()
        {
            WaitUntilAllOperationsFinish();
        }

        /// <summary>
        /// Runs the full validation of the draft anew (the business layer's own checks; there is no
        /// remote validation service) and stores the result in OrderValidation.
        /// </summary>
        public void ValidateOrderOnServerSide(bool includeSignatureConfiguration, bool runDraftValidationForInvalidRows)
        {
            // GetNewOrderValidation resets order validation first, so the stored result is freshly
            // computed.
            UpdateOrderValidation(GetNewOrderValidation(includeSignatureConfiguration));

            if (runDraftValidationForInvalidRows)
            {
                RunDraftValidationForInvalidRows();
            }
        }

        /// <summary>
        /// ValidateOrderOnServerSide on a worker task. A cancelled run stores nothing.
        /// </summary>
        public Task<OrderValidation> ValidateOrderOnServerSideAsync(bool includeSignatureConfiguration, bool runDraftValidationForInvalidRows, CancellationToken cancellationToken)
        {
            // The token is also passed to Task.Run, so a token cancelled before the task starts
            // keeps validation from running at all.
            return Task.Run(() =>
            {
                var orderValidation = GetNewOrderValidation(includeSignatureConfiguration);
                // Checked after validating and before storing. A cancellation that arrives during
                // validation discards the result and ends the task as cancelled, with
                // OrderValidation left unchanged.
                cancellationToken.ThrowIfCancellationRequested();

                UpdateOrderValidation(orderValidation);
                if (runDraftValidationForInvalidRows)
                {
                    RunDraftValidationForInvalidRows();
                }

                return orderValidation;
            }, cancellationToken);
        }

        /// <summary>
        /// The existing OrderValidation object is kept and updated in place, so references to it
        /// held elsewhere see the new result.
        /// </summary>
        public void UpdateOrderValidation(OrderValidation orderValidation)
        {
            OrderValidation.Update(orderValidation);
        }

        /// <summary>
        /// When OrderValidation reports failed rows, each row that still fails is validated again
        /// from scratch, so the row results are current.
        /// </summary>
        public void RunDraftValidationForInvalidRows()
        {
            // Nothing to do unless the order-level result holds the failed-rows entry. With no
            // failures at all, All is true and the method returns.
            if (OrderValidation.FailedValidations.All(x => x.Identification != OrderValidationFailure.OneOrMoreOrderItemValidationsFailed))
            {
                return;
            }

            // Goes through OrderItems, so editing must be open.
            if (!OrderItems.IsLoaded)
            {
                OrderItems.LoadItems();
            }

            foreach (var orderItem in OrderItems)
            {
                if (orderItem.Validate().FailedValidations.Any())
                {
                    ValidationManager.ResetOrderItemValidation(orderItem.OrderItemInternalId);
                    orderItem.Validate();
                }
            }
        }

        /// <summary>
        /// Checks one row before the final document is made. A row that fails is reported in
        /// OrderValidation by the failed-rows result, which is added when it is missing.
        /// </summary>
        public void ValidateOrderDraftRowBeforeSaveAsFinalDocument(EditableOrderItem orderItem)
        {
            var orderItemValidation = orderItem.Validate();
            // Returns early for a clean row, or when the failed-rows entry is already present; an
            // existing entry keeps its counts.
            if (!orderItemValidation.FailedValidations.Any()
                || OrderValidation.FailedValidations.Any(x => x.Identification == OrderValidationFailure.OneOrMoreOrderItemValidationsFailed))
            {
                return;
            }

            // A row with an error and a warning adds an Error entry with ErrorCount 1 and
            // WarningCount 1. A row with only warnings adds a Warning entry with WarningCount 1
            // and ErrorCount 0.
            var itemsFailedResult = new OrderValidationItemsFailedResult(ValidationResultType.Warning, OrderValidationFailure.OneOrMoreOrderItemValidationsFailed);
            if (!orderItemValidation.Result)
            {
                itemsFailedResult.Type = ValidationResultType.Error;
                itemsFailedResult.ErrorCount++;
            }

            if (orderItemValidation.FailedValidations.Any(x => x.Type == ValidationResultType.Warning))
            {
                itemsFailedResult.WarningCount++;
            }

            OrderValidation.AddFailedValidation(itemsFailedResult);
        }

        /// <summary>
        /// Removes the draft through the order repository; no edit check is made here.
        /// </summary>
        public void Delete()
        {
            _orderRepository.Value.Delete(this);
        }

        /// <summary>
        /// Entry validation runs before anything changes. The activity, its trip and its user
        /// replace the draft's context only on the first opening, and reopening keeps the first
        /// context.
        /// </summary>
        public void Edit(CustomerActivity activity)
        {
            if (!ValidateBeforeEdit().Result)
            {
                throw new InvalidOperationException("Order is not valid for edit!");
            }

            if (!_openEdit)
            {
                _activity = new Lazy<CustomerActivity>(() => activity);
                _trip = new Lazy<Trip>(() => activity.Trip);
                UserInternal = new Lazy<User>(() => activity.User);
            }

            Edit();
        }

        /// <summary>
        /// Same as Edit(activity) but with no activity. The activity is cleared, so Edit skips cost
        /// center tracking.
        /// </summary>
        public void Edit(Trip trip, User user)
        {
            if (!ValidateBeforeEdit().Result)
            {
                throw new InvalidOperationException("Order is not valid for edit!");
            }

            if (!_openEdit)
            {
                _activity = new Lazy<CustomerActivity>(() => null);
                _trip = new Lazy<Trip>(() => trip);
                UserInternal = new Lazy<User>(() => user);
            }

            Edit();
        }

        /// <summary>
        /// Returns the cached collection for the product's internal id, or creates and caches one.
        /// Two Product objects with the same id share an entry.
        /// </summary>
        public HistoricalProductOrderDataCollection GetHistoricalOrderDataForProduct(Product product)
        {
            HistoricalProductOrderDataCollection result;
            if (_historicalProductOrderDataCollectionDictionary.ContainsKey(product.ProductInternalId))
            {
                result = _historicalProductOrderDataCollectionDictionary[product.ProductInternalId];
            }
            else
            {
                result = new HistoricalProductOrderDataCollection(product, this);
                _historicalProductOrderDataCollectionDictionary.Add(product.ProductInternalId, result);
            }

            return result;
        }

        /// <summary>
        /// Each call makes a new, uncached collection; editing must be open.
        /// </summary>
        public BudgetSpendingCollection GetBudgetSpendings(bool ignoredSecondaryTerritoryUserAllowance)
        {
            CheckIfIsEditable();

            return new BudgetSpendingCollection(this, ignoredSecondaryTerritoryUserAllowance);
        }

        /// <summary>
        /// Amount the stored final order with this id already spent on the budget. That is its
        /// commitment, when the commitment targets the same budget and territory, plus the matching
        /// budget spending. Example: a commitment of 100 and a spending of 30 on that budget give
        /// 130, and another budget gives 0. A draft without an order internal id returns 0.
        /// </summary>
        public decimal GetOriginalTotalSpentAmount(Budget budget)
        {
            LoadFinalOrderIfNeeded();

            decimal result = default(decimal);

            if (_finalOrderTotalCommitment.HasValue
                && _finalOrderCommitmentBudget != null
                && _finalOrderCommitmentBudget.BudgetInternalId == budget.BudgetInternalId
                && _finalOrderCommitmentBudget.TerritoryInternalId == budget.TerritoryInternalId)
            {
                result += _finalOrderTotalCommitment.Value;
            }

            // Only the first spending that matches both budget and territory is added.
            var budgetSpending = _finalOrderBudgetSpendings?.FirstOrDefault(x => x.Budget.BudgetInternalId == budget.BudgetInternalId && x.Budget.TerritoryInternalId == budget.TerritoryInternalId);
            if (budgetSpending != null)
            {
                result += budgetSpending.Amount;
            }

            return result;
        }

        public bool CheckProductIfAvailable(Product product)
        {
            return OrderTemporaryRepository.Value.CheckProductIfAvailable(this, product);
        }

        public ExternalPricingState CheckExternalPricingState()
        {
            return _externalPricingRepository.Value.CheckExternalPricingState();
        }

        /// <summary>
        /// Starts only from the Ready state; any other state throws.
        /// </summary>
        public void StartExternalPricing()
        {
            if (CheckExternalPricingState() != ExternalPricingState.Ready)
            {
                throw new InvalidOperationException();
            }

            _externalPricingRepository.Value.Start();
        }

        public void CancelExternalPricing()
        {
            _externalPricingRepository.Value.Cancel();
        }

        /// <summary>
        /// The request is built and registered under the lock, so ManualDiscountRequestFinished on
        /// another thread sees either no entry or the complete one.
        /// </summary>
        public ManualDiscountProductRequest GetManualDiscountProductRequest(Product product, CodelistItem rowType)
        {
            ManualDiscountProductRequest result;

            lock (_manualDiscountProductRequests)
            {
                result = new ManualDiscountProductRequest(this, product, rowType);
                _manualDiscountProductRequests.Add(result);
            }

            return result;
        }

        #endregion

        #region Campaign methods

        /// <summary>
        /// These campaign methods forward to CampaignOrderRepository. Only DeleteAppliedCampaign
        /// changes state, so it alone resets validation.
        /// </summary>
        public int? GetMaxCampaignProduct(Campaign campaign)
        {
            return CampaignOrderRepository.GetMaxCampaignProduct(campaign);
        }

        public int? GetMaxCampaignProductByOnlyHeader(Campaign campaign)
        {
            return CampaignOrderRepository.GetMaxCampaignProductByOnlyHeader(campaign);
        }

        public int? GetMaxCampaignProductByOnlyAllGroups(Campaign campaign, bool withoutProducts)
        {
            return CampaignOrderRepository.GetMaxCampaignProductByOnlyAllGroups(campaign, withoutProducts);
        }

        public int? GetMaxCampaignProductByOnlyMaxGroupOrHeader(Campaign campaign)
        {
            return CampaignOrderRepository.GetMaxCampaignProductByOnlyMaxGroupOrHeader(campaign);
        }

        public int? GetMaxCampaignProductByOnlyGroup(Campaign campaign, CampaignConditionGroup campaignConditionGroup)
        {
            // This forwarder always passes true as the third argument.
            return CampaignOrderRepository.GetMaxCampaignProductByOnlyGroup(campaign, campaignConditionGroup, true);
        }

        public int? GetMaxCampaignProductByOnlyProduct(Campaign campaign, CampaignConditionGroup campaignConditionGroup, Product product)
        {
            return CampaignOrderRepository.GetMaxCampaignProductByOnlyProduct(campaign, campaignConditionGroup, product);
        }

        public int GetNumberOfUsesPerGroup(Campaign campaign, CampaignProductGroup campaignProductGroup)
        {
            return CampaignOrderRepository.GetNumberOfUsesPerGroup(campaign, campaignProductGroup);
        }

        public int GetNumberOfUsesPerCampaign(Campaign campaign)
        {
            return CampaignOrderRepository.GetNumberOfUsesPerCampaign(campaign);
        }

        public int? GetMaxActualScaleQuantity(Campaign campaign, CampaignConditionGroup campaignConditionGroup)
        {
            return CampaignOrderRepository.GetMaxActualScaleQuantity(campaign, campaignConditionGroup);
        }

        public decimal? GetScaleProductGroupQuantity(Campaign campaign, CampaignProductGroup campaignProductGroup)
        {
            return CampaignOrderRepository.GetScaledCampaignTotalQty(campaign, campaignProductGroup);
        }

        public bool IsAppliedCampaign(Campaign campaign)
        {
            return CampaignOrderRepository.IsAppliedCampaign(campaign);
        }

        public void DeleteAppliedCampaign(Campaign campaign)
        {
            CampaignOrderRepository.DeleteAppliedCampaign(campaign);
            ValidationManager.ResetAllValidation();
        }

        /// <summary>
        /// Asks whether any row value is above 9999999999.9999, the largest amount with ten integer
        /// and four fractional digits.
        /// </summary>
        public bool GetAnyOrderItemValueExceedsMaxDigitsCount()
        {
            return OrderTemporaryRepository.Value.DoAnyOrderItemsExceedMaxAllowedValue(this, 9999999999.9999m);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Every pending request with the given identifier receives the discounts. The matches are
        /// copied under the lock and notified outside it, so callbacks do not run while the list is
        /// locked. They are then removed under the lock again.
        /// </summary>
        internal void ManualDiscountRequestFinished(string identifier, IEnumerable<Discount> discounts)
        {
            List<ManualDiscountProductRequest> temp;
            lock (_manualDiscountProductRequests)
            {
                temp = _manualDiscountProductRequests.Where(x => string.Equals(x.Identifier, identifier)).ToList();
            }

            foreach (ManualDiscountProductRequest request in temp)
            {
                request.OnDiscountsLoaded(discounts);
            }

            lock (_manualDiscountProductRequests)
            {
                foreach (ManualDiscountProductRequest request in temp)
                {
                    _manualDiscountProductRequests.Remove(request);
                }
            }
        }

        /// <summary>
        /// Applies a product set recalculated after a header change: this draft's available
        /// products are replaced by the rows under the recalculation key, and the cached
        /// collections are reset. When ordered products fell out of the new set, those rows are
        /// deleted and pricing restarts. The flags and key are cleared in every case, so a second
        /// call does nothing.
        /// </summary>
        public void ReInitAvailableProducts()
        {
            if (AreSomeProductsChangedBasedOnChangedOrderHeader
                && _recalculateOrderInternalIdForAvailableProducts != null)
            {
                OrderTemporaryRepository.Value.DeleteAvailableProducts(TemporaryOrderInternalId);
                OrderTemporaryRepository.Value.UpdateOrderInternalIdForTemporaryAvailableProducts(_recalculateOrderInternalIdForAvailableProducts, TemporaryOrderInternalId);
                _editableOrderRowCollection.Value.ResetAvailableProducts();
                _availableProductCollection = new Lazy<OrderProductCollection>(() => new OrderProductCollection(this));

                if (AreSomeOrderedProductsRemovedBasedOnChangedOrderHeader)
                {
                    OrderTemporaryRepository.Value.DeleteOrderItemNotExistAvailableProducts(this);
                    InitializePricing();
                    ValidationManager.ResetAllValidation();
                }
            }

            AreSomeProductsChangedBasedOnChangedOrderHeader = false;
            AreSomeOrderedProductsRemovedBasedOnChangedOrderHeader = false;
            _recalculateOrderInternalIdForAvailableProducts = null;
        }

        /// <summary>
        /// Allowed at once when the budget permits secondary-territory users. Otherwise the
        /// budget's territory must be among the user's primary territories, or, for budgets
        /// spendable on subterritories, among the parent territories found for user and customer.
        /// </summary>
        internal bool IsBudgetSpendingAllowed(Budget budget)
        {
            bool result = true;
            if (!budget.SecondaryTerritoryUserAllowed)
            {
                if (budget.SpendableOnSubterritories)
                {
                    result = _userParentPrimaryAndCustomerTerritoryIds.Value.Any(x => x == budget.TerritoryInternalId);
                }
                else
                {
                    result = _userPrimaryTerritoryIds.Value.Any(x => x == budget.TerritoryInternalId);
                }
            }

            return result;
        }

        internal void ChangePricesOrder()
        {
            PricesChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void ChangePricesOrderItem(int orderItemInternalId)
        {
            PricesChangedOrderItem?.Invoke(this, orderItemInternalId);
        }

        internal void PricingInitFinished()
        {
            PricingInitilizationFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Success sets the externally priced flag; failure leaves it as it was.
        /// </summary>
        internal void FinishExternalPricing(NotifyExternalPricingFinishedEventArgs notifyExternalPricingFinishedEventArgs)
        {
            if (notifyExternalPricingFinishedEventArgs.Result)
            {
                IsExternalyPriced = true;
            }
            
            ExternalPricingFinished?.Invoke(this, notifyExternalPricingFinishedEventArgs);
        }

        /// <summary>
        /// Blocks until the pricing repository's operations end, with an optional timeout. Edit
        /// must have created that repository first.
        /// </summary>
        internal override void WaitUntilAllOperationsFinish(int? timeoutOverride = null)
        {
            CommonPricingRepository.WaitUntilAllOperationsFinish(timeoutOverride);
        }

        internal void InitAvailableProducts()
        {
            if (!_isInitAvailableProducts)
            {
                InitialSetOfProducts();
                _isInitAvailableProducts = true;
            }
        }

        /// <summary>
        /// Guard for mutating members: editing must be open, and external pricing must be neither
        /// Running nor Canceling.
        /// </summary>
        internal void CheckIfIsEditable()
        {
            if (!_openEdit)
            {
                throw new InvalidOperationException("Not open edit !");
            }

            if (CheckExternalPricingState().Equals(ExternalPricingState.Running)
                 || CheckExternalPricingState().Equals(ExternalPricingState.Canceling))
            {
                throw new InvalidOperationException("External pricing running or canceling !");
            }
        }

        /// <summary>
        /// Reloads header values from the temporary row, rebuilding the codelist and payment term
        /// lazies from their ids. It throws RecordNotFoundException when the row is gone.
        /// </summary>
        internal void RefreshOrderDraft()
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
               RefreshTemporaryOrderStatement,
               true,
               new DbStringParameter("temporaryOrderInternalId", TemporaryOrderInternalId, true))
           )
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                OrderNumber = dataReaderRow.GetStringValue("OrderNumber", true);
                GrossWeight = dataReaderRow.GetDecimalValue("TotalWeight");
                TotalVolume = dataReaderRow.GetDecimalValue("TotalVolume");
                // Missing totals become zero, while weight, volume and the rounded total stay
                // nullable.
                TotalValue = dataReaderRow.GetDecimalValue("TotalValue") ?? default(decimal);
                TotalValueWithoutVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutVAT") ?? default(decimal);
                TotalValueWithoutDiscountsAndVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutDiscountsAndVAT") ?? default(decimal);
                RoundTotalValue = dataReaderRow.GetDecimalValue("RoundTotalValue");
                TotalNumberOfEaches = dataReaderRow.GetDecimalValue("TotalNumberOfEaches") ?? default(decimal);
                DateTime? deliveryDate = dataReaderRow.GetDateTimeValue("DeliveryDate");
                _deliveryDate = new Lazy<DateTime?>(() => deliveryDate);
                int? codelist1 = dataReaderRow.GetIntValue("Codelist1");
                int? codelist2 = dataReaderRow.GetIntValue("Codelist2");
                int? codelist3 = dataReaderRow.GetIntValue("Codelist3");
                int? codelist4 = dataReaderRow.GetIntValue("Codelist4");
                int? codelist5 = dataReaderRow.GetIntValue("Codelist5");
                int? codelist6 = dataReaderRow.GetIntValue("Codelist6");
                _codelistItem1 = new Lazy<CodelistItem>(() => codelist1 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist1, (int)codelist1));
                _codelistItem2 = new Lazy<CodelistItem>(() => codelist2 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist2, (int)codelist2));
                _codelistItem3 = new Lazy<CodelistItem>(() => codelist3 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist3, (int)codelist3));
                _codelistItem4 = new Lazy<CodelistItem>(() => codelist4 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist4, (int)codelist4));
                _codelistItem5 = new Lazy<CodelistItem>(() => codelist5 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist5, (int)codelist5));
                _codelistItem6 = new Lazy<CodelistItem>(() => codelist6 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist6, (int)codelist6));
                _deliveryRemark = dataReaderRow.GetStringValue("OrdDelivery", true);
                _identifier = dataReaderRow.GetStringValue("OrdIdentifier", true);
                _orderPoNumber = dataReaderRow.GetStringValue("OrdOrderPONumber", true);
                _stringField = dataReaderRow.GetStringValue("OrdTextField", true);
                _integerField = dataReaderRow.GetIntValue("OrdIntegerField");
                _decimalField = dataReaderRow.GetDecimalValue("OrdDecimalField");
                _note = dataReaderRow.GetStringValue("OrdNote", true);
                _signature = dataReaderRow.GetBlobValue("OrdSignature", true);
                int? paymentTermInternalId = dataReaderRow.GetIntValue("PaymentTermInternalId");
                // The payment term is built straight from its id here, whereas
                // FillFieldsFromDataReader goes through GetPaymentTermIfExists.
                _paymentTerm = new Lazy<PaymentTerm>(() => paymentTermInternalId == null ? null : new PaymentTerm((int)paymentTermInternalId));
                ValidationManager.ResetAllValidation();
            }
        }

        /// <summary>
        /// Inserts a minimal temporary header with customer, sales team, payment term, type and
        /// partners. Wholesaler, delivery date and the other header fields are passed as null.
        /// </summary>
        internal void FillTemporaryOrder()
        {
            OrderTemporaryRepository.Value.InsertNewOrder(TemporaryOrderInternalId, Customer, SalesTeam, PaymentTerm,
                                                          null, Type, null, BillTo, ShipTo, Payer, null);
        }

        /// <summary>
        /// Called after a draft has been built from a source order. It records the source and data
        /// type, so the next Edit takes the copy branch instead of treating the draft as a
        /// temporary one.
        /// </summary>
        internal void ExecuteAfterInitialization(int initializationSourceOrderInternalId, OrderDraftInitializationDataType initializationDataType)
        {
            InitializationSourceOrderInternalId = initializationSourceOrderInternalId;
            _initializationDataType = initializationDataType;
            _isCreatedFromTemporary = false;
            IsInitOrder = true;

            ValidationManager.ResetAllValidation();
        }

        internal void OnItemChanged(EditableOrderItem e)
        {
            ItemChanged?.Invoke(this, e);
        }

        internal void OnItemAdded(EditableOrderItem e)
        {
            ItemAdded?.Invoke(this, e);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Resets the dictionary and rebuilds the two territory lookups. Both lambdas read User and
        /// Customer at first use, so the user that Edit sets before then is the one used.
        /// </summary>
        private void InitializeIgnoredSecondaryTerritoryUserAllowance()
        {
            BudgetDiscountIgnoredSecondaryTerritoryUserAllowance =
                new Dictionary<BudgetDiscountIdentifier, List<BudgetData>>();

            _userPrimaryTerritoryIds = new Lazy<List<int>>(() =>
            {
                var territoriesCollection = new TerritoryCollection(false);
                var builder = new TerritoryCollectionFilterBuilder();
                builder.FilterOnlyPrimaryTerritoryForUser(User);
                return territoriesCollection.LoadItems(builder).ToList();
            } );
            _userParentPrimaryAndCustomerTerritoryIds = new Lazy<List<int>>(() =>
            {
                var territoriesCollection = new TerritoryCollection(false);
                var builder = new TerritoryCollectionFilterBuilder();
                // A customer with territories gets the parents that match both user and customer;
                // otherwise only the user's parent primary territories count.
                if (Customer.CheckExistsAnyTerritory())
                {
                    builder.FilterOnlyParentTerritoryForUserAndCustomer(User, Customer);
                }
                else
                {
                    builder.FilterOnlyParentPrimaryTerritoryForUser(User);
                }
                return territoriesCollection.LoadItems(builder).ToList();
            });
        }

        /// <summary>
        /// Copies one header row into the draft. Scalar values are read at once, while related
        /// objects become lazies built from their ids, so nothing more is loaded until used.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow, Customer customer)
        {
            OrderInternalId = dataReaderRow.GetIntValue("OrderInternalId");
            ExternalId = dataReaderRow.GetStringValue("ExternalId", true);
            OrderNumber = dataReaderRow.GetStringValue("OrderNumber", true);
            GrossWeight = dataReaderRow.GetDecimalValue("TotalWeight");
            NettoWeight = dataReaderRow.GetDecimalValue("TotalNettoWeight");
            TotalVolume = dataReaderRow.GetDecimalValue("TotalVolume");
            TotalValue = dataReaderRow.GetDecimalValue("TotalValue") ?? default(decimal);
            TotalValueWithoutVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutVAT") ?? default(decimal);
            TotalValueWithoutDiscountsAndVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutDiscountsAndVAT") ?? default(decimal);
            RoundTotalValue = dataReaderRow.GetDecimalValue("RoundTotalValue");
            TotalNumberOfEaches = dataReaderRow.GetDecimalValue("TotalNumberOfEaches") ?? default(decimal);
            TemplateInternalId = dataReaderRow.GetIntValue("TemplateInternalId");
            LastChangedDate = dataReaderRow.GetDateTimeValue("LastChangedDate");

            int? ordTypeId = dataReaderRow.GetIntValue("OrdType");
            OrderTypeInternal = new Lazy<CodelistItem>(() =>
                ordTypeId == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderType, (int)ordTypeId));

            int? activityId = dataReaderRow.GetIntValue("ActivityId");
            int? userId = dataReaderRow.GetIntValue("UserId");
            int? customerId = dataReaderRow.GetIntValue("CustomerId");
            int? salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            int? tripId = dataReaderRow.GetIntValue("TripId");
            _activity = new Lazy<CustomerActivity>(() => activityId == null ? null : GetActivityIfExists((int)activityId));
            UserInternal = new Lazy<User>(() => userId == null ? null : GetUserIfExists((int)userId));
            _salesTeam = new Lazy<SalesTeam>(() => salesTeamId == null ? null : new SalesTeam((int)salesTeamId));
            _trip = new Lazy<Trip>(() => tripId == null ? null : new Trip((int) tripId));
            // The customer argument is only a fallback for a row without a customer id.
            _customer = customerId != null
                ? new Lazy<Customer>(() => new Customer((int)customerId))
                : new Lazy<Customer>(() => customer);

            int? codelist1 = dataReaderRow.GetIntValue("Codelist1");
            int? codelist2 = dataReaderRow.GetIntValue("Codelist2");
            int? codelist3 = dataReaderRow.GetIntValue("Codelist3");
            int? codelist4 = dataReaderRow.GetIntValue("Codelist4");
            int? codelist5 = dataReaderRow.GetIntValue("Codelist5");
            int? codelist6 = dataReaderRow.GetIntValue("Codelist6");
            _codelistItem1 = new Lazy<CodelistItem>(() => codelist1 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist1, (int)codelist1));
            _codelistItem2 = new Lazy<CodelistItem>(() => codelist2 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist2, (int)codelist2));
            _codelistItem3 = new Lazy<CodelistItem>(() => codelist3 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist3, (int)codelist3));
            _codelistItem4 = new Lazy<CodelistItem>(() => codelist4 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist4, (int)codelist4));
            _codelistItem5 = new Lazy<CodelistItem>(() => codelist5 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist5, (int)codelist5));
            _codelistItem6 = new Lazy<CodelistItem>(() => codelist6 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist6, (int)codelist6));
            _deliveryRemark = dataReaderRow.GetStringValue("OrdDelivery", true);
            _identifier = dataReaderRow.GetStringValue("OrdIdentifier", true);
            _orderPoNumber = dataReaderRow.GetStringValue("OrdOrderPONumber", true);
            _stringField = dataReaderRow.GetStringValue("OrdTextField", true);
            _integerField = dataReaderRow.GetIntValue("OrdIntegerField");
            _decimalField = dataReaderRow.GetDecimalValue("OrdDecimalField");
            _note = dataReaderRow.GetStringValue("OrdNote", true);
            _signature = dataReaderRow.GetBlobValue("OrdSignature", true);

            int? paymentTermInternalId = dataReaderRow.GetIntValue("PaymentTermInternalId");
            _paymentTerm = new Lazy<PaymentTerm>(() =>
                paymentTermInternalId == null ? null : GetPaymentTermIfExists((int)paymentTermInternalId));

            int? costCenterId = dataReaderRow.GetIntValue("CostCenter");
            _costCenter = new Lazy<CodelistItem>(() => costCenterId == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, (int)costCenterId));

            // Both statements return a value here; the temporary statement's constant 0 reads as
            // false.
            IsExternalyPriced = (bool)dataReaderRow.GetBoolValue("ExternalyPriced");

            int? wholesalerId = dataReaderRow.GetIntValue("WholesalerId");
            int? billToId = dataReaderRow.GetIntValue("OrdBillTo");
            int? shipToId = dataReaderRow.GetIntValue("OrdShipTo");
            int? payerId = dataReaderRow.GetIntValue("OrdPayer");

            DateTime? deliveryDate = dataReaderRow.GetDateTimeValue("OrdDeliveryDate");

            WholesalerInternal = new Lazy<Customer>(() => wholesalerId == null ? null : GetCustomerIfExist((int)wholesalerId));
            // A separate initialization repository instance serves the partner lazies below.
            var orderInitializationRepository = new OrderInitializationRepository(this);
            // The sold-to one-time customer is read now, not lazily; the Lazy below only decides
            // whether to expose it.
            var oneTimeCustomer = (OneTimeCustomer)orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.SoldTo, this);
            _oneTimeCustomer = new Lazy<OneTimeCustomer>(() =>
            {
                // Hidden when it matches the draft's customer by CompareTo.
                if (oneTimeCustomer == null || oneTimeCustomer.CompareTo(_customer.Value))
                {
                    return null;
                }

                return oneTimeCustomer;
            });
            _billTo = new Lazy<ICustomerInfo>(() =>
            {
                // A missing id, or an id whose customer no longer exists, falls back to the
                // one-time customer stored for the role, which may be null. Ship-to and payer
                // below follow the same rule.
                if (!billToId.HasValue || !Customer.CheckIfExists((int)billToId))
                {
                    return orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.BillTo, this);
                }

                ICustomerInfo customerInfo = new Customer((int)billToId);
                return customerInfo;
            });
            _shipTo = new Lazy<ICustomerInfo>(() =>
            {
                if (!shipToId.HasValue || !Customer.CheckIfExists((int)shipToId))
                {
                    return orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.ShipTo, this);
                }

                ICustomerInfo customerInfo = new Customer((int)shipToId);
                return customerInfo;
            });
            _payer = new Lazy<ICustomerInfo>(() =>
            {
                if (!payerId.HasValue || !Customer.CheckIfExists((int)payerId))
                {
                    return orderInitializationRepository.GetOneTimeCustomer(OrderCustomerInfoType.Payer, this);
                }

                ICustomerInfo customerInfo = new Customer((int)payerId);
                return customerInfo;
            });
            _deliveryDate = new Lazy<DateTime?>(() => deliveryDate);
        }

        /// <summary>
        /// Recomputes the delivery date from the stored order, and the partners and wholesaler too
        /// when withPartnerFunctions is true, falling back to defaults. Unlike
        /// FillFieldsFromDataReader, a stored id whose customer is gone gives null, not a one-time
        /// customer.
        /// </summary>
        private void FillInitializationFields(bool withPartnerFunctions)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    InitOrderStatement,
                    true,
                    new DbIntParameter("ordTid", OrderInternalId))
            )
            {
                // When no order with OrderInternalId exists, the row is null and every value is
                // read as null, so the defaults below apply.
                int? wholesalerId = dataReaderRow?.GetIntValue("WholesalerId");
                int? billToId = dataReaderRow?.GetIntValue("OrdBillTo");
                int? shipToId = dataReaderRow?.GetIntValue("OrdShipTo");
                int? payerId = dataReaderRow?.GetIntValue("OrdPayer");
                DateTime? deliveryDate = dataReaderRow?.GetDateTimeValue("OrdDeliveryDate");

                var orderInitializationRepository = new OrderInitializationRepository(this);

                if (withPartnerFunctions)
                {
                    WholesalerInternal =
                        new Lazy<Customer>(
                            () =>
                            {
                                // No stored wholesaler means the default is used, and a stored id
                                // that is not a wholesaler gives null.
                                if (!wholesalerId.HasValue)
                                {
                                    return orderInitializationRepository.GetDefaultWholesaler();
                                }

                                if (!Customer.CheckWholesalerIfExists((int)wholesalerId))
                                {
                                    return null;
                                }

                                return new Customer((int)wholesalerId);
                            });
                    _billTo =
                        new Lazy<ICustomerInfo>(
                            () =>
                            {
                                // With no stored id, a stored one-time customer for the role wins
                                // over the default bill-to; ship-to and payer below do the same.
                                if (!billToId.HasValue)
                                {
                                    return orderInitializationRepository.GetOneTimeCustomer(
                                               OrderCustomerInfoType.BillTo,
                                               this) ??
                                           orderInitializationRepository.GetDefaultBillTo();
                                }

                                ICustomerInfo customerInfo = Customer.CheckIfExists((int)billToId)
                                    ? new Customer((int)billToId)
                                    : null;
                                return customerInfo;
                            });
                    _shipTo =
                        new Lazy<ICustomerInfo>(
                            () =>
                            {
                                if (!shipToId.HasValue)
                                {
                                    return orderInitializationRepository.GetOneTimeCustomer(
                                               OrderCustomerInfoType.ShipTo,
                                               this) ??
                                           orderInitializationRepository.GetDefaultShipTo();
                                }

                                ICustomerInfo customerInfo = Customer.CheckIfExists((int)shipToId)
                                    ? new Customer((int)shipToId)
                                    : null;
                                return customerInfo;
                            });
                    _payer =
                        new Lazy<ICustomerInfo>(
                            () =>
                            {
                                if (!payerId.HasValue)
                                {
                                    return orderInitializationRepository.GetOneTimeCustomer(
                                               OrderCustomerInfoType.Payer,
                                               this) ??
                                           orderInitializationRepository.GetDefaultPayer();
                                }

                                ICustomerInfo customerInfo = Customer.CheckIfExists((int)payerId)
                                    ? new Customer((int)payerId)
                                    : null;
                                return customerInfo;
                            });
                }

                _deliveryDate =
                    new Lazy<DateTime?>(
                        () =>
                        {
                            // A missing date, or one before today, is replaced by the default;
                            // otherwise only the date part is kept. Example: a stored date two
                            // days back yields the default date.
                            if (!deliveryDate.HasValue || deliveryDate.Value.Date < CurrentDateTime.Instance.Get().Date)
                            {
                                return orderInitializationRepository.GetDefaultDeliveryDate();
                            }

                            return deliveryDate.Value.Date;
                        });
            }
        }

        /// <summary>
        /// Resets order validation before running it, so the result is freshly computed, and stamps
        /// it with the local finish time.
        /// </summary>
        private OrderValidation GetNewOrderValidation(bool includeSignatureConfiguration)
        {
            ValidationManager.ResetOrderValidation();
            var orderValidation = Validate(includeSignatureConfiguration);
            orderValidation.LastFinishedOrderValidation = DateTime.Now;

            return orderValidation;
        }

        private void CheckIfSignatureIsAllowed()
        {
            if (SignatureMandatoriness.Equals(OrderSignatureMandatoriness.NotAllowed))
            {
                throw new InvalidOperationException("Signature is not allowed !");
            }
        }

        /// <summary>
        /// Stores the term, even null, in the field and in the temporary header, then raises
        /// PaymentTermRefreshNeeded. It makes no edit check and does not restart pricing.
        /// </summary>
        private void SetPaymentTerm(PaymentTerm paymentTerm)
        {
            _paymentTerm = new Lazy<PaymentTerm>(() => paymentTerm);
            OrderTemporaryRepository.Value.UpdateOrderPaymentTerm(TemporaryOrderInternalId, paymentTerm);
            PaymentTermRefreshNeeded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses the payer's default term for the sales team when the payer is a regular customer
        /// that has one. Otherwise it uses the sold-to customer's default, which may be null. A
        /// one-time payer always leads to the customer's default.
        /// </summary>
        private void UpdatePaymentTermBasedOnNewPayer(ICustomerInfo payer)
        {
            PaymentTerm payerPaymentTerm = null;
            if (payer != null && payer.Type.Equals(CustomerInfoType.Customer))
            {
                var payerCustomer = (Customer)payer;
                var payerSTData = payerCustomer.GetSTData(SalesTeam);
                if (payerSTData.DefaultPaymentTerm != null)
                {
                    payerPaymentTerm = payerSTData.DefaultPaymentTerm;
                }
            }

            if (payerPaymentTerm == null)
            {
                payerPaymentTerm = Customer.GetSTData(SalesTeam).DefaultPaymentTerm;
            }

            SetPaymentTerm(payerPaymentTerm);
        }

        /// <summary>
        /// Opens editing once. The flag and pricing repository are set first, because the setters
        /// and InitializePricing used below need them. There are three cases: a draft from the
        /// temporary tables only restarts pricing unless it is externally priced; a draft copied
        /// from a source order gets its rows, totals and chosen data; otherwise a stored order is
        /// reinitialized or a new header row is inserted.
        /// </summary>
        private void Edit()
        {
            if (!_openEdit)
            {
                _openEdit = true;
                CommonPricingRepository = new CommonPricingRepository(this);

				if (_isCreatedFromTemporary)
                {
                    if (!IsExternalyPriced)
                    {
                        InitializePricing();
                    }
                }
                else if (InitializationSourceOrderInternalId != null)
                {
                    // Cost center tracking uses the draft's own cost center, or the parent one
                    // when it has none, and is skipped without an activity.
                    if (Activity != null)
                    {
                        CostCentersContext.Current.CostCenterTracking.ChangeTracking(CostCenter ?? _parentCostCenter, Activity);
                    }

                    InitAvailableProducts();
                    // Rows are copied from the source order into this draft's temporary tables,
                    // then the totals are set from them.
                    OrderTemporaryRepository.Value.InitEditDraftOrderItems(this, InitializationSourceOrderInternalId.Value.ToString());
                    OrderTemporaryRepository.Value.SetTotalsOrder(this);

                    // Discounts are copied for All and RowsOnlyWithDiscounts; the flag tells the
                    // repository which of the two applies.
                    if (_initializationDataType == OrderDraftInitializationDataType.All || _initializationDataType == OrderDraftInitializationDataType.RowsOnlyWithDiscounts)
                    {
                        OrderTemporaryRepository.Value.InitDiscounts(this, _initializationDataType == OrderDraftInitializationDataType.RowsOnlyWithDiscounts);
                    }

                    // For All and AllWithoutDiscounts, a missing or past delivery date is replaced
                    // by the default through the setter, which also reprices and recalculates the
                    // products.
                    if (_initializationDataType == OrderDraftInitializationDataType.All || _initializationDataType == OrderDraftInitializationDataType.AllWithoutDiscounts)
                    {
                        if (!DeliveryDate.HasValue || DeliveryDate.Value.Date < CurrentDateTime.Instance.Get().Date)
                        {
                            DeliveryDate = _orderInitializationRepository.Value.GetDefaultDeliveryDate();
                        }
                    }

                    // Rows-only copies keep no header data, so wholesaler and delivery date go
                    // back to their defaults.
                    if (_initializationDataType == OrderDraftInitializationDataType.RowsOnlyWithDiscounts || _initializationDataType == OrderDraftInitializationDataType.RowsOnlyWithoutDiscounts)
                    {
                        Wholesaler = _orderInitializationRepository.Value.GetDefaultWholesaler();
                        DeliveryDate = _orderInitializationRepository.Value.GetDefaultDeliveryDate();
                    }
                    
                    // A copy that is not yet a stored order gets default partners wherever none
                    // were carried over.
                    if (OrderInternalId == null)
                    {
                        InitPartnerFunctionsIfNotFilled();
                    }

                    InitializePricing();
                }
                else
                {
                    // Stored and new orders start here as not externally priced.
                    IsExternalyPriced = false;
                    if (OrderInternalId != null)
                    {
                        // Only the delivery date is recomputed; the partners stay as loaded.
                        FillInitializationFields(false);
                        if (Activity != null)
                        {
                            CostCentersContext.Current.CostCenterTracking.ChangeTracking(CostCenter ?? _parentCostCenter, Activity);
                        }

                        InitOrder(true);
                    }
                    else
                    {
                        // Default header values go into the fields and are written along with the
                        // new temporary header row. The initial product set can only be built once
                        // that row exists.
                        var orderOtherHeaderFieldsInitializationValues = InitOrderHeaderOtherFields();

                        OrderTemporaryRepository.Value.InsertNewOrder(TemporaryOrderInternalId, Customer, SalesTeam,
                                                                PaymentTerm, Wholesaler, Type, DeliveryDate, BillTo,
                                                                ShipTo, Payer, orderOtherHeaderFieldsInitializationValues);
                        InitAvailableProducts();
                    }

                    InitializePricing();
                }
            }

            ValidationManager.ResetAllValidation();
        }

        /// <summary>
        /// Fills only empty partners with their defaults, through the setters, so each one is
        /// persisted and the ship-to and payer ones restart pricing. A null default leaves the
        /// partner empty.
        /// </summary>
        private void InitPartnerFunctionsIfNotFilled()
        {
            if (Wholesaler == null)
            {
                var wholesaler = OrderInitializationRepository.GetDefaultWholesaler();
                if (wholesaler != null)
                {
                    Wholesaler = wholesaler;
                }
            }

            if (BillTo == null)
            {
                var billTo = OrderInitializationRepository.GetDefaultBillTo();
                if (billTo != null)
                {
                    BillTo = billTo;
                }
            }

            if (ShipTo == null)
            {
                var shipTo = OrderInitializationRepository.GetDefaultShipTo();
                if (shipTo != null)
                {
                    ShipTo = shipTo;
                }
            }

            if (Payer == null)
            {
                var payer = OrderInitializationRepository.GetDefaultPayer();
                if (payer != null)
                {
                    Payer = payer;
                }
            }
        }

        /// <summary>
        /// Restarts pricing, then passes the campaign document settings to the pricing repository,
        /// which creates the campaign collection if needed.
        /// </summary>
        private void InitializePricing()
        {
            CommonPricingRepository.InitializePricing();

            CommonPricingRepository.SetDocumentSettings(this, _campaignCollection.Value.DocumentSettings);
        }

        /// <summary>
        /// Builds the product set the changed header would give under a new GUID key, clearing that
        /// key first, and compares it with the draft's current set. The two flags record whether
        /// ordered products would vanish and whether anything changed. ReInitAvailableProducts then
        /// applies or drops the set.
        /// </summary>
        private void RecalculateSomeProductsChangedBasedOnChangedOrderHeader()
        {
            _recalculateOrderInternalIdForAvailableProducts = Guid.NewGuid().ToString();

            OrderTemporaryRepository.Value.DeleteAvailableProducts(_recalculateOrderInternalIdForAvailableProducts);

            InitialSetOfProducts(_recalculateOrderInternalIdForAvailableProducts);

            AreSomeOrderedProductsRemovedBasedOnChangedOrderHeader =
                OrderTemporaryRepository.Value.AreSomeOrderedProductsRemovedBasedOnChangedOrderHeader(this,
                                                                                           _recalculateOrderInternalIdForAvailableProducts);

            AreSomeProductsChangedBasedOnChangedOrderHeader =
                OrderTemporaryRepository.Value.AreSomeProductsChangedBasedOnChangedOrderHeader(this,
                                                                                           _recalculateOrderInternalIdForAvailableProducts);
        }

        /// <summary>
        /// Reads the configured set and dispatches. tmpOrderInternalId is passed through unchanged,
        /// so a recalculation fills its side key.
        /// </summary>
        private void InitialSetOfProducts(string tmpOrderInternalId = null)
        {
            InitialSetOfProductsParameters initialSetOfProductsParameters =
                OrderConfigurationRepository.Value.GetInitialSetOfProducts();
            InitialSetOfProducts(initialSetOfProductsParameters, tmpOrderInternalId);
        }

        /// <summary>
        /// Runs only for a stored order whose final-order data is not cached yet. Zero is stored
        /// first so a missing final order is not looked up again. The commitment amount and budget
        /// are read from whichever of the three commitment types the final order has.
        /// </summary>
        private void LoadFinalOrderIfNeeded()
        {
            if (OrderInternalId.HasValue && !_finalOrderTotalCommitment.HasValue)
            {
                _finalOrderTotalCommitment = default(decimal);

                var finalOrderCollection = new FinalOrderCollection(Customer);

                finalOrderCollection.LoadItems();

                FinalOrder finalOrder = finalOrderCollection.GetFinalOrder(OrderInternalId.Value);

                if (finalOrder != null)
                {
                    _finalOrderBudgetSpendings = finalOrder.GetBudgetSpendings();
                    _finalOrderBudgetSpendings.LoadItems();
                    if (finalOrder.Commitment is ReadOnlyCommitment)
                    {
                        _finalOrderTotalCommitment = ((ReadOnlyCommitment)finalOrder.Commitment).Amount;
                        _finalOrderCommitmentBudget = ((ReadOnlyCommitment)finalOrder.Commitment).Budget;
                    }
                    else if (finalOrder.Commitment is EditableCommitment)
                    {
                        _finalOrderTotalCommitment = ((EditableCommitment)finalOrder.Commitment).Amount;
                        _finalOrderCommitmentBudget = ((EditableCommitment)finalOrder.Commitment).Budget;
                    }
                    else if (finalOrder.Commitment is SettledCommitment)
                    {
                        _finalOrderTotalCommitment = ((SettledCommitment)finalOrder.Commitment).Amount;
                        _finalOrderCommitmentBudget = ((SettledCommitment)finalOrder.Commitment).Budget;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the configured Type and Id. An unknown type or id, or a custom set that
        /// the repository reports as not filled, falls back to the configured default set by
        /// recursion.
        /// </summary>
        private void InitialSetOfProducts(InitialSetOfProductsParameters initialSetOfProductsParameters, string tmpOrderInternalId = null)
        {
            switch (initialSetOfProductsParameters.Type)
            {
                case "BuiltInSetOfProducts":
                    switch (initialSetOfProductsParameters.Id)
                    {
                        case "All":
                            OrderTemporaryRepository.Value.InitialSetOfProductsAll(this, initialSetOfProductsParameters, tmpOrderInternalId);
                            break;

                        case "ListedAtCustomer":
                            OrderTemporaryRepository.Value.InitialSetOfProductsListedAtCustomer(this, initialSetOfProductsParameters, tmpOrderInternalId);
                            break;

                        case "AllExceptRestricted":
                            OrderTemporaryRepository.Value.InitialSetOfProductsAllExceptRestricted(this, initialSetOfProductsParameters, tmpOrderInternalId);
                            break;
                        // Hard listing uses the customer's listed products and soft listing uses
                        // all products; a customer with neither gets no set here.
                        case "BasedOnCustomerListingType":
                            HasProductsBasedOnCustomerListingType = true;
                            CustomerSTData customerSTData = Customer.GetSTData(SalesTeam);
                            if (customerSTData.IsUsingHardListing)
                            {
                                OrderTemporaryRepository.Value.InitialSetOfProductsListedAtCustomer(this, initialSetOfProductsParameters, tmpOrderInternalId);
                            }
                            else if (customerSTData.IsUsingSoftListing)
                            {
                                OrderTemporaryRepository.Value.InitialSetOfProductsAll(this, initialSetOfProductsParameters, tmpOrderInternalId);
                            }
                            break;
                        case "FromProductGroup":
                            OrderTemporaryRepository.Value.InitialSetOfProductsFromProductGroup(this, initialSetOfProductsParameters, tmpOrderInternalId);
                            break;

                        default:
                            InitialSetOfProducts(OrderConfigurationRepository.Value.GetDefaultInitialSetOfProducts(), tmpOrderInternalId);
                            break;
                    }
                    
                    break;

                case "CustomSetOfProducts":
                    
                    if (!OrderTemporaryRepository.Value.InitialSetOfProductsCustom(this, initialSetOfProductsParameters.Id, initialSetOfProductsParameters, tmpOrderInternalId))
                    {
                        InitialSetOfProducts(OrderConfigurationRepository.Value.GetDefaultInitialSetOfProducts(), tmpOrderInternalId);
                    }
                    
                    break;

                default:
                    InitialSetOfProducts(OrderConfigurationRepository.Value.GetDefaultInitialSetOfProducts(), tmpOrderInternalId);
                    break;
            }
        }

        /// <summary>
        /// Puts default codelist values and texts straight into the fields, bypassing the setters
        /// so nothing is written yet, and returns them for InsertNewOrder to store with the header.
        /// </summary>
        private OrderOtherHeaderFieldsInitializationValues InitOrderHeaderOtherFields()
        {
            var orderOtherHeaderFieldsInitializationValues = _orderInitializationRepository.Value.GetDefaultOrderHeaderOtherFields(this);

            _codelistItem1 = new Lazy<CodelistItem>(() => orderOtherHeaderFieldsInitializationValues.Codelist1);
            _codelistItem2 = new Lazy<CodelistItem>(() => orderOtherHeaderFieldsInitializationValues.Codelist2);
            _codelistItem3 = new Lazy<CodelistItem>(() => orderOtherHeaderFieldsInitializationValues.Codelist3);
            _codelistItem4 = new Lazy<CodelistItem>(() => orderOtherHeaderFieldsInitializationValues.Codelist4);
            _codelistItem5 = new Lazy<CodelistItem>(() => orderOtherHeaderFieldsInitializationValues.Codelist5);
            _codelistItem6 = new Lazy<CodelistItem>(() => orderOtherHeaderFieldsInitializationValues.Codelist6);
            _deliveryRemark = orderOtherHeaderFieldsInitializationValues.DeliveryRemark;
            _note = orderOtherHeaderFieldsInitializationValues.Note;
            _stringField = orderOtherHeaderFieldsInitializationValues.TextReserved;
            _integerField = orderOtherHeaderFieldsInitializationValues.IntegerReserved;
            _decimalField = orderOtherHeaderFieldsInitializationValues.DecimalReserved;

            return orderOtherHeaderFieldsInitializationValues;
        }

        #endregion        
    }
}
