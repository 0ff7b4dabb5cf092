/*
 * Loads one order template by internal id and exposes it as a read-only Order. A single query
 * joins Order_tab to its optional extension row and also computes net weight and each count from
 * the order rows. The constructor runs that query and throws RecordNotFoundException when no row
 * is returned. It then copies the scalar columns into properties and wraps each foreign id in a
 * Lazy, which resolves the object on first access and yields null when the column was null. Both
 * CreateNewDraft overloads check the requested order type, then pass this template to the draft
 * initialization repository, which builds a new OrderDraft from it.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Documents.Orders
{
   public class OrderTemplate : Order
   {
      #region Statements

      /// <summary>
      /// TotalNettoWeight multiplies each row's quantity by the net weight of the packaging unit
      /// matched on product and unit name; a null net weight counts as 0, and a row with no
      /// matching ProdPackU drops out of the join. For example, 3 units at 0.5 plus 2 units at 1.0
      /// gives 3.5. TotalNumberOfEaches sums quantity times units per package, so 2 cases of 12
      /// give 24. For a template with no rows both sums are null. The left outer join leaves every
      /// Order_tabExt column null when no extension row exists.
      /// </summary>
      private const string OrderStatement = @"
         select Order_tab.ORD_TID as OrderInternalId,
                Order_tab.ORD_RealID as ExternalId,
                Order_tab.ORD_TemplateName as Name,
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
                (select sum(OrderRow.ORDR_QTY * OrderRow.ORDR_UNITQTY)
                   from OrderRow
                  where OrderRow.ORD_TID = Order_tab.ORD_TID) as TotalNumberOfEaches,
                Order_tab.ORD_Type as OrdType,
                Order_tab.ORD_BillTo_ID as OrdBillTo,
                Order_tab.ORD_ShipTo_ID as OrdShipTo,
                Order_tab.ORD_Payer_ID as OrdPayer,
                Order_tab.ORD_DeliveryDate as DeliveryDate,
                Order_tab.ORD_CL1 as Codelist1,
                Order_tab.ORD_CL2 as Codelist2,
                Order_tab.ORD_CL3 as Codelist3,
                Order_tab.ORD_CL4 as Codelist4,
                Order_tab.ORD_CL5 as Codelist5,
                Order_tab.ORD_CL6 as Codelist6,
                Order_tab.CUS_ID as CustomerId,
                Order_tab.DST_ID as WholesalerId,
                Order_tab.ST_ID as SalesTeamId,
                Order_tab.PT_ID as PaymentTermInternalId,
                Order_tab.ORD_CostCenter as CostCenter,
                Order_tab.ORD_ValidFrom as ValidFrom,
                Order_tab.ORD_ValidTill as ValidTill,
                Order_tabExt.ORDE_Identifier as Identifier,
                Order_tabExt.ORDE_PONumber as OrderPONumber,
                Order_tabExt.ORDE_TReserved as TextField,
                Order_tabExt.ORDE_LReserved as IntegerField,
                Order_tabExt.ORDE_NReserved as DecimalField,
                Order_tabExt.ORDE_Note as Note
         from Order_tab
             left outer join Order_tabExt
                on Order_tabExt.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_TID = @ordTid";

      #endregion

      #region Read-only lazy read (used when saving), but lazy load on GET

      /// <summary>
      /// Built by the constructor after the fields are filled; the collection itself is created
      /// only on the first read of OrderItems.
      /// </summary>
      private readonly Lazy<ReadOnlyOrderItemCollection> _readOnlyOrderRowCollection;

      #endregion

      #region Read-only lazy loaded properties

      /// <summary>
      /// Not readonly because FillFieldsFromDataReader assigns them, and readonly fields may only
      /// be assigned in a constructor; each one resolves through its own codelist id.
      /// </summary>
      private Lazy<CodelistItem> _codelist1Value;
      private Lazy<CodelistItem> _codelist2Value;
      private Lazy<CodelistItem> _codelist3Value;
      private Lazy<CodelistItem> _codelist4Value;
      private Lazy<CodelistItem> _codelist5Value;
      private Lazy<CodelistItem> _codelist6Value;

      /// <summary>
      /// BillTo, ShipTo, Payer and Wholesaler resolve through GetCustomerIfExist, whereas _customer
      /// constructs a Customer directly.
      /// </summary>
      private Lazy<Customer> _billTo;
      private Lazy<Customer> _shipTo;
      private Lazy<Customer> _payer;
      private Lazy<Customer> _customer;
      private Lazy<SalesTeam> _salesTeam;
      private Lazy<PaymentTerm> _paymentTerm;
      /// <summary>
      /// Starts as a lookup of the ORD_CostCenter column; the CostCenter setter replaces it.
      /// </summary>
      private Lazy<CodelistItem> _costCenter;

      #endregion

      #region Non-lazy properties

      /// <summary>
      /// Only the activity-based CreateNewDraft passes this value on to the draft.
      /// </summary>
      private CodelistItem _parentCostCenter;
      #endregion

      #region Constructors

      /// <summary>
      /// OrderTemplateCollection.Load calls this without a parent cost center, so the field stays
      /// null for templates obtained that way.
      /// </summary>
      internal OrderTemplate(int orderInternalId, CodelistItem parentCostCenter = null)
      {
         _parentCostCenter = parentCostCenter;
         // The reader is disposed when the using block ends, so every value needed later must be
         // copied out of it inside this block.
         using (DbDataReaderRow reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(OrderStatement, true, new DbIntParameter("ordTid", orderInternalId)))
         {
            // A null reader means no Order_tab row has this ORD_TID.
            if (reader == null)
               throw new RecordNotFoundException();

            FillFieldsFromDataReader(reader);
         }

         // The lambda captures this, and the collection is constructed with false as its second
         // argument.
         _readOnlyOrderRowCollection = new Lazy<ReadOnlyOrderItemCollection>(() => new ReadOnlyOrderItemCollection(this, false));
      }

      #endregion

      #region Public properties

      /// <summary>
      /// OrderTypeInternal is a base-class Lazy assigned in FillFieldsFromDataReader; a null
      /// ORD_Type gives null.
      /// </summary>
      public CodelistItem Type
      {
         get
         {
            return OrderTypeInternal.Value;
         }
      }

      public Customer BillTo
      {
         get
         {
            return _billTo.Value;
         }
      }

      public Customer ShipTo
      {
         get
         {
            return _shipTo.Value;
         }
      }

      public Customer Payer
      {
         get
         {
            return _payer.Value;
         }
      }

      public DateTime? DeliveryDate { get; internal set; }

      public string DeliveryRemark { get; internal set; }

      public CodelistItem Codelist1Value
      {
         get
         {
            return _codelist1Value.Value;
         }
      }

      public CodelistItem Codelist2Value
      {
         get
         {
            return _codelist2Value.Value;
         }
      }

      public CodelistItem Codelist3Value
      {
         get
         {
            return _codelist3Value.Value;
         }
      }

      public CodelistItem Codelist4Value
      {
         get
         {
            return _codelist4Value.Value;
         }
      }

      public CodelistItem Codelist5Value
      {
         get
         {
            return _codelist5Value.Value;
         }
      }

      public CodelistItem Codelist6Value
      {
         get
         {
            return _codelist6Value.Value;
         }
      }

      public string Identifier { get; internal set; }

      public string OrderPONumber { get; internal set; }

      public string TextField { get; internal set; }

      public int? IntegerField { get; internal set; }

      public decimal? DecimalField { get; internal set; }

      public string Note { get; internal set; }

      /// <summary>
      /// InitOrder(false) runs on every read, before the lazily built row collection is returned.
      /// </summary>
      public ReadOnlyOrderItemCollection OrderItems
      {
         get
         {
            InitOrder(false);
            return _readOnlyOrderRowCollection.Value;
         }
      }

      /// <summary>
      /// WholesalerInternal is a base-class Lazy filled from DST_ID.
      /// </summary>
      public Customer Wholesaler
      {
         get
         {
            return WholesalerInternal.Value;
         }
      }

      public PaymentTerm PaymentTerm
      {
         get
         {
            return _paymentTerm.Value;
         }
      }

      public override SalesTeam SalesTeam
      {
         get
         {
            return _salesTeam.Value;
         }
      }

      public string TemplateName { get; internal set; }

      public DateTime? ValidFrom { get; internal set; }

      public DateTime? ValidTill { get; internal set; }

      public override Customer Customer
      {
         get
         {
            return _customer.Value;
         }
      }

      /// <summary>
      /// A template has no separate temporary id, so its stored internal id is returned as text;
      /// for example, 42 becomes "42".
      /// </summary>
      public override string TemporaryOrderInternalId
      {
         get
         {
            return OrderInternalId.ToString();
         }
      }

      internal override OrderType OrderType
      {
         get
         {
            return OrderType.OrderTemplate;
         }
      }

      /// <summary>
      /// OrderTemplateCollection binds this value to ORD_Status, so only rows with that status are
      /// listed as templates.
      /// </summary>
      internal static string StatusIdentifier
      {
         get
         {
            return "Template";
         }
      }

      /// <summary>
      /// Assigning a value replaces the Lazy with one that returns that value, so the stored column
      /// is no longer consulted for this instance.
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

      /// <summary>
      /// A plain field with no lazy load; it holds whatever the constructor or the setter stored
      /// last.
      /// </summary>
      internal override CodelistItem ParentCostCenter
      {
         get { return _parentCostCenter; }
         set { _parentCostCenter = value; }
      }

      #endregion

      #region Public methods
      /// <summary>
      /// Provide functionality for template assignment
      /// </summary>
      /// <param name="activity">Activity used for template copy</param>
      /// <param name="orderType">Order type used for template copy</param>
      /// <param name="initializationDataType">Specify whether or not should be included activaty data in template</param>
      /// <returns>Newly created instance of the order draft</returns>
      public OrderDraft CreateNewDraft(CustomerActivity activity, CodelistItem orderType, OrderDraftInitializationDataType initializationDataType)
      {
         // The order type is checked against the activity's user and customer before any draft is
         // built; this overload also forwards _parentCostCenter, which the other overload does
         // not.
         ChceckOrderTypeBeforeCopy(activity.User, activity.Customer, orderType);
         return OrderDraftInitializationDataRepository.Value.InitializeOrderDraft(this, orderType, activity,
                                                            initializationDataType, OrderInternalId, _parentCostCenter);
      }
      /// <summary>
      /// Provide functionality for template ussage
      /// </summary>
      /// <param name="customer">Customer for which the template is copied</param>
      /// <param name="trip">Trip for which the template is copied</param>
      /// <param name="user">User for which the template is copied</param>
      /// <param name="orderType">Order type used for template copy</param>
      /// <param name="initializationDataType">Specify whether or not should be included customer data in template</param>
      /// <returns>Newly created instance of the order draft</returns>
      public OrderDraft CreateNewDraft(Customer customer, Trip trip, User user, CodelistItem orderType, OrderDraftInitializationDataType initializationDataType)
      {
         ChceckOrderTypeBeforeCopy(user, customer, orderType);
         // The caller's customer, trip and user stand in for an activity; the template's own
         // internal id is passed along with the template itself.
         return OrderDraftInitializationDataRepository.Value.InitializeOrderDraft(this, orderType, customer, trip, user, initializationDataType, OrderInternalId);
      }

      #endregion

      #region Private methods

      /// <summary>
      /// Called only from the constructor while the reader is open. Scalar columns are copied now.
      /// Id columns are copied into locals that the Lazy closures capture, because those closures
      /// run after the reader has been disposed.
      /// </summary>
      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         OrderInternalId = dataReaderRow.GetIntValue("OrderInternalId");
         ExternalId = dataReaderRow.GetStringValue("ExternalId", true);
         OrderNumber = dataReaderRow.GetStringValue("OrderNumber", true);
         GrossWeight = dataReaderRow.GetDecimalValue("TotalWeight");

         // Unlike the totals below, this value is assigned as read, without GetValueOrDefault.
         NettoWeight = dataReaderRow.GetDecimalValue("TotalNettoWeight");

         TotalVolume = dataReaderRow.GetDecimalValue("TotalVolume");
         // GetValueOrDefault turns a null total into 0; for a template with no rows,
         // TotalNumberOfEaches becomes 0.
         TotalValue = dataReaderRow.GetDecimalValue("TotalValue").GetValueOrDefault();
         TotalValueWithoutVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutVAT").GetValueOrDefault();
         TotalValueWithoutDiscountsAndVAT = dataReaderRow.GetDecimalValue("TotalValueWithoutDiscountsAndVAT").GetValueOrDefault();
         TotalNumberOfEaches = dataReaderRow.GetDecimalValue("TotalNumberOfEaches").GetValueOrDefault();

         DeliveryDate = dataReaderRow.GetDateTimeValue("DeliveryDate");

         Identifier = dataReaderRow.GetStringValue("Identifier", true);
         OrderPONumber = dataReaderRow.GetStringValue("OrderPONumber", true);
         TextField = dataReaderRow.GetStringValue("TextField", true);
         IntegerField = dataReaderRow.GetIntValue("IntegerField");
         DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
         Note = dataReaderRow.GetStringValue("Note", true);

         TemplateName = dataReaderRow.GetStringValue("Name", true);

         // needed for lazy load
         var ordTypeId = dataReaderRow.GetIntValue("OrdType");
         // Each id is nullable; the matching Lazy checks HasValue and returns null rather than
         // looking up a missing key.
         var billToId = dataReaderRow.GetIntValue("OrdBillTo");
         var shipToId = dataReaderRow.GetIntValue("OrdShipTo");
         var payerId = dataReaderRow.GetIntValue("OrdPayer");

         // Resolved from the OrderType codelist on the first read of Type.
         OrderTypeInternal = new Lazy<CodelistItem>(() =>
         {
            if (!ordTypeId.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderType, ordTypeId.Value);
         });

         // The bill-to, ship-to and payer ids may differ from CUS_ID, so each one gets its own
         // lookup.
         _billTo = new Lazy<Customer>(() =>
         {
            if (!billToId.HasValue)
               return null;

            return GetCustomerIfExist(billToId.Value);
         });

         _shipTo = new Lazy<Customer>(() =>
         {
            if (!shipToId.HasValue)
               return null;

            return GetCustomerIfExist(shipToId.Value);
         });

         _payer = new Lazy<Customer>(() =>
         {
            if (!payerId.HasValue)
               return null;

            return GetCustomerIfExist(payerId.Value);
         });

         // needed for lazy load
         var customerId = dataReaderRow.GetIntValue("CustomerId");
         var wholesalerId = dataReaderRow.GetIntValue("WholesalerId");
         var salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");

         // A SalesTeam is constructed from the ST_ID column on first access to SalesTeam.
         _salesTeam = new Lazy<SalesTeam>(() =>
         {
            if (!salesTeamId.HasValue)
               return null;

            return new SalesTeam(salesTeamId.Value);
         });

         // Unlike the other customer lookups, this one constructs a Customer directly instead of
         // calling GetCustomerIfExist.
         _customer = new Lazy<Customer>(() =>
         {
            if (!customerId.HasValue)
               return null;

            return new Customer(customerId.Value);
         });

         WholesalerInternal = new Lazy<Customer>(() =>
         {
            if (!wholesalerId.HasValue)
               return null;

            return GetCustomerIfExist(wholesalerId.Value);
         });

         // needed for lazy load
         var codelist1 = dataReaderRow.GetIntValue("Codelist1");
         var codelist2 = dataReaderRow.GetIntValue("Codelist2");
         var codelist3 = dataReaderRow.GetIntValue("Codelist3");
         var codelist4 = dataReaderRow.GetIntValue("Codelist4");
         var codelist5 = dataReaderRow.GetIntValue("Codelist5");
         var codelist6 = dataReaderRow.GetIntValue("Codelist6");

         // Columns ORD_CL1 to ORD_CL6 resolve against OrderCodelist1 to OrderCodelist6 in the same
         // order; for example, ORD_CL3 is looked up in OrderCodelist3.
         _codelist1Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist1.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist1, codelist1.Value);
         });

         _codelist2Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist2.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist2, codelist2.Value);
         });

         _codelist3Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist3.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist3, codelist3.Value);
         });

         _codelist4Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist4.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist4, codelist4.Value);
         });

         _codelist5Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist5.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist5, codelist5.Value);
         });

         _codelist6Value = new Lazy<CodelistItem>(() =>
         {
            if (!codelist6.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderCodelist6, codelist6.Value);
         });

         var paymentTermInternalId = dataReaderRow.GetIntValue("PaymentTermInternalId");

         // GetPaymentTermIfExists resolves PT_ID on the first read of PaymentTerm.
         _paymentTerm = new Lazy<PaymentTerm>(() =>
         {
            if (!paymentTermInternalId.HasValue)
               return null;

            return GetPaymentTermIfExists(paymentTermInternalId.Value);
         });

         var costCenterId = dataReaderRow.GetIntValue("CostCenter");

         // ORD_CostCenter is looked up in the CostCenter codelist unless the CostCenter setter
         // runs first.
         _costCenter = new Lazy<CodelistItem>(() =>
         {
            if (!costCenterId.HasValue)
               return null;

            return CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterId.Value);
         });

         // These are stored unchecked here; OrderTemplateCollection applies the validity window
         // when listing templates.
         ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
         ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
      }

      #endregion
   }
}
