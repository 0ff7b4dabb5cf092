/*
 * Loads one order row in the constructor with a single query that joins product, budget,
 * territory, campaign and payment data, and throws RecordNotFoundException when the row is
 * missing. FillFieldsFromDataReader copies plain columns into properties at once. It keeps the ids
 * of related objects in locals captured by Lazy factories, so code list items, discounts, budget,
 * item type and general info are built on first access. The owning Order supplies the order id,
 * campaign repository, sales team and temporary order id these factories use. The row quantity
 * collection is built eagerly at the end of filling, which forces the product to load during
 * construction.
 */
using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ReadOnlyOrderItem : IPaymentItem
    {
        #region Private Constants

        /// <summary>
        /// Selects one row by order id and row id; the column aliases match the names read back in
        /// FillFieldsFromDataReader, so renaming an alias on only one side breaks that read. The
        /// left joins keep the row when product, payment item, budget or territory is absent and
        /// return nulls for their columns. Several payment items for one row would yield several
        /// result rows, but the constructor reads only one.
        /// </summary>
        private const string OrderRowStatement
         = @"
         select OrderRow.ORDR_ID as OrderItemInternalId,
                OrderRow.ORDR_SeqNo as SequenceNumber,
                Product.PRD_ID as ProductId,
                OrderRow.ORDR_ProductName as ProductName,
                OrderRow.ORDR_ProductLongName as ProductLongName,
                OrderRow.ORDR_Qty as Quantity,
                OrderRow.ORDR_Unit as ProductUnit,
                OrderRow.ORDR_TaxP as VATRate,
                OrderRow.ORDR_TaxS as VAT,
                OrderRow.ORDR_TaxP2 as VAT2Rate,
                OrderRow.ORDR_TaxS2 as VAT2,
                OrderRow.ORDR_TaxP3 as VAT3Rate,
                OrderRow.ORDR_TaxS3 as VAT3,
                OrderRow.ORDR_Total as ValueWithoutVAT,
                OrderRow.ORDR_TotalR as ValueWithoutDiscountsAndVAT,
                OrderRow.ORDR_Weight as Weight,
                OrderRow.ORDR_Subtotal1 as Subtotal1, 
                OrderRow.ORDR_Subtotal2 as Subtotal2,
                OrderRow.ORDR_Subtotal3 as Subtotal3,
                OrderRow.ORDR_Subtotal4 as Subtotal4,
                OrderRow.ORDR_Subtotal5 as Subtotal5,
                OrderRow.ORDR_CL1 as Codelist1,
                OrderRow.ORDR_CL2 as Codelist2,
                OrderRow.ORDR_CL3 as Codelist3,
                OrderRow.ORDR_CL4 as Codelist4,
                OrderRow.ORDR_CL5 as Codelist5,
                OrderRow.ORDR_CL6 as Codelist6,
                OrderRow.ORDR_TReserved as TextField,
                OrderRow.ORDR_LReserved as IntegerField,
                OrderRow.ORDR_NReserved as DecimalField,
                OrderRow.ORDR_ShippingCarrier as ShippingCarrier,
                OrderRow.ORDR_TrackingCode as TrackingCode,
                OrderRow.ORDR_TrackingLink as TrackingLink,
                Budget.BUD_ID as BudgetInternalId,
                BudgetTerritoryAssignment.TER_ID as TerritoryInternalId,
                OrderRow.ORDR_Note as Note,
                OrderRow.ORDR_Type as RowType,
                OrderRow.ORDR_DisDesc as DisDesc,
                OrderRow.MA_ID as CampaignInternalId,
                OrderRow.ORDR_MarkActName as CampaignName,
                OrderRow.ORDR_CampaignProduct as CampaignProduct,
                (case when (OrderRow.ORDR_CampaignProduct = 0)
                   then (select MarkActConditionGroupProduct.MACG_ID
                           from MarkActConditionGroupProduct
                          where MarkActConditionGroupProduct.MA_ID = OrderRow.MA_ID
                            and MarkActConditionGroupProduct.PRD_ID = OrderRow.PRD_ID limit 1)
                      when (OrderRow.ORDR_CampaignProduct = 1)
                   then (select coalesce(MarkActRow.MAG_ID, -1)
                           from MarkActRow
                          where MarkActRow.MA_ID = OrderRow.MA_ID
                            and MarkActRow.PRD_ID = OrderRow.PRD_ID limit 1)
                   else null
                end) as CampaignGroupInternalId,
                Payment.PMT_DateCreated as PaidDate
           from OrderRow
               left outer join Product  
                 on Product.PRD_ID = OrderRow.PRD_ID
               left outer join PaymentItemORD
                 on PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID
               left outer join Budget
                 on Budget.BUD_ID = OrderRow.BudgetTerritory_BUD_ID
               left outer join BudgetTerritoryAssignment
                 on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
                and BudgetTerritoryAssignment.TER_ID = OrderRow.BudgetTerritory_TER_ID
               left outer join Payment
                 on Payment.PMT_ID = PaymentItemORD.PMT_ID
          where OrderRow.ORD_TID = @ordTid
            and OrderRow.ORDR_ID = @ordrId";

        #endregion

        #region Private Properties
        /// <summary>
        /// Owning order; supplies the order id for the query, Identifier and Equals, and the
        /// campaign repository, sales team and temporary id used by the lazy factories.
        /// </summary>
        private readonly Order _order;

        // Product
        private System.Lazy<Product> _product;

        // ProductPackage Unit
        private System.Lazy<ProductPackage> _productPackageUnit;

        // Codelist 1,  2,  3,  4,  5,  6 value
        private System.Lazy<CodelistItem> _codelist1Value;
        private System.Lazy<CodelistItem> _codelist2Value;
        private System.Lazy<CodelistItem> _codelist3Value;
        private System.Lazy<CodelistItem> _codelist4Value;
        private System.Lazy<CodelistItem> _codelist5Value;
        private System.Lazy<CodelistItem> _codelist6Value;

        // Item type
        private System.Lazy<OrderItemType> _itemType;

        // History Discount Collection
        private System.Lazy<AppliedDiscountCollection> _appliedDiscounts;
        /// <summary>
        /// Budget of the row; its factory returns null when the row has no budget id.
        /// </summary>
        private System.Lazy<BudgetData> _budgetData;

        /// <summary>
        /// General info entries of this row, keyed by the order's temporary order id and the row
        /// id.
        /// </summary>
        private System.Lazy<GenInfoCollection> _genInfoCollection;

        /// <summary>
        /// Built eagerly while filling, unlike the lazy fields, and returned unchanged by
        /// GetOrderRowQuantityCollection.
        /// </summary>
        private OrderRowQuantityCollection _orderRowQuantityCollection;
        #endregion

        #region Public Properties

        // Fields
        public int OrderItemInternalId { get; internal set; }
        public int SequenceNumber { get; internal set; }

        /// <summary>
        /// Already evaluated once construction finishes, because the quantity collection reads it;
        /// null when ProductId is null, for example when no Product record joins the row.
        /// </summary>
        public Product Product
        {
            get { return _product.Value; }
        }

        public string ProductName { get; internal set; }
        public string ProductLongName { get; internal set; }
        public decimal Quantity { get; internal set; }

        /// <summary>
        /// Package on the product whose name matches UnitName; null when there is no product or no
        /// unit name.
        /// </summary>
        public ProductPackage Unit
        {
            get { return _productPackageUnit.Value; }
        }

        /// <summary>
        /// Raw unit text from the row. The package lookup reads it on the first access of Unit, so
        /// a value set before then decides which package is found.
        /// </summary>
        public string UnitName { get; internal set; }
        /// <summary>
        /// The three VAT slots are copied straight from the row; a null column stays null here.
        /// </summary>
        public decimal? VATRate { get; internal set; }
        public decimal? VAT { get; internal set; }
        public decimal? VAT2Rate { get; internal set; }
        public decimal? VAT2 { get; internal set; }
        public decimal? VAT3Rate { get; internal set; }
        public decimal? VAT3 { get; internal set; }

        //budget
        public BudgetData Budget
        {
            get { return _budgetData.Value; }
        }

        /// <summary>
        /// The label is fetched from CustomLabelLoader on every read; this class caches nothing.
        /// </summary>
        public static string VATLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerVat1); }
        }

        public static string VAT2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerVat2); }
        }

        public static string VAT3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CustomerVat3); }
        }

        /// <summary>
        /// A null column becomes 0 here, as it does for ValueWithoutDiscountsAndVAT and Weight.
        /// </summary>
        public decimal ValueWithoutVAT { get; internal set; }
        public decimal ValueWithoutDiscountsAndVAT { get; internal set; }
        /// <summary>
        /// Private setter, so weight is set only from the database row.
        /// </summary>
        public decimal Weight { get; private set; }

        /// <summary>
        /// Built on first access from the row's DisDesc text, the order, the product id and the row
        /// id.
        /// </summary>
        public AppliedDiscountCollection AppliedDiscounts
        {
            get { return _appliedDiscounts.Value; }
        }

        public static string Codelist1Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist1); }
        }

        public static string Codelist2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist2); }
        }

        public static string Codelist3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist3); }
        }

        public static string Codelist4Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist4); }
        }

        public static string Codelist5Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist5); }
        }

        public static string Codelist6Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist6); }
        }

        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCustomText); }
        }

        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCustomInteger); }
        }

        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCustomDecimal); }
        }

        /// <summary>
        /// Each code list value resolves its stored id against the matching OrderRowCodelist list
        /// on first access; a null id column gives null.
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

        public string TextField { get; internal set; }
        public int? IntegerField { get; internal set; }
        public decimal? DecimalField { get; internal set; }
        public string ShippingCarrier { get; internal set; }
        public string TrackingCode { get; internal set; }
        public string TrackingLink { get; internal set; }
        public string Note { get; internal set; }

        /// <summary>
        /// A campaign id takes precedence and gives a campaign item type; otherwise the row type
        /// code list item is used, and with neither the result is null.
        /// </summary>
        public OrderItemType Type
        {
            get { return _itemType.Value; }
        }

        /// <summary>
        /// Two items are equal when their orders have the same internal id and their row ids match;
        /// any other IPaymentItem, including null, fails the pattern match and is unequal. Two
        /// orders with null ids match on that part, because lifted int? equality treats null ==
        /// null as true.
        /// </summary>
        public bool Equals(IPaymentItem paymentItem)
        {
            bool retVal = false;

            if (paymentItem is ReadOnlyOrderItem orderItem)
            {
                int? thisOrderInternalId = orderItem.Order.OrderInternalId;
                int? otherOrderInternalId = this.Order.OrderInternalId;
                retVal = (thisOrderInternalId == otherOrderInternalId) && (orderItem.OrderItemInternalId == OrderItemInternalId);
            }

            return retVal;

        }

        /// <summary>
        /// Calculates total available quantity of temporary order row.
        /// </summary>
        /// <returns>Temporary order row's total available quantity, or null if it's not available.</returns>
        public decimal? GetAtomicQuantity()
        {
            // unit present => quantity available
            decimal? retVal = null;
            // Example: a package with Qty 12 and Quantity 3 gives 36. Without a matched package
            // the result is null, not 0.
            if (Unit != null)
            {
                retVal = Unit.Qty * Quantity;
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Creation date of the payment reached through PaymentItemORD; null when no payment item
        /// joins the row.
        /// </summary>
        public DateTime? PaidDate { get; private set; }

        public GenInfoCollection GenInfoCollection
        {
            get { return _genInfoCollection.Value; }
        }

        #region Internal Properties, Indexers

        /// <summary>
        /// Subtotals are read from the row but exposed only inside the assembly.
        /// </summary>
        internal decimal? Subtotal1 { get; set; }
        internal decimal? Subtotal2 { get; set; }
        internal decimal? Subtotal3 { get; set; }
        internal decimal? Subtotal4 { get; set; }
        internal decimal? Subtotal5 { get; set; }

        /// <summary>
        /// Row value with all VAT added, where a missing VAT amount counts as zero. Example:
        /// ValueWithoutVAT 100 and VAT 21, with VAT2 and VAT3 null, gives 121.
        /// </summary>
        internal decimal Value
        {
            get
            {
                return ValueWithoutVAT
                       + ((VAT != null) ? VAT.Value : decimal.Zero)
                       + ((VAT2 != null) ? VAT2.Value : decimal.Zero)
                       + ((VAT3 != null) ? VAT3.Value : decimal.Zero);
            }
        }

        /// <summary>
        /// Combines order id and row id; order 15 with row 7 gives "15_7".
        /// </summary>
        internal string Identifier { get { return _order.OrderInternalId.ToString() + "_" + OrderItemInternalId.ToString(); } }

        internal Order Order { get { return _order; } }

        #endregion

        #region Explicit Implementations

        /// <summary>
        /// Reports this item to payment code as an order item.
        /// </summary>
        PaymentItemType IPaymentItem.Type { get { return PaymentItemType.Order; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor method. Created ReadOnlyOrderItem object.
        /// </summary>
        /// <param name="orderRowInternalId">Order  row internal id.</param>
        internal ReadOnlyOrderItem(Order order, int orderRowInternalId)
        {
            _order = order;
            // A missing order id is queried as 0. A missing row comes back as null, so the null
            // check below handles it.
            using (var ordRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(OrderRowStatement, parameters: new DbParameter[]
            {
                new DbIntParameter("ordTid", order.OrderInternalId.GetValueOrDefault()),
                new DbIntParameter("ordrId", orderRowInternalId)
            }, cacheCommand: true))
            {
                // Stops construction when the query finds no row, so no item exists with unfilled
                // fields.
                if (ordRow == null)
                {
                    throw new RecordNotFoundException();
                }

                // Filling runs while the reader row is still open; the using block disposes it
                // afterwards, so the lazy factories must capture copied values only.
                FillFieldsFromDataReader(ordRow);
            }
        }

        #endregion

        /// <summary>
        /// Returns the same instance on every call.
        /// </summary>
        public OrderRowQuantityCollection GetOrderRowQuantityCollection()
        {
            return _orderRowQuantityCollection;
        }

        #region Private Methods

        // Fills object with DB record DataReader.
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Non-nullable properties fall back to 0 when the column is null; nullable ones keep
            // null.
            OrderItemInternalId = dataReaderRow.GetIntValue(nameof(OrderItemInternalId)) ?? 0;

            ProductName = dataReaderRow.GetStringValue(nameof(ProductName), true);
            ProductLongName = dataReaderRow.GetStringValue(nameof(ProductLongName), true);
            
            SequenceNumber = dataReaderRow.GetIntValue(nameof(SequenceNumber)) ?? 0;

            Quantity = dataReaderRow.GetDecimalValue(nameof(Quantity)) ?? 0;
            VATRate = dataReaderRow.GetDecimalValue(nameof(VATRate));
            VAT = dataReaderRow.GetDecimalValue(nameof(VAT));
            VAT2Rate = dataReaderRow.GetDecimalValue(nameof(VAT2Rate));
            VAT2 = dataReaderRow.GetDecimalValue(nameof(VAT2));
            VAT3Rate = dataReaderRow.GetDecimalValue(nameof(VAT3Rate));
            VAT3 = dataReaderRow.GetDecimalValue(nameof(VAT3));
            ValueWithoutVAT = dataReaderRow.GetDecimalValue(nameof(ValueWithoutVAT)) ?? 0;
            ValueWithoutDiscountsAndVAT = dataReaderRow.GetDecimalValue(nameof(ValueWithoutDiscountsAndVAT)) ?? 0;
            Weight = dataReaderRow.GetDecimalValue(nameof(Weight)) ?? 0;

            TextField = dataReaderRow.GetStringValue(nameof(TextField), true);
            IntegerField = dataReaderRow.GetIntValue(nameof(IntegerField));
            DecimalField = dataReaderRow.GetDecimalValue(nameof(DecimalField));
            ShippingCarrier = dataReaderRow.GetStringValue(nameof(ShippingCarrier), true);
            TrackingCode = dataReaderRow.GetStringValue(nameof(TrackingCode), true);
            TrackingLink = dataReaderRow.GetStringValue(nameof(TrackingLink), true);
            Note = dataReaderRow.GetStringValue(nameof(Note), true);

            // Product
            int? pPrdID = dataReaderRow.GetIntValue("ProductId");
            // Ids are copied into locals so the Lazy factories below capture plain values and
            // never touch the disposed reader row.
            int? pRowType = dataReaderRow.GetIntValue("RowType");

            // A null product id gives a null product instead of a lookup.
            _product = new Lazy<Product>(() =>
            {
                if (!pPrdID.HasValue)
                {
                    return null;
                }

                return new Product(pPrdID.Value);
            }
                );

            // A null CampaignProduct counts as false, which selects the condition item type
            // branch.
            bool isCampaignProduct = dataReaderRow.GetBoolValue("CampaignProduct") ?? false;
            int? pCampaignInternalId = dataReaderRow.GetIntValue("CampaignInternalId");
            string pMarkActName = dataReaderRow.GetStringValue("CampaignName", true);
            // The query chooses this id by CampaignProduct: 0 looks up a condition group id, 1
            // looks up a campaign row group id with a null group mapped to -1, and any other value
            // gives null. Null here, for example when no matching campaign row exists, becomes 0.
            // Example: CampaignProduct 1 with a matching row whose group id is null yields -1.
            int pCampaignGroupInternalId = dataReaderRow.GetIntValue("CampaignGroupInternalId") ?? 0;

            // Resolved on first access through the order's campaign repository or the OrderRowType
            // code list.
            _itemType = new Lazy<OrderItemType>(() =>
            {
                if (pCampaignInternalId != null)
                {
                    // Campaign product rows get a product group. Other campaign rows get a
                    // condition group looked up with the same group id.
                    if (isCampaignProduct)
                        return new OrderCampaignItemType(_order.CampaignOrderRepository.GetCampaign(pCampaignInternalId), pMarkActName,
                            _order.CampaignOrderRepository.GetCampaignProductGroup(pCampaignInternalId, pCampaignGroupInternalId));
                    return new OrderCampaignConditionItemType(_order.CampaignOrderRepository.GetCampaign(pCampaignInternalId), pMarkActName,
                        _order.CampaignOrderRepository.GetCampaignConditionGroup(pCampaignInternalId, pCampaignGroupInternalId));
                }
                // Without a campaign, the row type code list item decides; a null row type gives
                // null.
                return pRowType != null
                    ? new OrderStandardItemType(CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowType, pRowType.Value))
                    : null;
            });

            Subtotal1 = dataReaderRow.GetDecimalValue(nameof(Subtotal1));
            Subtotal2 = dataReaderRow.GetDecimalValue(nameof(Subtotal2));
            Subtotal3 = dataReaderRow.GetDecimalValue(nameof(Subtotal3));
            Subtotal4 = dataReaderRow.GetDecimalValue(nameof(Subtotal4));
            Subtotal5 = dataReaderRow.GetDecimalValue(nameof(Subtotal5));

            int? pCodelist1InternalId = dataReaderRow.GetIntValue("Codelist1");
            int? pCodelist2InternalId = dataReaderRow.GetIntValue("Codelist2");
            int? pCodelist3InternalId = dataReaderRow.GetIntValue("Codelist3");
            int? pCodelist4InternalId = dataReaderRow.GetIntValue("Codelist4");
            int? pCodelist5InternalId = dataReaderRow.GetIntValue("Codelist5");
            int? pCodelist6InternalId = dataReaderRow.GetIntValue("Codelist6");

            // Each factory captures its own id. The six blocks differ only in the id and the code
            // list they use.
            _codelist1Value = new Lazy<CodelistItem>(() =>
            {
                if (!pCodelist1InternalId.HasValue) return null;

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist1, pCodelist1InternalId.Value);
            }
            );

            _codelist2Value = new Lazy<CodelistItem>(() =>
            {
                if (!pCodelist2InternalId.HasValue) return null;

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist2, pCodelist2InternalId.Value);
            }
            );

            _codelist3Value = new Lazy<CodelistItem>(() =>
            {
                if (!pCodelist3InternalId.HasValue) return null;

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist3, pCodelist3InternalId.Value);
            }
            );

            _codelist4Value = new Lazy<CodelistItem>(() =>
            {
                if (!pCodelist4InternalId.HasValue) return null;

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist4, pCodelist4InternalId.Value);
            }
            );

            _codelist5Value = new Lazy<CodelistItem>(() =>
            {
                if (!pCodelist5InternalId.HasValue) return null;

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist5, pCodelist5InternalId.Value);
            }
            );

            _codelist6Value = new Lazy<CodelistItem>(() =>
            {
                if (!pCodelist6InternalId.HasValue) return null;

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist6, pCodelist6InternalId.Value);
            }
            );

            //unit
            UnitName = dataReaderRow.GetStringValue("ProductUnit", true);

            // Reads _product and UnitName when the factory is first evaluated, not when it is
            // created.
            _productPackageUnit = new Lazy<ProductPackage>(() =>
            {
                if (_product.Value == null || UnitName == null)
                {
                    return null;
                }

                return _product.Value.GetPackage(UnitName);
            }
                );

            string pDisDesc = dataReaderRow.GetStringValue("DisDesc", false);

            // History Discount Collection
            _appliedDiscounts = new Lazy<AppliedDiscountCollection>(() =>
            {
                // OrderItemInternalId is read when the discounts are first requested, so the value
                // the property holds at that moment is used.
                return new AppliedDiscountCollection(pDisDesc, _order, pPrdID, OrderItemInternalId, true);
            });

            int? pBudgetInternalId = dataReaderRow.GetIntValue("BudgetInternalId");
            int? pBudgetTerritoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId");

            // Budget and territory ids together give a territory-specific Budget, a budget id
            // alone gives plain BudgetData, and no budget id gives null. The territory id is null
            // whenever no BudgetTerritoryAssignment matches the row's budget and territory
            // columns.
            _budgetData = new Lazy<BudgetData>(() =>
            {
                if (pBudgetInternalId.HasValue && pBudgetTerritoryInternalId.HasValue) return new Budget(pBudgetInternalId.Value, pBudgetTerritoryInternalId.Value);
                return pBudgetInternalId.HasValue ? new BudgetData(pBudgetInternalId.Value) : null;
            });

            PaidDate = dataReaderRow.GetDateTimeValue(nameof(PaidDate));

            // General info is keyed by the order's temporary order id, the row id as text and the
            // sales team id; the two flags are passed as they are.
            _genInfoCollection = new Lazy<GenInfoCollection>(() =>
                new GenInfoCollection(GenInfoReference.OrderRow, _order.TemporaryOrderInternalId, OrderItemInternalId.ToString(),
                    _order.SalesTeam.SalesTeamInternalId, true, false));
            // Reading _product.Value here creates the product during construction rather than on
            // first use; the order id is passed as a nullable value.
            _orderRowQuantityCollection = new OrderRowQuantityCollection(_order.OrderInternalId, OrderItemInternalId, _product.Value);
        }
        #endregion
    }
}
