/*
 * Loads one order-type line of a stored payment from PaymentItemORD, together with the budget and
 * territory of any matching BudgetSpending row. It exposes the line's net amount, VAT bands,
 * codelist values and reserved fields. The constructor runs the query for the owning payment's id
 * and the item id, and FillFieldsFromDataReader copies the row into properties. The order, order
 * item and budget are wrapped in Lazy values built from ids taken from that row, so they are
 * fetched or created only on first access. The order and order item are fetched through the owning
 * payment's PaymentItemFinalObjectsRepository.
 */
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Newtonsoft.Json;
using System;

namespace Ixritec.BusinessLayer.Payments
{
    public class HistoricalPaymentOrderItem : HistoricalPaymentItem
    {
        #region Members

        #region · Constants ·

        /// <summary>
        /// The left outer join keeps the item row even when no BudgetSpending row matches on both
        /// payment id and item id; BudgetId and TerritoryId then come back null.
        /// </summary>
        private const string HistoricalPaymentItemStatement =
            @"
         select PaymentItemORD.ORD_TID as OrderID,
                PaymentItemORD.ORDR_ID as OrderItemId,
                PaymentItemORD.PMTI_Value as Value,
                PaymentItemORD.PMTI_TaxP as VATRate,
                PaymentItemORD.PMTI_TaxS as VAT,
                PaymentItemORD.PMTI_TaxP2 as VAT2Rate,
                PaymentItemORD.PMTI_TaxS2 as VAT2,
                PaymentItemORD.PMTI_TaxP3 as VAT3Rate,
                PaymentItemORD.PMTI_TaxS3 as VAT3,
                BudgetSpending.BUD_ID as BudgetId,
                BudgetSpending.TER_ID as TerritoryId,
                PaymentItemORD.PMTI_CL1 as Codelist1,
                PaymentItemORD.PMTI_CL2 as Codelist2,
                PaymentItemORD.PMTI_CL3 as Codelist3,
                PaymentItemORD.PMTI_CL4 as Codelist4,
                PaymentItemORD.PMTI_CL5 as Codelist5,
                PaymentItemORD.PMTI_CL6 as Codelist6,
                PaymentItemORD.PMTI_TReserved as TextReserved,
                PaymentItemORD.PMTI_LReserved as IntegerReserved,
                PaymentItemORD.PMTI_NReserved as DecimalReserved                
           from PaymentItemORD
               left outer join BudgetSpending
                 on BudgetSpending.PaymentItemORD_PMT_ID = PaymentItemORD.PMT_ID
                and BudgetSpending.PaymentItemORD_PMTI_ID = PaymentItemORD.PMTI_ID
          where PaymentItemORD.PMT_ID = @paymentId
            and PaymentItemORD.PMTI_ID = @paymentItemId";

        #endregion

        #region · Fields ·

        /// <summary>
        /// The three Lazy fields stay null until the constructor has read the row and
        /// FillFieldsFromDataReader has created them.
        /// </summary>
        private Lazy<FinalOrder> _finalOrder;
        private Lazy<ReadOnlyOrderItem> _readOnlyOrderItem;
        private Lazy<Budget> _budget;
        /// <summary>
        /// The owning payment: its id keys the query and Equals, and its repository serves the lazy
        /// order lookups.
        /// </summary>
        private readonly HistoricalPayment _historicalPayment;

        #endregion
        #endregion
        #region Properties

        #region · Properties ·

        public FinalOrder FinalOrder =>
            _finalOrder.Value;

        public ReadOnlyOrderItem ReadOnlyOrderItem =>
            _readOnlyOrderItem.Value;

        /// <summary>
        /// Net amount of the item; a null Value column is read as 0.
        /// </summary>
        [JsonProperty(Order = 4)]
        public decimal ValueWithoutVAT { get; private set; }

        [JsonProperty(Order = 5)]
        public decimal? VATRate { get; private set; }

        [JsonProperty(Order = 6)]
        public decimal? VAT { get; private set; }

        [JsonProperty(Order = 7)]
        public decimal? VAT2Rate { get; private set; }

        [JsonProperty(Order = 8)]
        public decimal? VAT2 { get; private set; }

        [JsonProperty(Order = 9)]
        public decimal? VAT3Rate { get; private set; }

        [JsonProperty(Order = 10)]
        public decimal? VAT3 { get; private set; }

        /// <summary>
        /// Built at most once, on first access; see FillFieldsFromDataReader for when it is null.
        /// </summary>
        public override Budget Budget => _budget.Value;

        public override PaymentItemType Type =>
            PaymentItemType.Order;

        #endregion

        #endregion

        #region Methods

        #region · Constructors ·

        internal HistoricalPaymentOrderItem(int paymentItemInternalId, HistoricalPayment historicalPayment) :
            base(paymentItemInternalId)
        {
            // The lazy loaders created in FillFieldsFromDataReader read this field when first
            // evaluated, so it must hold the payment before FinalOrder or ReadOnlyOrderItem is
            // accessed.
            _historicalPayment = historicalPayment;

            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(HistoricalPaymentItemStatement, true, new DbIntParameter("paymentId", historicalPayment.PaymentInternalId), new DbIntParameter("paymentItemId", paymentItemInternalId)))
            {
                // No row for this payment and item id pair means the item does not exist, so
                // construction fails with RecordNotFoundException.
                if (readerRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(readerRow);
            }
        }

        #endregion

        #region · Public Methods ·

        /// <summary>
        /// Two items are equal only when both are order items with the same item id under the same
        /// payment id; an item of any other type, or null, gives false.
        /// </summary>
        public override bool Equals(HistoricalPaymentItem historicalPaymentItem)
        {
            bool result = false;

            if (historicalPaymentItem is HistoricalPaymentOrderItem)
            {
                var orderItem = historicalPaymentItem as HistoricalPaymentOrderItem;
                result = (PaymentItemInternalId == orderItem.PaymentItemInternalId && _historicalPayment.PaymentInternalId == orderItem._historicalPayment.PaymentInternalId);
            }

            return result;
        }

        #endregion

        #region · Internal Methods ·

        #region · Properties ·

        /// <summary>
        /// Gross amount: the net value plus each VAT band, with a missing band counted as 0; the
        /// rates are not used. For example, 100 net with VAT 20 and no VAT2 or VAT3 gives 120.
        /// </summary>
        internal override decimal TotalValue =>
            ValueWithoutVAT + VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault();

        #endregion

        #endregion

        #region · Private Methods ·

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A missing order or order item id becomes 0, and the lazy lookups below then ask the
            // repository for id 0.
            var orderInternalId = readerRow.GetIntValue("OrderID").GetValueOrDefault();
            var orderItemInternalId = readerRow.GetIntValue("OrderItemId").GetValueOrDefault();

            // The ids are held in locals, so the lookups can run later, on first access, after the
            // reader row has been disposed.
            _finalOrder = new Lazy<FinalOrder>(() =>
            {
                return _historicalPayment.PaymentItemFinalObjectsRepository.GetFinalOrder(orderInternalId);
            });

            _readOnlyOrderItem = new Lazy<ReadOnlyOrderItem>(() =>
            {
                return _historicalPayment.PaymentItemFinalObjectsRepository.GetReadOnlyOrderItem(orderInternalId, orderItemInternalId);
            });

            ValueWithoutVAT = readerRow.GetDecimalValue("Value").GetValueOrDefault();
            VATRate = readerRow.GetDecimalValue("VATRate");
            VAT = readerRow.GetDecimalValue("VAT");
            VAT2Rate = readerRow.GetDecimalValue("VAT2Rate");
            VAT2 = readerRow.GetDecimalValue("VAT2");
            VAT3Rate = readerRow.GetDecimalValue("VAT3Rate");
            VAT3 = readerRow.GetDecimalValue("VAT3");

            int? budgetId = readerRow.GetIntValue("BudgetId");
            int? territoryId = readerRow.GetIntValue("TerritoryId");
            // A budget needs both ids; when either column was null (for example, no BudgetSpending
            // row) Budget is null and nothing is created. Otherwise a new Budget is built once and
            // reused.
            _budget = new Lazy<Budget>(() =>
            {
                if (budgetId == null || territoryId == null)
                    return null;

                return new Budget(budgetId.Value, territoryId.Value);
            });

            SetCodelist1ValueId(readerRow.GetIntValue("Codelist1"));
            SetCodelist2ValueId(readerRow.GetIntValue("Codelist2"));
            SetCodelist3ValueId(readerRow.GetIntValue("Codelist3"));
            SetCodelist4ValueId(readerRow.GetIntValue("Codelist4"));
            SetCodelist5ValueId(readerRow.GetIntValue("Codelist5"));
            SetCodelist6ValueId(readerRow.GetIntValue("Codelist6"));

            // The reserved columns fill the general-purpose text, integer and decimal fields
            // inherited from the base item.
            TextField = readerRow.GetStringValue("TextReserved", true);
            IntegerField = readerRow.GetIntValue("IntegerReserved");
            DecimalField = readerRow.GetDecimalValue("DecimalReserved");
        }

        #endregion

        #endregion
    }
}
