/*
 * Represents one line of an order draft while it is being edited, backed by a row in the temporary
 * order item table keyed by the draft's temporary order id and the row id. The constructor reads
 * that row once and keeps plain values in fields. Lookups such as product, unit, codelist values
 * and item type are wrapped in Lazy, so they load only when read. Each setter checks that the
 * draft and the line are editable, writes the change straight to the temporary repository and
 * resets the line's cached validation on the draft. Quantity and unit changes also recompute the
 * change reason, the order totals, the line's pricing and the automatic returnables, in that
 * order, while pricing figures come from the draft's live pricing data when it has any and
 * otherwise from the values loaded with the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Instances are created only inside the assembly from an OrderDraft, which supplies the
    /// editability check, sales team, pricing, validation, campaign and returnables services that
    /// the mutations use.
    /// </summary>
    public class EditableOrderItem
    {
        /// <summary>
        /// Loads a single temporary line with its product names, pricing snapshot, codelist keys,
        /// campaign data and the quantities recorded with the Ordered and Rejected statuses. The
        /// inner join to Product means a line whose product row is missing is not found at all.
        /// CampaignGroupInternalId comes from the condition group table for condition products and
        /// from the campaign row table for campaign products, where a missing group yields -1.
        /// TemplateSequenceNumber is the lowest sequence number of the same product in the template
        /// order, or null when the template lacks that product.
        /// </summary>
        private const string TemporaryOrderItemStatement =
@"
         select TemporaryOrderItem.OrderItemInternalId as OrderItemInternalId,
                TemporaryOrderItem.SequenceNumber as SequenceNumber,
                TemporaryOrderItem.ProductInternalId as ProductId,
                Product.PRD_Name as ProductName,
                Product.PRD_LongName as ProductLongName,
                TemporaryOrderItem.PriceOfEach as PriceOfEach,
                TemporaryOrderItem.Quantity as OrdrQuantity,
                TemporaryOrderItem.UoM as ProductUnit,
                TemporaryOrderItem.VATRate as VATRate,
                TemporaryOrderItem.VATValue as VAT,
                TemporaryOrderItem.VAT2Rate as VAT2Rate,
                TemporaryOrderItem.VAT2Value as VAT2,
                TemporaryOrderItem.VAT3Rate as VAT3Rate,
                TemporaryOrderItem.VAT3Value as VAT3,
                TemporaryOrderItem.TotalValueWithoutVAT as ValueWithoutVAT,
                TemporaryOrderItem.TotalValueWithoutDiscountsAndVAT as ValueWithoutDiscountsAndVAT,
                TemporaryOrderItem.InitialValueWithoutVAT as InitialValueWithoutVAT,
                TemporaryOrderItem.OrderItemType as TypeId,
                TemporaryOrderItem.DiscountDesc as DiscountDesc,
                TemporaryOrderItem.Codelist1 as Codelist1,
                TemporaryOrderItem.Codelist2 as Codelist2,
                TemporaryOrderItem.Codelist3 as Codelist3,
                TemporaryOrderItem.Codelist4 as Codelist4,
                TemporaryOrderItem.Codelist5 as Codelist5,
                TemporaryOrderItem.Codelist6 as Codelist6,
                TemporaryOrderItem.ReservedText as TextField,
                TemporaryOrderItem.ReservedInteger as IntegerField,
                TemporaryOrderItem.ReservedDecimal as DecimalField,
                TemporaryOrderItem.Note as Note,
                TemporaryOrderItem.CampaignInternalId as CampaignInternalId,
                TemporaryOrderItem.ReasonCodelistId as ReasonCodelistId,
                TemporaryOrderItem.ReasonCodelistKey as ReasonCodelistKey,
                MarkAct.MA_Name as CampaignName,
                TemporaryOrderItem.CampaignItemType as CampaignItemType,
                (case when (TemporaryOrderItem.CampaignItemType = 'ConditionProduct')
                   then (select MarkActConditionGroupProduct.MACG_ID
                           from MarkActConditionGroupProduct
                          where MarkActConditionGroupProduct.MA_ID = TemporaryOrderItem.CampaignInternalId
                            and MarkActConditionGroupProduct.PRD_ID = TemporaryOrderItem.ProductInternalId limit 1)
                      when (TemporaryOrderItem.CampaignItemType = 'CampaignProduct')
                   then (select coalesce(MarkActRow.MAG_ID, -1)
                           from MarkActRow
                          where MarkActRow.MA_ID = TemporaryOrderItem.CampaignInternalId
                            and MarkActRow.PRD_ID = TemporaryOrderItem.ProductInternalId limit 1)
                   else null
                end) as CampaignGroupInternalId,
                (select TemplateOrderRow.ORDR_SeqNo
                   from OrderRow as TemplateOrderRow
                  where TemplateOrderRow.ORD_TID = @templateId
                    and TemplateOrderRow.PRD_ID = TemporaryOrderItem.ProductInternalId
                  order by TemplateOrderRow.ORDR_SeqNo limit 1) as TemplateSequenceNumber,
                OrderRowQty_Ordered.ORDRQ_Qty as OrderedQuantity,
                OrderRowQty_Ordered.ORDRQ_Unit as OrderedUnit,
                OrderRowQty_Rejected.ORDRQ_Qty as RejectedQuantity
       from TemporaryOrderItem
            join Product
              on Product.PRD_ID = TemporaryOrderItem.ProductInternalId  
            left outer join MarkAct
              on MarkAct.MA_ID = TemporaryOrderItem.CampaignInternalId
            left outer join OrderRowQty as OrderRowQty_Ordered
                 on OrderRowQty_Ordered.ORD_TID = TemporaryOrderItem.OrderInternalId
                and OrderRowQty_Ordered.ORDR_ID = TemporaryOrderItem.OrderItemInternalId
                and OrderRowQty_Ordered.ORDRQ_ID = @OrderedQty
            left outer join OrderRowQty as OrderRowQty_Rejected
                 on OrderRowQty_Rejected.ORD_TID = TemporaryOrderItem.OrderInternalId
                and OrderRowQty_Rejected.ORDR_ID = TemporaryOrderItem.OrderItemInternalId
                and OrderRowQty_Rejected.ORDRQ_ID = @RejectedQty
      where TemporaryOrderItem.OrderInternalId = @guId
        and TemporaryOrderItem.OrderItemInternalId = @ordrId";

        /// <summary>
        /// Each item has its own repository instance for writing its changes to the temporary
        /// tables; only SetOrderItemQuantityByDeliverySchedule uses the draft's shared repository
        /// instead.
        /// </summary>
        private readonly OrderTemporaryRepository _orderTemporaryStorage = new OrderTemporaryRepository();
        /// <summary>
        /// Possible values for the six line codelists and the three change-reason lists; each list
        /// is built on first read, filtered by the draft's sales team, and then kept for the life
        /// of the item.
        /// </summary>
        private readonly Lazy<CodelistItemCollection> _codelist1Collection;
        private readonly Lazy<CodelistItemCollection> _codelist2Collection;
        private readonly Lazy<CodelistItemCollection> _codelist3Collection;
        private readonly Lazy<CodelistItemCollection> _codelist4Collection;
        private readonly Lazy<CodelistItemCollection> _codelist5Collection;
        private readonly Lazy<CodelistItemCollection> _codelist6Collection;
        private readonly Lazy<CodelistItemCollection> _increaseReasonCollection;
        private readonly Lazy<CodelistItemCollection> _decreaseReasonCollection;
        private readonly Lazy<CodelistItemCollection> _rejectedReasonCollection;

        /// <summary>
        /// All editability, pricing, validation and returnables calls go through this draft.
        /// </summary>
        private readonly OrderDraft _order;
        /// <summary>
        /// Setters replace these Lazy fields with a new Lazy that holds the assigned value, so a
        /// read after a set returns that value without another database lookup.
        /// </summary>
        private Lazy<OrderProduct> _product;
        private Lazy<ProductPackage> _productPackageUnit;
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
        private Lazy<OrderItemType> _itemType;
        private AppliedDiscountCollection _appliedDiscounts;
        /// <summary>
        /// Count in the chosen unit, not in base units; GetOrderRowQtyChangeStatus multiplies it by
        /// Unit.Qty to compare it with the ordered quantity.
        /// </summary>
        private decimal _quantity;
        private string _stringField;
        private int? _integerField;
        private decimal? _decimalField;
        private string _note;

        /// <summary>
        /// Pricing snapshot loaded with the row; the public properties return these only when the
        /// draft holds no live pricing data for this line.
        /// </summary>
        private decimal? _vat;
        private decimal? _vat2;
        private decimal? _vat3;
        private decimal _valueWithoutVAT;
        private decimal _valueWithoutDiscountsAndVAT;
        private decimal _initialValueWithoutVAT;
        /// <summary>
        /// Created on the first read of ApplicableManualDiscounts and reused afterwards.
        /// </summary>
        private ApplicableManualDiscountCollection _applicableManualDiscount;
        private Lazy<GenInfoCollection> _genInfoCollection;
        private Lazy<EditableDeliveryScheduleCollection> _deliverySchedules;
        /// <summary>
        /// Holds a reason from one of three codelists, identified by the codelist id stored with
        /// the key.
        /// </summary>
        private Lazy<CodelistItem> _changeReasonValue;
        private Lazy<ProductPackage> _orderedPackageUnit;

        /// <summary>
        /// Reads the row and fills all fields, then sets up the collections. When no row matches
        /// the temporary order id and the row id, RecordNotFoundException is thrown. The reader is
        /// disposed before any Lazy value is evaluated, which is why FillFieldsFromDataReader
        /// copies each column into locals that the Lazy delegates capture.
        /// </summary>
        internal EditableOrderItem(OrderDraft order, int orderRowInternalId)
        {
            var database = DatabaseContext.Current.Database;

            _order = order;
            using (var dataReaderRow = database.ExecuteQueryTopOne(
                TemporaryOrderItemStatement,
                true,
                new DbIntParameter("templateId", order.TemplateInternalId),
                new DbStringParameter("guId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("ordrId", orderRowInternalId),
                new DbIntParameter("OrderedQty", (int)OrderItemQtyStatus.Ordered),
                new DbIntParameter("RejectedQty", (int)OrderItemQtyStatus.Rejected)))
            {
                // No matching row means no line with this id exists in the draft's temporary data.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }

            _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowCodelist1, order.SalesTeam));
            _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowCodelist2, order.SalesTeam));
            _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowCodelist3, order.SalesTeam));
            _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowCodelist4, order.SalesTeam));
            _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowCodelist5, order.SalesTeam));
            _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowCodelist6, order.SalesTeam));

            _increaseReasonCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowIncreaseReason, order.SalesTeam));
            _decreaseReasonCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowDecreaseReason, order.SalesTeam));
            _rejectedReasonCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.OrderRowRejectionReason, order.SalesTeam));
            // The schedule collection gets a reference back to this item and is created on the
            // first read of DeliverySchedules.
            _deliverySchedules = new Lazy<EditableDeliveryScheduleCollection>(() => new EditableDeliveryScheduleCollection(_order, this));
        }

        /// <summary>
        /// Used when a line is added. It loads the row like the other constructor, then applies the
        /// initial quantity and package. Quantity is set before the package, and the change reason
        /// is computed after both, because GetOrderRowQtyChangeStatus multiplies the new quantity
        /// by the new unit size. Returnables are added only when the line has a positive quantity
        /// and a package, and this constructor does not reprice the line itself.
        /// </summary>
        internal EditableOrderItem(OrderDraft order, int orderRowInternalId, EditableOrderItemCreatingData orderItemCreatingData)
            : this(order, orderRowInternalId)
        {
            // Inside SetQuantity, Unit is still the unit loaded from the row; the new package is
            // applied on the next line.
            SetQuantity(orderItemCreatingData.Quantity);
            SetProductPackage(orderItemCreatingData.Package);
            SetChangeReasonType();
            // Totals are refreshed once, after both the quantity and the unit have been written.
            _orderTemporaryStorage.SetTotalsOrder(_order);
            if ((orderItemCreatingData.Quantity > 0) && (orderItemCreatingData.Package != null))
            {
                _order.ReturnableProductRepository.Value.AutomaticallyAddReturnables(this);
            }
        }

        public int OrderItemInternalId { get; internal set; }

        public int SequenceNumber { get; private set; }

        public int? TemplateSequenceNumber { get; internal set; }

        public OrderProduct Product { get { return _product.Value; } }

        public int? ProductInternalId { get; private set; }

        public string ProductName { get; internal set; }

        public string ProductLongName { get; internal set; }

        public decimal BasePrice { get; internal set; }

        public decimal Quantity
        {
            get { return _quantity; }
            // Assigning the current value does nothing. A change persists the quantity, recomputes
            // the change reason, updates the draft totals, reprices only this line, clears its
            // validation and lets the returnables repository add matching returnables.
            // SetChangeReasonType must follow SetQuantity, because _quantity only takes the new
            // value at the end of SetQuantity.
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                if (_quantity != value)
                {
                    SetQuantity(value);
                    SetChangeReasonType();
                    _orderTemporaryStorage.SetTotalsOrder(_order);
                    // The false flag is passed through to the pricing repository unchanged; only
                    // this single item is in the array.
                    _order.CommonPricingRepository.RecalculateOrderItems(new[] { this }, false);
                    _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
                    _order.ReturnableProductRepository.Value.AutomaticallyAddReturnables(this);
                }
            }
        }

        public CodelistItem ChangeReason
        {
            get { return _changeReasonValue.Value; }
            // Accepted only on drafts created from a final order, and on any other draft every
            // value, null included, throws InvalidOperationException. There, null always clears
            // the reason, and a non-null reason must come from the list that matches the current
            // quantity change. Example: 3 of a 6-piece package against an ordered 2 of the same
            // package gives 18 against 12, an Increase, so only an item of the increase reason
            // codelist passes.
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();

                var isValidValue = false;
                if (_order.IsCreatedFromFinal)
                {
                    var orderRowQtyChangeStatusForItem = GetOrderRowQtyChangeStatus();
                    isValidValue = (value == null) || (((value.CodelistInternalId == (int)CodelistItemId.OrderRowIncreaseReason) && (orderRowQtyChangeStatusForItem == OrderRowQtyChangeStatus.Increase)) ||
                                                        ((value.CodelistInternalId == (int)CodelistItemId.OrderRowDecreaseReason) && (orderRowQtyChangeStatusForItem == OrderRowQtyChangeStatus.Decrease)) ||
                                                        ((value.CodelistInternalId == (int)CodelistItemId.OrderRowRejectionReason) && (orderRowQtyChangeStatusForItem == OrderRowQtyChangeStatus.Rejected))); 

                }

                if (!isValidValue)
                {
                    throw new InvalidOperationException();
                }
                // The cache is replaced before the repository write, so the new reason is returned
                // even if the write throws.
                _changeReasonValue = new Lazy<CodelistItem>(() => value);
                _orderTemporaryStorage.UpdateOrderRowChangeReason(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public EditableDeliveryScheduleCollection DeliverySchedules
        {
            get
            {
                return _deliverySchedules.Value;
            }
        }

        [MandatoryField]
        public ProductPackage Unit
        {
            get { return _productPackageUnit.Value; }
            // Unlike Quantity, assigning the unit always runs the full update, even when the same
            // package is assigned again. The draft's editability is checked inside
            // SetProductPackage, after the line's own check. The change reason is recomputed after
            // the package is stored because the quantity status is measured in base units through
            // Unit.Qty.
            set
            {
                CheckIfIsEditable();
                SetProductPackage(value);
                SetChangeReasonType();
                _orderTemporaryStorage.SetTotalsOrder(_order);
                _order.CommonPricingRepository.RecalculateOrderItems(new[] { this }, false);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
                _order.ReturnableProductRepository.Value.AutomaticallyAddReturnables(this);
            }
        }

        public decimal? VATRate { get; internal set; }

        public decimal? VAT
        {
            // Prefers the live pricing data the draft holds for this line, which reflects
            // repricing done since the row was loaded; otherwise returns the VAT loaded from the
            // row, which can be null.
            get
            {
                var actualPricingData = _order.CommonPricingRepository.GetActualOrderItemPricingData(OrderItemInternalId);
                if (actualPricingData != null)
                {
                    return actualPricingData.VatSum;
                }
                return _vat;
            }
        }

        public decimal? VAT2Rate { get; internal set; }

        public decimal? VAT2
        {
            // Same lookup as VAT: the live pricing value first, the loaded value second.
            get
            {
                var actualPricingData = _order.CommonPricingRepository.GetActualOrderItemPricingData(OrderItemInternalId);
                if (actualPricingData != null)
                {
                    return actualPricingData.Vat2Sum;
                }
                return _vat2;
            }
        }

        public decimal? VAT3Rate { get; internal set; }

        public decimal? VAT3
        {
            // Same lookup as VAT, using the third VAT sum.
            get
            {
                var actualPricingData = _order.CommonPricingRepository.GetActualOrderItemPricingData(OrderItemInternalId);
                if (actualPricingData != null)
                {
                    return actualPricingData.Vat3Sum;
                }
                return _vat3;
            }
        }

        public decimal ValueWithoutVAT
        {
            // Live pricing value when present, otherwise the loaded value, which was read as 0 if
            // the column was null.
            get
            {
                var actualPricingData = _order.CommonPricingRepository.GetActualOrderItemPricingData(OrderItemInternalId);
                if (actualPricingData != null)
                {
                    return actualPricingData.ValueWithoutVat;
                }
                return _valueWithoutVAT;
            }
        }

        public decimal ValueWithoutDiscountsAndVAT
        {
            // Same lookup as ValueWithoutVAT, for the value before any discounts.
            get
            {
                var actualPricingData = _order.CommonPricingRepository.GetActualOrderItemPricingData(OrderItemInternalId);
                if (actualPricingData != null)
                {
                    return actualPricingData.ValueWithoutDiscountsAndVat;
                }
                return _valueWithoutDiscountsAndVAT;
            }
        }

        public decimal InitialValueWithoutVAT
        {
            // Live pricing value when present, otherwise the loaded initial value, which falls
            // back to the value without discounts and VAT.
            get
            {
                var actualPricingData = _order.CommonPricingRepository.GetActualOrderItemPricingData(OrderItemInternalId);
                if (actualPricingData != null)
                {
                    return actualPricingData.InitialValueWithoutVAT;
                }
                return _initialValueWithoutVAT;
            }
        }

        /// <summary>
        /// This class assigns the collection only when the row is loaded, so it holds the discounts
        /// described by the stored description at that time.
        /// </summary>
        public AppliedDiscountCollection AppliedDiscounts { get { return _appliedDiscounts; } }

        public CodelistItemCollection Codelist1PossibleValues { get { return _codelist1Collection.Value; } }
        public CodelistItemCollection Codelist2PossibleValues { get { return _codelist2Collection.Value; } }
        public CodelistItemCollection Codelist3PossibleValues { get { return _codelist3Collection.Value; } }
        public CodelistItemCollection Codelist4PossibleValues { get { return _codelist4Collection.Value; } }
        public CodelistItemCollection Codelist5PossibleValues { get { return _codelist5Collection.Value; } }
        public CodelistItemCollection Codelist6PossibleValues { get { return _codelist6Collection.Value; } }

        public CodelistItemCollection IncreaseReasonPossibleValues { get { return _increaseReasonCollection.Value; } }
        public CodelistItemCollection DecreaseReasonPossibleValues { get { return _decreaseReasonCollection.Value; } }
        public CodelistItemCollection RejectedReasonPossibleValues { get { return _rejectedReasonCollection.Value; } }

        /// <summary>
        /// The labels are static and are looked up on every read, independent of any order.
        /// </summary>
        public static string Codelist1Label { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist1); } }
        public static string Codelist2Label { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist2); } }
        public static string Codelist3Label { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist3); } }
        public static string Codelist4Label { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist4); } }
        public static string Codelist5Label { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist5); } }
        public static string Codelist6Label { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCodelist6); } }
        public static string TextFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCustomText); } }
        public static string IntegerFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCustomInteger); } }
        public static string DecimalFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.OrderRowCustomDecimal); } }

        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value.Value; }
            // Stores the value, writes it to the temporary row at once and clears the line's
            // validation; the other five codelist setters follow the same steps. The value is
            // written as given, and this setter does not check it against Codelist1PossibleValues.
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _codelist1Value = new Lazy<CodelistItem>(() => value);
                _orderTemporaryStorage.UpdateOrderRowCodelist1(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value.Value; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _codelist2Value = new Lazy<CodelistItem>(() => value);
                _orderTemporaryStorage.UpdateOrderRowCodelist2(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value.Value; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _codelist3Value = new Lazy<CodelistItem>(() => value);
                _orderTemporaryStorage.UpdateOrderRowCodelist3(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value.Value; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _codelist4Value = new Lazy<CodelistItem>(() => value);
                _orderTemporaryStorage.UpdateOrderRowCodelist4(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value.Value; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _codelist5Value = new Lazy<CodelistItem>(() => value);
                _orderTemporaryStorage.UpdateOrderRowCodelist5(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value.Value; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _codelist6Value = new Lazy<CodelistItem>(() => value);
                _orderTemporaryStorage.UpdateOrderRowCodelist6(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        /// <summary>
        /// The text, integer and decimal fields each pass their own value to
        /// UpdateOrderRowReserveds; none of these setters reprices the line.
        /// </summary>
        public string TextField
        {
            get { return _stringField; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _stringField = value;
                _orderTemporaryStorage.UpdateOrderRowReserveds(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public int? IntegerField
        {
            get { return _integerField; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _integerField = value;
                _orderTemporaryStorage.UpdateOrderRowReserveds(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public decimal? DecimalField
        {
            get { return _decimalField; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _decimalField = value;
                _orderTemporaryStorage.UpdateOrderRowReserveds(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        public GenInfoCollection GenInfoCollection { get { return _genInfoCollection.Value; } }

        /// <summary>
        /// Saved immediately to the temporary row; it does not affect pricing.
        /// </summary>
        public string Note
        {
            get { return _note; }
            set
            {
                _order.CheckIfIsEditable();
                CheckIfIsEditable();
                _note = value;
                _orderTemporaryStorage.UpdateOrderRowNote(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
                _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
            }
        }

        /// <summary>
        /// Null when the row has neither a campaign item type nor a type id.
        /// </summary>
        public OrderItemType Type { get { return _itemType.Value; } }

        /// <summary>
        /// Quantity recorded with the Ordered status, null when no such row exists; together with
        /// OrderedUnit it is the baseline that GetOrderRowQtyChangeStatus compares against.
        /// </summary>
        public decimal? OrderedQuantity { get; private set; }

        /// <summary>
        /// Any value here, even zero, makes the line read-only through CheckIfIsEditable.
        /// </summary>
        public decimal? RejectedQuantity { get; private set; }

        public ProductPackage OrderedUnit { get { return _orderedPackageUnit.Value; } }

        public ApplicableManualDiscountCollection ApplicableManualDiscounts
        {
            // Built on first read with references to the draft and this item, then reused.
            get { return _applicableManualDiscount ?? (_applicableManualDiscount = new ApplicableManualDiscountCollection(_order, this)); }
        }

        internal int? CampaignInternalId { get; private set; }

        /// <summary>
        /// Throws InvalidOperationException while the draft is repricing. On a draft not created
        /// from a final order, a line with zero or negative quantity gets an empty validation
        /// without consulting the validation manager; on a draft from a final order, lines are
        /// validated at any quantity.
        /// </summary>
        public OrderItemValidation Validate()
        {
            if (_order.IsPricingRunning)
            {
                throw new InvalidOperationException();
            }
            var orderItemValidation = new OrderItemValidation();

            if ((Quantity > 0) || (_order.IsCreatedFromFinal))
            {
                orderItemValidation = _order.ValidationManager.GetOrderItemValidation(this);
            }
            return orderItemValidation;
        }

        /// <summary>
        /// Builds a new collection on every call.
        /// </summary>
        public BudgetSpendingCollection GetBudgetSpendings()
        {
            return new BudgetSpendingCollection(this);
        }

        /// <summary>
        /// Compares the current and ordered quantities in base units, each multiplied by its
        /// package size, and returns NotChange for drafts not created from a final order or when
        /// both totals are equal. A missing ordered quantity or ordered unit counts as 0, so any
        /// positive quantity then gives Increase. Example: 0 against an ordered 2 of a 6-piece
        /// package, 12, gives Rejected rather than Decrease, while 1 of 6 against 12 gives
        /// Decrease.
        /// </summary>
        public OrderRowQtyChangeStatus GetOrderRowQtyChangeStatus()
        {
            var orderRowQtyChangeStatusForItem = OrderRowQtyChangeStatus.NotChange;

            if (_order.IsCreatedFromFinal)
            {
                var curentQuantity = decimal.Multiply(Quantity, Unit.Qty);
                var previousQuantity = OrderedQuantity.HasValue
                                           ? ((OrderedUnit != null)
                                                  ? decimal.Multiply(OrderedQuantity.Value, OrderedUnit.Qty)
                                                  : 0)
                                           : 0;
                // Rejected is tested first so that dropping to zero is never reported as a
                // Decrease; 0 against 0 falls through to NotChange.
                if ((curentQuantity == 0) && (previousQuantity > 0))
                {
                    orderRowQtyChangeStatusForItem = OrderRowQtyChangeStatus.Rejected;
                }
                else if (curentQuantity > previousQuantity)
                {
                    orderRowQtyChangeStatusForItem = OrderRowQtyChangeStatus.Increase;
                }
                else if (curentQuantity < previousQuantity)
                {
                    orderRowQtyChangeStatusForItem = OrderRowQtyChangeStatus.Decrease;
                }
            }
            return orderRowQtyChangeStatusForItem;
        }

        /// <summary>
        /// Persists the quantity in the current Unit together with the primary keys of the
        /// product's combo members. When the stored quantity was 0 before this call, the base price
        /// is set as well, whatever the new value is. _quantity takes the new value only at the
        /// end, so anything that needs it, such as SetChangeReasonType, must run after this method.
        /// </summary>
        internal void SetQuantity(decimal value)
        {
            // Not so nice, but will not reset the generic info when actual qty changes and vv.
            var comboProductPrimaryKeys = new List<int>() as IEnumerable<int>;
            // Without a product the key list stays empty and is passed as such.
            if (_product.Value != null)
            {
                var comboProductCollection = _product.Value.GetComboProductMembers();
                comboProductCollection.LoadItems();
                comboProductPrimaryKeys = comboProductCollection.GetPrimaryKeys();
            }

            _orderTemporaryStorage.UpdateOrderRowChangeQty(_order.TemporaryOrderInternalId,
                                                           OrderItemInternalId,
                                                           comboProductPrimaryKeys,
                                                           value,
                                                           Unit);
            if (_quantity == 0)
            {
                // Runs while _quantity still holds the old value of 0.
                _orderTemporaryStorage.SetBasePriceOrderItem(_order, Product, this);
            }
            _quantity = value;
        }

        /// <summary>
        /// Replaces the cached unit first, so Unit returns the new package even if the repository
        /// call below throws. A null package clears both the unit name and the package size on the
        /// row. Combo member keys are gathered the same way as in SetQuantity.
        /// </summary>
        internal void SetProductPackage(ProductPackage unit)
        {
            _order.CheckIfIsEditable();

            _productPackageUnit = new Lazy<ProductPackage>(() => unit);

            string unitId = null;
            int? qty = null;
            // The unit is persisted by its name and size, not by an object id.
            if (unit != null)
            {
                unitId = unit.Name;
                qty = unit.Qty;
            }

            // Not so nice, but will not reset the generic info when actual qty changes and vv.
            var comboProductPrimaryKeys = new List<int>() as IEnumerable<int>;
            if (_product.Value != null)
            {
                var comboProductCollection = _product.Value.GetComboProductMembers();
                comboProductCollection.LoadItems();
                comboProductPrimaryKeys = comboProductCollection.GetPrimaryKeys();
            }
            _orderTemporaryStorage.UpdateOrderRowChangeUnit(_order.TemporaryOrderInternalId,
                                                            OrderItemInternalId,
                                                            Product.ProductInternalId,
                                                            unitId,
                                                            qty,
                                                            comboProductPrimaryKeys);
        }

        /// <summary>
        /// Runs only on drafts created from a final order. The repository receives the new status
        /// and the current reason and returns the reason to keep, which replaces the cached one.
        /// Reading _changeReasonValue.Value forces the reason loaded from the row to resolve before
        /// it is replaced.
        /// </summary>
        internal void SetChangeReasonType()
        {
            if (_order.IsCreatedFromFinal)
            {
                var orderRowQtyChangeStatus = GetOrderRowQtyChangeStatus();
                var changeReasonValue = _orderTemporaryStorage.UpdateOrderRowChangeReasonType(_order.TemporaryOrderInternalId, OrderItemInternalId, _order.SalesTeam, orderRowQtyChangeStatus, _changeReasonValue.Value);
                _changeReasonValue = new Lazy<CodelistItem>(() => changeReasonValue);
            }
        }

        /// <summary>
        /// Sums the quantities of the line's temporary delivery schedules and assigns the sum
        /// through the public Quantity setter, so the editability checks, repricing and returnables
        /// all run. Nothing happens if the sum equals the current quantity.
        /// </summary>
        internal void SetOrderItemQuantityByDeliverySchedule()
        {
            Quantity = _order.OrderTemporaryRepository.Value.GetSumQuantityTemporaryOrderItemDeliverySchedules(_order.TemporaryOrderInternalId, OrderItemInternalId);
        }

        #region private

        /// <summary>
        /// Handed to EditableOrderStandardItemType as its change callback; it persists the new
        /// standard type, reprices only this line and clears its validation. It checks only the
        /// draft's editability, not the line's rejected state.
        /// </summary>
        private void ChangeStandardItemType(CodelistItem value)
        {
            _order.CheckIfIsEditable();
            _orderTemporaryStorage.UpdateOrderItemStandardType(_order.TemporaryOrderInternalId, OrderItemInternalId, value);
            _order.CommonPricingRepository.RecalculateOrderItems(new[] { this }, false);
            _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId);
        }

        /// <summary>
        /// Copies every needed column while the reader is still open. Lookups that depend on other
        /// objects are wrapped in Lazy delegates that capture local copies of the raw keys, so they
        /// can run after the reader is disposed.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id or sequence number becomes 0.
            OrderItemInternalId = dataReaderRow.GetIntValue("OrderItemInternalId").GetValueOrDefault();
            SequenceNumber = dataReaderRow.GetIntValue("SequenceNumber").GetValueOrDefault();

            ProductName = dataReaderRow.GetStringValue("ProductName", true);
            ProductLongName = dataReaderRow.GetStringValue("ProductLongName", true);

            VATRate = dataReaderRow.GetDecimalValue("VATRate");
            _vat = dataReaderRow.GetDecimalValue("VAT");
            VAT2Rate = dataReaderRow.GetDecimalValue("VAT2Rate");
            _vat2 = dataReaderRow.GetDecimalValue("VAT2");
            VAT3Rate = dataReaderRow.GetDecimalValue("VAT3Rate");
            _vat3 = dataReaderRow.GetDecimalValue("VAT3");
            // Missing value columns read as 0, while the VAT amounts keep null.
            _valueWithoutVAT = dataReaderRow.GetDecimalValue("ValueWithoutVAT").GetValueOrDefault();
            _valueWithoutDiscountsAndVAT = dataReaderRow.GetDecimalValue("ValueWithoutDiscountsAndVAT").GetValueOrDefault();
            // A null initial value uses the value without discounts and VAT, so a row with 120.00
            // there and no initial value yields 120.00.
            _initialValueWithoutVAT = dataReaderRow.GetDecimalValue("InitialValueWithoutVAT").GetValueOrDefault(_valueWithoutDiscountsAndVAT);
            _stringField = dataReaderRow.GetStringValue("TextField", true);
            _integerField = dataReaderRow.GetIntValue("IntegerField");
            _decimalField = dataReaderRow.GetDecimalValue("DecimalField");
            _note = dataReaderRow.GetStringValue("Note", true);

            TemplateSequenceNumber = dataReaderRow.GetIntValue("TemplateSequenceNumber");

            // A null product id makes Product return null.
            ProductInternalId = dataReaderRow.GetIntValue("ProductId");
            _product = new Lazy<OrderProduct>(() =>
                {
                    if (!ProductInternalId.HasValue)
                    {
                        return null;
                    }
                    return new OrderProduct(ProductInternalId.Value, _order);
                });

            var typeId = dataReaderRow.GetIntValue("TypeId");
            var intType = dataReaderRow.GetStringValue("CampaignItemType", true);
            CampaignInternalId = dataReaderRow.GetIntValue("CampaignInternalId");
            var campaignName = dataReaderRow.GetStringValue("CampaignName", true);
            // A null group id becomes 0 before it reaches the campaign group lookups.
            var campaignGroupInternalId = dataReaderRow.GetIntValue("CampaignGroupInternalId").GetValueOrDefault();

            // The campaign item type string picks the type: ConditionProduct and CampaignProduct
            // build campaign types from the draft's campaign repository. Any other value falls
            // back to a standard type from the row type codelist, or null when TypeId is null.
            // Only the standard type receives a callback for changing it.
            _itemType = new Lazy<OrderItemType>(() =>
                {
                    if (intType == "ConditionProduct") 
                    {
                        return new OrderCampaignConditionItemType(_order.CampaignOrderRepository.GetCampaign(CampaignInternalId), campaignName, _order.CampaignOrderRepository.GetCampaignConditionGroup(CampaignInternalId, campaignGroupInternalId));
                    }
                    if (intType == "CampaignProduct")
                    {
                        return new OrderCampaignItemType(_order.CampaignOrderRepository.GetCampaign(CampaignInternalId), campaignName, _order.CampaignOrderRepository.GetCampaignProductGroup(CampaignInternalId, campaignGroupInternalId));
                    }
                    return typeId.HasValue ? new EditableOrderStandardItemType(CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowType, typeId.Value), ChangeStandardItemType) : null;
                });

            var codelist1 = dataReaderRow.GetIntValue("Codelist1");
            var codelist2 = dataReaderRow.GetIntValue("Codelist2");
            var codelist3 = dataReaderRow.GetIntValue("Codelist3");
            var codelist4 = dataReaderRow.GetIntValue("Codelist4");
            var codelist5 = dataReaderRow.GetIntValue("Codelist5");
            var codelist6 = dataReaderRow.GetIntValue("Codelist6");

            // Each codelist value is resolved from its key in the matching codelist on first read;
            // a null key gives null.
            _codelist1Value = new Lazy<CodelistItem>(() => codelist1.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist1, codelist1.Value) : null);
            _codelist2Value = new Lazy<CodelistItem>(() => codelist2.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist2, codelist2.Value) : null);
            _codelist3Value = new Lazy<CodelistItem>(() => codelist3.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist3, codelist3.Value) : null);
            _codelist4Value = new Lazy<CodelistItem>(() => codelist4.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist4, codelist4.Value) : null);
            _codelist5Value = new Lazy<CodelistItem>(() => codelist5.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist5, codelist5.Value) : null);
            _codelist6Value = new Lazy<CodelistItem>(() => codelist6.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.OrderRowCodelist6, codelist6.Value) : null);

            var reasonId = dataReaderRow.GetIntValue("ReasonCodelistId");
            var reasonKey = dataReaderRow.GetIntValue("ReasonCodelistKey");

            // Both the codelist id and the key must be present, otherwise the reason is null; the
            // stored id selects which reason codelist the key belongs to.
            _changeReasonValue = new Lazy<CodelistItem>(() => (reasonId.HasValue && reasonKey.HasValue) ? CodelistItemCollection.GetCodelistItem((CodelistItemId)reasonId.Value, reasonKey.Value) : null);

            var productUnitId = dataReaderRow.GetStringValue("ProductUnit", true);
            // The unit is stored by package name and resolved against the product's packages on
            // first read.
            _productPackageUnit = new Lazy<ProductPackage>(() =>
                {
                    if (productUnitId == null)
                    {
                        return null;
                    }
                    return _product.Value.GetPackage(productUnitId);
                });

            // Quantity and base price both default to 0 when null; a zero quantity here makes the
            // next SetQuantity set the base price.
            _quantity = dataReaderRow.GetDecimalValue("OrdrQuantity").GetValueOrDefault();
            BasePrice = dataReaderRow.GetDecimalValue("PriceOfEach").GetValueOrDefault(0);
            var discountDescription = dataReaderRow.GetStringValue("DiscountDesc", false);
            // Built immediately from the raw discount description in the row.
            _appliedDiscounts = new AppliedDiscountCollection(discountDescription, _order, ProductInternalId, OrderItemInternalId, true);

            // General info is keyed by the temporary order id and the row id as text; any change
            // in it resets this line's validation through the callback.
            _genInfoCollection = new Lazy<GenInfoCollection>(() => new GenInfoCollection(GenInfoReference.OrderRow, _order.TemporaryOrderInternalId, OrderItemInternalId.ToString(), _order.SalesTeam.SalesTeamInternalId, () => _order.ValidationManager.ResetOrderItemValidation(OrderItemInternalId), false));

            // Both come from left joins, so they are null when the line has no Ordered or no
            // Rejected quantity row.
            OrderedQuantity = dataReaderRow.GetDecimalValue("OrderedQuantity");
            RejectedQuantity = dataReaderRow.GetDecimalValue("RejectedQuantity");

            var orderedProductUnitId = dataReaderRow.GetStringValue("OrderedUnit", true);
            // Resolved the same way as Unit, but from the unit recorded with the ordered quantity.
            _orderedPackageUnit = new Lazy<ProductPackage>(() =>
            {
                if (orderedProductUnitId == null)
                {
                    return null;
                }
                return _product.Value.GetPackage(orderedProductUnitId);
            });
        }

        /// <summary>
        /// A line with any rejected quantity row is read-only. Every setter calls this; the
        /// Quantity, reason and field setters run it after the draft's own check, while the Unit
        /// setter runs it before.
        /// </summary>
        private void CheckIfIsEditable()
        {
            if (RejectedQuantity.HasValue)
            {
                throw new InvalidOperationException();
            }
        }

        #endregion private
    }
}
