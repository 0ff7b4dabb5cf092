/*
 * Loads one compensation line of a historical payment from PaymentItemORD, together with its
 * budget and territory from BudgetSpending, in a single query run by the constructor. The amounts,
 * VAT parts, codelist keys and reserved fields are copied from the row into properties. The
 * compensation document, the compensated item and the budget are wrapped in Lazy objects and
 * fetched only when first read. The owning HistoricalPayment supplies both the payment id for the
 * query and the repository used for the deferred lookups.
 */
using System;

using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Payments
{
    public class HistoricalPaymentCompensatedItem : HistoricalPaymentItem
    {
        #region Private consts
        /// <summary>
        /// The left outer join keeps items that have no BudgetSpending row; for those items
        /// BudgetId and TerritoryId come back null. The item id is always matched together with its
        /// payment id.
        /// </summary>
        private const string HistoricalPaymentItemStatement = @"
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
        #region Private variables
        /// <summary>
        /// The parent payment supplies the payment id used in the query and in Equals, and the
        /// repository that the lazy lookups call.
        /// </summary>
        private readonly HistoricalPayment _historicalPayment;
        private Lazy<FinalCompensation> _finalCompensation;
        private Lazy<ReadOnlyCompensatedItem> _readOnlyCompensatedItem;
        private Lazy<Budget> _budget;
        #endregion
        #region Constructors
        internal HistoricalPaymentCompensatedItem(int paymentItemInternalId, HistoricalPayment historicalPayment) : base(paymentItemInternalId)
        {
            _historicalPayment = historicalPayment;
            // Reads only the first matching row. The row object is disposed when the block ends,
            // so every needed value is copied out inside it.
            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(HistoricalPaymentItemStatement,
                true, new DbIntParameter("paymentId", historicalPayment.PaymentInternalId), new DbIntParameter("paymentItemId", paymentItemInternalId)))
            {
                // With no row, the item does not exist under this payment, and construction fails
                // instead of producing an empty object.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(readerRow);
            }
        }
        #endregion
        #region Public properties
        public FinalCompensation FinalCompensation
        {
            // Reads the Lazy set in FillFieldsFromDataReader; the first access queries the
            // parent's repository, and later accesses reuse that result.
            get { return _finalCompensation.Value; }
        }
        public ReadOnlyCompensatedItem ReadOnlyCompensatedItem
        {
            get { return _readOnlyCompensatedItem.Value; }
        }
        public decimal ValueWithoutVAT { get; private set; }
        public decimal? VATRate { get; private set; }
        public decimal? VAT { get; private set; }
        public decimal? VAT2Rate { get; private set; }
        public decimal? VAT2 { get; private set; }
        public decimal? VAT3Rate { get; private set; }
        public decimal? VAT3 { get; private set; }
        public override Budget Budget
        {
            get { return _budget.Value; }
        }
        public override PaymentItemType Type
        {
            get { return PaymentItemType.Compensation; }
        }
        #endregion
        #region Public methods
        public override bool Equals(HistoricalPaymentItem historicalPaymentItem)
        {
            bool areEqual = false;

            // Only another compensated item can be equal, so an item of another kind with the same
            // ids returns false; both the item id and the parent payment id must match.
            if (historicalPaymentItem is HistoricalPaymentCompensatedItem comparedPayment)
            {
                areEqual = PaymentItemInternalId == comparedPayment.PaymentItemInternalId
                           && _historicalPayment.PaymentInternalId == comparedPayment._historicalPayment.PaymentInternalId;
            }

            return areEqual;
        }
        #endregion
        #region Internal properties
        internal override decimal TotalValue
        {
            // Missing VAT parts count as zero; for example, Value 100 with VAT 20 and VAT2 and
            // VAT3 null gives 120.
            get { return ValueWithoutVAT + (VAT ?? 0) + (VAT2 ?? 0) + (VAT3 ?? 0); }
        }
        #endregion
        #region Private methods
        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // A null id column becomes 0, and that 0 is what the repository receives when a lazy
            // object is first read.
            int compensationInternalId = readerRow.GetIntValue("OrderID") ?? 0;
            int compensationItemInternalId = readerRow.GetIntValue("OrderItemId") ?? 0;

            // The closures capture these local ids, so the values read from this row are used even
            // though the lookup runs later.
            _finalCompensation = new Lazy<FinalCompensation>(() =>
            {
                return _historicalPayment.PaymentItemFinalObjectsRepository.GetFinalCompensation(compensationInternalId);
            });

            _readOnlyCompensatedItem = new Lazy<ReadOnlyCompensatedItem>(() =>
            {
                return _historicalPayment.PaymentItemFinalObjectsRepository.GetReadOnlyCompensatedItem(compensationInternalId, compensationItemInternalId);
            });

            ValueWithoutVAT = readerRow.GetDecimalValue("Value") ?? 0;
            VATRate = readerRow.GetDecimalValue("VATRate");
            VAT = readerRow.GetDecimalValue("VAT");
            VAT2Rate = readerRow.GetDecimalValue("VAT2Rate");
            VAT2 = readerRow.GetDecimalValue("VAT2");
            VAT3Rate = readerRow.GetDecimalValue("VAT3Rate");
            VAT3 = readerRow.GetDecimalValue("VAT3");

            int? budgetId = readerRow.GetIntValue("BudgetId");
            int? territoryId = readerRow.GetIntValue("TerritoryId");

            // A budget is built only when both the budget id and the territory id are present; if
            // either is null, Budget returns null.
            _budget = new Lazy<Budget>(() =>
            {
                if (!budgetId.HasValue || !territoryId.HasValue)
                    return null;
                else
                    return new Budget(budgetId.Value, territoryId.Value);
            }
            );

            // These base-class setters create the lazy codelist lookups. They must run here,
            // because the Codelist values read fields that stay null until they are set.
            SetCodelist1ValueId(readerRow.GetIntValue("Codelist1"));
            SetCodelist2ValueId(readerRow.GetIntValue("Codelist2"));
            SetCodelist3ValueId(readerRow.GetIntValue("Codelist3"));
            SetCodelist4ValueId(readerRow.GetIntValue("Codelist4"));
            SetCodelist5ValueId(readerRow.GetIntValue("Codelist5"));
            SetCodelist6ValueId(readerRow.GetIntValue("Codelist6"));

            TextField = readerRow.GetStringValue("TextReserved", true);
            IntegerField = readerRow.GetIntValue("IntegerReserved");
            DecimalField = readerRow.GetDecimalValue("DecimalReserved");
        }
        #endregion
    }
}
