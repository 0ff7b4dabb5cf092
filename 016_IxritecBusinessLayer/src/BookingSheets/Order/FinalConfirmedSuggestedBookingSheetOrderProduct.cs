/*
 * Loads one order row of a booking sheet order, keyed by order, product group and product, and
 * exposes its suggested and final quantities, rebates, paid date, six codelist values, reserved
 * fields and linked commitment. The constructor runs a single-row query. When a row exists, values
 * come from it. When none exists, codelists and reserved fields fall back to the booking sheet
 * definition product, and the unit and commitment are null. Codelist items, unit package,
 * commitment and budget are wrapped in Lazy, so their lookups run only on first read. The two
 * booking-sheet-unit quantities feed the group's summed quantities.
 */
using System;

using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    /// <summary>
    /// Represents a product that is in a booking sheet definition and might also be in a booking sheet order.
    /// Products in booking sheet definitions wich are not also in a booking sheet order have Suggested and Confirmed
    /// properties empty.
    /// </summary>
    public class FinalConfirmedSuggestedBookingSheetOrderProduct : BookingSheetOrderProduct
    {
        #region Private fields

        /// <summary>
        /// The left join on the three order row keys leaves CommitmentId null when no commitment
        /// matches. ExecuteQueryTopOne reads only the first row returned. The parameter names here,
        /// including productGrouptId, must match the names passed in the constructor, and the
        /// column aliases must match those read in FillFieldsFromDataReader.
        /// </summary>
        private const string FinalConfirmedSuggestedBookingSheetOrderProductStatement =
            @"
         select BookingSheetOrderRow.BSOR_SuggestedQty as SuggestedQty,
                BookingSheetOrderRow.BSOR_FinalQty as FinalQty,
                BookingSheetOrderRow.BSOR_ProductName as ProductName,
                BookingSheetOrderRow.BSOR_ProductLongName as ProductLongName,
                BookingSheetOrderRow.BSOR_PackagingUnit as PackagingUnitName,
                BookingSheetOrderRow.BSOR_SuggestedDiscountValue as SuggestedDiscountValue,                
                BookingSheetOrderRow.BSOR_FinalDiscountValue as FinalDiscountValue,                
                BookingSheetOrderRow.BSOR_Paid as Paid, 
                BookingSheetOrderRow.BSOR_CL1 as Codelist1,
                BookingSheetOrderRow.BSOR_CL2 as Codelist2,
                BookingSheetOrderRow.BSOR_CL3 as Codelist3,
                BookingSheetOrderRow.BSOR_CL4 as Codelist4,
                BookingSheetOrderRow.BSOR_CL5 as Codelist5,
                BookingSheetOrderRow.BSOR_CL6 as Codelist6,
                BookingSheetOrderRow.BSOR_TReserved as TextField,
                BookingSheetOrderRow.BSOR_LReserved as IntegerField,
                BookingSheetOrderRow.BSOR_NReserved as DecimalField,
                BookingSheetOrderRow.BSOR_TReserved2 as TextField2,
                BookingSheetOrderRow.BSOR_LReserved2 as IntegerField2,
                BookingSheetOrderRow.BSOR_NReserved2 as DecimalField2,
                Commitment.COM_ID as CommitmentId
           from BookingSheetOrderRow
            left outer join Commitment
                 on Commitment.BookingSheetOrder_BSOH_ID = BookingSheetOrderRow.BSOH_ID
                and Commitment.BookingSheetOrder_BSPG_ID = BookingSheetOrderRow.BSPG_ID
                and Commitment.BookingSheetOrder_PRD_ID = BookingSheetOrderRow.PRD_ID
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGrouptId
            and BookingSheetOrderRow.PRD_ID = @productId";

        /// <summary>
        /// Resolved only on first read of Budget and cached afterwards, so later changes to the
        /// budget id or territory assignment are not seen.
        /// </summary>
        private readonly Lazy<BudgetData> _budgetData;
        /// <summary>
        /// Not readonly because the constructor, either directly or through
        /// FillFieldsFromDataReader, assigns it after the base constructor has run.
        /// </summary>
        private Lazy<ProductPackage> _unit;
        private Lazy<ReadOnlyBookingSheetCommitment> _readOnlyBookingSheetCommitment;

        #endregion

        #region Creation and destruction

        #region Creation and destruction helper

        /// <summary>
        /// The base constructor runs before the query. Both the group and the order are
        /// dereferenced for their internal ids, so neither may be null.
        /// </summary>
        internal FinalConfirmedSuggestedBookingSheetOrderProduct(
            FinalConfirmedSuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup,
            BookingSheetOrder bookingSheetOrder,
            int productInternalId)
            : base(bookingSheetOrderProductGroup, bookingSheetOrder, productInternalId)
        {
            using (DbDataReaderRow dataReaderRow =
                   DatabaseContext.Current.Database.ExecuteQueryTopOne(
                       FinalConfirmedSuggestedBookingSheetOrderProductStatement,
                       true,
                       new DbIntParameter("bookingSheetOrderId", bookingSheetOrder.BookingSheetOrderInternalId),
                       new DbIntParameter("productGrouptId", bookingSheetOrderProductGroup.ProductGroupInternalId),
                       new DbIntParameter("productId", productInternalId)))
            {
                // A null row means the product is in the booking sheet definition but has no row
                // in this order. In that case quantities, rebates and paid date keep their
                // defaults of null.
                if (dataReaderRow != null)
                {
                    FillFieldsFromDataReader(dataReaderRow);
                }
                else
                {
                    // Each fallback lambda reads the definition product only when that codelist
                    // value is first requested, not during construction.
                    InternalCodelist1Value =
                        new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist1Value);
                    InternalCodelist2Value =
                        new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist2Value);
                    InternalCodelist3Value =
                        new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist3Value);
                    InternalCodelist4Value =
                        new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist4Value);
                    InternalCodelist5Value =
                        new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist5Value);
                    InternalCodelist6Value =
                        new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist6Value);
                    // Without an order row there is no packaging unit name, so Unit is null. This
                    // makes both booking-sheet-unit quantities null as well.
                    _unit = new Lazy<ProductPackage>(() => null);
                    // Unlike the codelists, the reserved fields are copied from the definition
                    // product immediately, during construction.
                    InternalTextField = BookingSheetDefinitionProduct.TextField;
                    InternalIntegerField = BookingSheetDefinitionProduct.IntegerField;
                    InternalDecimalField = BookingSheetDefinitionProduct.DecimalField;
                    InternalTextField2 = BookingSheetDefinitionProduct.TextField2;
                    InternalIntegerField2 = BookingSheetDefinitionProduct.IntegerField2;
                    InternalDecimalField2 = BookingSheetDefinitionProduct.DecimalField2;
                    // Without an order row no commitment can be joined, so the commitment is
                    // always null here.
                    _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(() => null);
                }
            }

            // Assigned after the if/else so that both paths get a budget. When a budget id exists
            // but no territory assignment does, a new BudgetData is loaded from that id. Otherwise
            // the territory assignment itself is returned, which is null when neither exists.
            _budgetData =
                new Lazy<BudgetData>(() =>
                    BudgetInternalId.HasValue && BudgetTerritoryAssignment == null
                        ? new BudgetData(BudgetInternalId.Value)
                        : BudgetTerritoryAssignment);
        }

        #endregion

        #endregion

        #region Public properties

        /// <summary>
        /// The quantity the business counterparty should buy according to suggestion.
        /// </summary>
        public decimal? SuggestedQty { get; private set; }

        /// <summary>
        /// The quantity user purchased unit of product in booking sheet.
        /// </summary>
        public decimal? ConfirmedQty { get; private set; }
        
        /// <summary>
        /// The rebate value.
        /// </summary>
        public decimal? SuggestedRebate { get; private set; }

        /// <summary>
        /// The rebate value.
        /// </summary>
        public decimal? ConfirmedRebate { get; private set; }

        /// <summary>
        /// Product unit used for calculations.
        /// </summary>
        public ProductPackage Unit => _unit.Value;

        /// <summary>
        /// Date selected by STC owner for paiment
        /// </summary>
        public DateTime? PaidDate { get; private set; }

        public BudgetData Budget => _budgetData.Value;

        /// <summary>
        /// Assignment codelist 1.
        /// </summary>
        public CodelistItem Codelist1Value => InternalCodelist1Value.Value;

        /// <summary>
        /// Assignment codelist 2.
        /// </summary>
        public CodelistItem Codelist2Value => InternalCodelist2Value.Value;

        /// <summary>
        /// Assignment codelist 3.
        /// </summary>
        public CodelistItem Codelist3Value => InternalCodelist3Value.Value;

        /// <summary>
        /// Assignment codelist 4.
        /// </summary>
        public CodelistItem Codelist4Value => InternalCodelist4Value.Value;

        /// <summary>
        /// Assignment codelist 5.
        /// </summary>
        public CodelistItem Codelist5Value => InternalCodelist5Value.Value;

        /// <summary>
        /// Assignment codelist 6.
        /// </summary>
        public CodelistItem Codelist6Value => InternalCodelist6Value.Value;

        /// <summary>
        /// Reserver field text.
        /// </summary>
        public string TextField => InternalTextField;

        /// <summary>
        /// Reserve field integer.
        /// </summary>
        public int? IntegerField => InternalIntegerField;

        /// <summary>
        /// Reserve field decimal value.
        /// </summary>
        public decimal? DecimalField => InternalDecimalField;

        /// <summary>
        /// Reserver field text 2.
        /// </summary>
        public string TextField2 => InternalTextField2;

        /// <summary>
        /// Reserve field integer 2.
        /// </summary>
        public int? IntegerField2 => InternalIntegerField2;

        /// <summary>
        /// Reserve field decimal value 2.
        /// </summary>
        public decimal? DecimalField2 => InternalDecimalField2;

        /// <summary>
        /// Replaces the base commitment with the one found through the join. It is null when there
        /// is no order row or no matching commitment.
        /// </summary>
        internal override ReadOnlyBookingSheetCommitment ReadOnlyBookingSheetCommitment => _readOnlyBookingSheetCommitment.Value;

        /// <summary>
        /// Converts the confirmed quantity from the row's packaging unit into booking sheet units.
        /// For example, 3 packages of 12 with a BookingSheetUnitQty of 6 gives 3 × 12 / 6 = 6. It
        /// is null when there is no quantity or unit, or when BookingSheetUnitQty is zero or
        /// negative, which also prevents a division by zero.
        /// </summary>
        internal decimal? BookingSheetUnitConfirmedQty =>
            ConfirmedQty == null || _unit.Value == null || BookingSheetUnitQty <= 0
                ? (decimal?) null
                : ConfirmedQty.Value * _unit.Value.Qty / BookingSheetUnitQty;

        /// <summary>
        /// Same conversion applied to the suggested quantity. For example, 5 packages of 10 with a
        /// BookingSheetUnitQty of 2 gives 25.
        /// </summary>
        internal decimal? BookingSheetUnitSuggestedQty =>
            SuggestedQty == null || _unit.Value == null || BookingSheetUnitQty <= 0
                ? (decimal?)null
                : SuggestedQty.Value * _unit.Value.Qty / BookingSheetUnitQty;

        #endregion

        #region Private methods

        /// <summary>
        /// Reads the query's columns by their aliases. Scalar values are taken immediately, while
        /// row-derived objects are deferred into Lazy wrappers that build them on first use.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            SuggestedQty = dataReaderRow.GetDecimalValue("SuggestedQty");
            ConfirmedQty = dataReaderRow.GetDecimalValue("FinalQty");
            ProductName = dataReaderRow.GetStringValue("ProductName", true);
            ProductLongName = dataReaderRow.GetStringValue("ProductLongName", true);
            UnitName = dataReaderRow.GetStringValue("PackagingUnitName", true);
            // The package is looked up by name among the product's packages only on first read of
            // Unit. Because the lambda reads UnitName when it runs, it uses the value at that
            // time. The result is null when either the product or the unit name is null.
            _unit = new Lazy<ProductPackage>(() =>
                Product == null || UnitName == null ? null : Product.GetPackage(UnitName));
            PaidDate = dataReaderRow.GetDateTimeValue("Paid");
            SuggestedRebate = dataReaderRow.GetDecimalValue("SuggestedDiscountValue");
            ConfirmedRebate = dataReaderRow.GetDecimalValue("FinalDiscountValue");
            // Records the confirmed rebate as loaded from the database, alongside the current
            // ConfirmedRebate.
            OriginalConfirmedRebate = ConfirmedRebate;

            // The keys are copied into locals so the lambdas below capture plain values instead of
            // the reader row, which the constructor's using block disposes before any lambda runs.
            int? codelist1Key = dataReaderRow.GetIntValue("Codelist1");
            int? codelist2Key = dataReaderRow.GetIntValue("Codelist2");
            int? codelist3Key = dataReaderRow.GetIntValue("Codelist3");
            int? codelist4Key = dataReaderRow.GetIntValue("Codelist4");
            int? codelist5Key = dataReaderRow.GetIntValue("Codelist5");
            int? codelist6Key = dataReaderRow.GetIntValue("Codelist6");

            // Each of the six codelists resolves against its own CodelistItemId, and a null key
            // yields a null item without any lookup.
            InternalCodelist1Value = new Lazy<CodelistItem>(() =>
                codelist1Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist1,
                        codelist1Key.Value));

            InternalCodelist2Value = new Lazy<CodelistItem>(() =>
                codelist2Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist2,
                        codelist2Key.Value));

            InternalCodelist3Value = new Lazy<CodelistItem>(() =>
                codelist3Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist3,
                        codelist3Key.Value));

            InternalCodelist4Value = new Lazy<CodelistItem>(() =>
                codelist4Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist4,
                        codelist4Key.Value));

            InternalCodelist5Value = new Lazy<CodelistItem>(() =>
                codelist5Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist5,
                        codelist5Key.Value));

            InternalCodelist6Value = new Lazy<CodelistItem>(() =>
                codelist6Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist6,
                        codelist6Key.Value));

            InternalDecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            InternalDecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
            InternalIntegerField = dataReaderRow.GetIntValue("IntegerField");
            InternalIntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
            InternalTextField = dataReaderRow.GetStringValue("TextField", true);
            InternalTextField2 = dataReaderRow.GetStringValue("TextField2", true);

            // Like the codelist keys, the id is read now, while the row is open. The commitment
            // object itself is constructed only on first access.
            int? commitmentInternalId = dataReaderRow.GetIntValue("CommitmentId");
            _readOnlyBookingSheetCommitment =
                new Lazy<ReadOnlyBookingSheetCommitment>(() => commitmentInternalId == null
                    ? null
                    : new ReadOnlyBookingSheetCommitment(commitmentInternalId.Value));
        }

        #endregion
    }
}
