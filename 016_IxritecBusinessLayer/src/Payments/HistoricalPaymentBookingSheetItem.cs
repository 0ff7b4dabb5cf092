/*
 * Represents one booking-sheet line of a stored payment. It is read by parent payment id and item
 * id in a single query that also left-joins the line's budget spending. Value and codelist ids are
 * stored at construction. The booking sheet order, its product and the budget are Lazy and
 * resolved on first access. Order and product come through the parent payment's
 * PaymentItemFinalObjectsRepository, so the item needs an already loaded HistoricalPayment.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Payments
{
    public class HistoricalPaymentBookingSheetItem : HistoricalPaymentItem
    {
        /// <summary>
        /// BudgetSpending is matched on both the payment id and the item id. Without a spending
        /// row, BudgetId and TerritoryId come back null and Budget resolves to null.
        /// </summary>
        private const string HistoricalPaymentItemStatement
            = @"
         select PaymentItemBSO.BSOH_ID as BookingSheetOrderID,
                PaymentItemBSO.BSPG_ID as BookingSheetOrderPGroupId,
                PaymentItemBSO.PRD_ID as BookingSheetOrderProductId,
                PaymentItemBSO.PMTI_Value as Value,
                BudgetSpending.BUD_ID as BudgetId,
                BudgetSpending.TER_ID as TerritoryId,
                PaymentItemBSO.PMTI_CL1 as Codelist1,
                PaymentItemBSO.PMTI_CL2 as Codelist2,
                PaymentItemBSO.PMTI_CL3 as Codelist3,
                PaymentItemBSO.PMTI_CL4 as Codelist4,
                PaymentItemBSO.PMTI_CL5 as Codelist5,
                PaymentItemBSO.PMTI_CL6 as Codelist6,
                PaymentItemBSO.PMTI_TReserved as TextReserved,
                PaymentItemBSO.PMTI_LReserved as IntegerReserved,
                PaymentItemBSO.PMTI_NReserved as DecimalReserved   
           from PaymentItemBSO
               left outer join BudgetSpending
                 on BudgetSpending.PaymentItemBSO_PMT_ID = PaymentItemBSO.PMT_ID
                and BudgetSpending.PaymentItemBSO_PMTI_ID = PaymentItemBSO.PMTI_ID
          where PaymentItemBSO.PMT_ID = @paymentId
            and PaymentItemBSO.PMTI_ID = @paymentItemId";

        private readonly HistoricalPayment _historicalPayment;
        private Lazy<BookingSheetOrder> _bookingSheetOrder;
        private Lazy<BookingSheetOrderProduct> _bookingSheetOrderProduct;
        private Lazy<BusinessLayer.Budgets.Budget> _budget;
        private decimal _value;

        /// <summary>
        /// The parent is stored first because its PaymentInternalId is a query parameter and the
        /// lazy loaders later use its repository. A null row throws RecordNotFoundException.
        /// </summary>
        internal HistoricalPaymentBookingSheetItem(int paymentItemInternalId, HistoricalPayment historicalPayment)
            : base(paymentItemInternalId)
        {
            _historicalPayment = historicalPayment;

            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(HistoricalPaymentItemStatement, true, new DbIntParameter("paymentId", historicalPayment.PaymentInternalId), new DbIntParameter("paymentItemId", paymentItemInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(readerRow);
            }
        }

        public BookingSheetOrder BookingSheetOrder
        {
            get { return _bookingSheetOrder.Value; }
        }

        public BookingSheetOrderProduct BookingSheetOrderProduct
        {
            get { return _bookingSheetOrderProduct.Value; }
        }

        public decimal Value
        {
            get { return _value; }
        }

        public override BusinessLayer.Budgets.Budget Budget
        {
            get { return _budget.Value; ; }
        }

        public override PaymentItemType Type
        {
            get { return PaymentItemType.BookingSheet; }
        }

        /// <summary>
        /// Two items are equal only when both are booking-sheet items with the same item id and the
        /// same parent payment id. Any other subtype, or null, gives false because the as-cast
        /// yields null.
        /// </summary>
        public override bool Equals(HistoricalPaymentItem historicalPaymentItem)
        {
            bool isEquals = false;
            HistoricalPaymentBookingSheetItem testSheetItem = historicalPaymentItem as HistoricalPaymentBookingSheetItem;

            if (testSheetItem != null)
            {
                isEquals = (this.PaymentItemInternalId == testSheetItem.PaymentItemInternalId) && (_historicalPayment.PaymentInternalId == testSheetItem._historicalPayment.PaymentInternalId);
            }

            return isEquals;            
        }

        /// <summary>
        /// Totals use the stored item value unchanged, so TotalValue and Value return the same
        /// number.
        /// </summary>
        internal override decimal TotalValue
        {
            get
            {
                return _value;
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {                    
            // Missing ids become 0 through GetValueOrDefault and are passed as 0 to the repository
            // lookups. They are captured now so that the lazy lookups do not need an open reader.
            int bookingSheetOrderId = readerRow.GetIntValue("BookingSheetOrderID").GetValueOrDefault();
            int bookingSheetOrderPGroupId = readerRow.GetIntValue("BookingSheetOrderPGroupId").GetValueOrDefault();
            int bookingSheetOrderProductId = readerRow.GetIntValue("BookingSheetOrderProductId").GetValueOrDefault();

            _bookingSheetOrder = new Lazy<BookingSheetOrder>(() => { return _historicalPayment.PaymentItemFinalObjectsRepository.GetBookingSheetOrder(bookingSheetOrderId); });
            _bookingSheetOrderProduct = new Lazy<BookingSheetOrderProduct>(() => { return _historicalPayment.PaymentItemFinalObjectsRepository.GetBookingSheetOrderProduct(bookingSheetOrderId, bookingSheetOrderPGroupId, bookingSheetOrderProductId); });

            _value = readerRow.GetDecimalValue("Value").GetValueOrDefault();
            int? budgetId = readerRow.GetIntValue("BudgetId");
            int? territoryId = readerRow.GetIntValue("TerritoryId");
            // A budget needs both ids. For example, BudgetId 7 with a null TerritoryId yields null
            // rather than a Budget.
            _budget = new Lazy<BusinessLayer.Budgets.Budget>(() => 
            {
                if (!budgetId.HasValue || !territoryId.HasValue)
                {
                    return null;
                }

                return new BusinessLayer.Budgets.Budget(budgetId.Value, territoryId.Value); 
            });

            // The six codelist columns and the three reserved columns are handed to base members
            // as they are, so an empty column stays null.
            this.SetCodelist1ValueId(readerRow.GetIntValue("Codelist1"));
            this.SetCodelist2ValueId(readerRow.GetIntValue("Codelist2"));
            this.SetCodelist3ValueId(readerRow.GetIntValue("Codelist3"));
            this.SetCodelist4ValueId(readerRow.GetIntValue("Codelist4"));
            this.SetCodelist5ValueId(readerRow.GetIntValue("Codelist5"));
            this.SetCodelist6ValueId(readerRow.GetIntValue("Codelist6"));

            this.TextField = readerRow.GetStringValue("TextReserved", true);
            this.IntegerField = readerRow.GetIntValue("IntegerReserved");
            this.DecimalField = readerRow.GetDecimalValue("DecimalReserved");            
        }
    }
}
