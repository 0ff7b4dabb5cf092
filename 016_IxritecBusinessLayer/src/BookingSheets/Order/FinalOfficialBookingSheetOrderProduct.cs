/*
 * Loads one product line of a final booking sheet order and exposes its confirmed quantity,
 * rebate, paid date, codelist values, reserved fields, packaging unit, budget and commitment. The
 * constructor runs one query keyed by order, product group and product. When a row comes back,
 * FillFieldsFromDataReader copies its values; when none does, codelists and reserved fields fall
 * back to the booking sheet definition product, and unit and commitment resolve to null. Codelist
 * items, unit, commitment, delivery dates and budget sit behind Lazy wrappers, so their lookups
 * run only on first access. BookingSheetUnitConfirmedQty rescales the confirmed quantity to the
 * booking sheet unit, and the product group sums it.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    using System;
    using Budgets;
    using Codelists;
    using Definition;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using Products;

    /// <summary>
    /// Defines the <see cref="FinalOfficialBookingSheetOrderProduct" />
    /// </summary>
    public class FinalOfficialBookingSheetOrderProduct : BookingSheetOrderProduct
    {
        #region Constants

        /// <summary>
        /// Defines the FinalBookingSheetOrderProductStatement
        /// </summary>
        private const string FinalBookingSheetOrderProductStatement =
            @"
         select BookingSheetOrderRow.BSOR_FinalQty as FinalValue,
                BookingSheetOrderRow.BSOR_ProductName as ProductName,
                BookingSheetOrderRow.BSOR_ProductLongName as ProductLongName,
                BookingSheetOrderRow.BSOR_PackagingUnit as PackagingUnitName,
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

        #endregion

        #region Fields

        /// <summary>
        /// Defines the _finalBookingSheetDeliveryDateCollection
        /// </summary>
        private readonly Lazy<FinalBookingSheetDeliveryDateCollection> _finalBookingSheetDeliveryDateCollection;

        /// <summary>
        /// Defines the _budgetData
        /// </summary>
        private readonly Lazy<BudgetData> _budgetData;

        /// <summary>
        /// Defines the _unit
        /// </summary>
        private Lazy<ProductPackage> _unit;

        /// <summary>
        /// Defines the _readOnlyBookingSheetCommitment
        /// </summary>
        private Lazy<ReadOnlyBookingSheetCommitment> _readOnlyBookingSheetCommitment;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FinalOfficialBookingSheetOrderProduct"/> class.
        /// </summary>
        /// <param name="bookingSheetOrderProductGroup">The bookingSheetOrderProductGroup<see cref="FinalOfficialBookingSheetOrderProductGroup"/></param>
        /// <param name="bookingSheetOrder">The bookingSheetOrder<see cref="FinalOfficialBookingSheetOrder"/></param>
        /// <param name="productInternalId">The productInternalId<see cref="int"/></param>
        internal FinalOfficialBookingSheetOrderProduct(
            FinalOfficialBookingSheetOrderProductGroup bookingSheetOrderProductGroup,
            FinalOfficialBookingSheetOrder bookingSheetOrder,
            int productInternalId)
            : base(
                bookingSheetOrderProductGroup,
                bookingSheetOrder,
                productInternalId)
        {
            // The left outer join keeps the order row even when no commitment matches, in which
            // case CommitmentId comes back null; the three parameters must match the three key
            // columns of BookingSheetOrderRow.
            using (DbDataReaderRow dataReaderRow =
                     DatabaseContext.Current.Database.ExecuteQueryTopOne(
                         FinalBookingSheetOrderProductStatement,
                         true,
                         new DbIntParameter("bookingSheetOrderId", bookingSheetOrder.BookingSheetOrderInternalId),
                         new DbIntParameter("productGrouptId", bookingSheetOrderProductGroup.ProductGroupInternalId),
                         new DbIntParameter("productId", productInternalId)))
            {
                // A null row means nothing has been saved for this product in this group of the
                // order, for example a product assigned to the group but never ordered;
                // ConfirmedQty, ConfirmedRebate and PaidDate then stay null.
                if (dataReaderRow != null)
                {
                    FillFieldsFromDataReader(dataReaderRow);
                }
                else
                {
                    // The closures read BookingSheetDefinitionProduct at first access rather than
                    // now, so defaults come from the definition as it stands at that moment.
                    InternalCodelist1Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist1Value);
                    InternalCodelist2Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist2Value);
                    InternalCodelist3Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist3Value);
                    InternalCodelist4Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist4Value);
                    InternalCodelist5Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist5Value);
                    InternalCodelist6Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist6Value);
                    // With no stored packaging unit the unit is null, which also makes
                    // BookingSheetUnitConfirmedQty return null.
                    _unit = new Lazy<ProductPackage>(() => null);
                    // Unlike the codelists, the reserved text, integer and decimal defaults are
                    // copied at once from the definition product.
                    InternalTextField = BookingSheetDefinitionProduct.TextField;
                    InternalIntegerField = BookingSheetDefinitionProduct.IntegerField;
                    InternalDecimalField = BookingSheetDefinitionProduct.DecimalField;
                    InternalTextField2 = BookingSheetDefinitionProduct.TextField2;
                    InternalIntegerField2 = BookingSheetDefinitionProduct.IntegerField2;
                    InternalDecimalField2 = BookingSheetDefinitionProduct.DecimalField2;
                    // Without an order row there is no commitment to join, so the commitment
                    // resolves to null.
                    _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(() => null);
                }
            }

            // The delivery date collection is built only when DeliveryDates is first read, using
            // the same group, order and product id as this object.
            _finalBookingSheetDeliveryDateCollection = new Lazy<FinalBookingSheetDeliveryDateCollection>(
                () => new FinalBookingSheetDeliveryDateCollection(
                    bookingSheetOrderProductGroup,
                    bookingSheetOrder,
                    productInternalId));
            // Runs on first access of Budget. When a budget id is set but no territory assignment
            // exists, a BudgetData is built from the id; otherwise the territory assignment is
            // returned, which is null when neither is set.
            _budgetData = new Lazy<BudgetData>(
                () =>
                    {
                        if (BudgetInternalId.HasValue && (BudgetTerritoryAssignment == null))
                        {
                            return new BudgetData(BudgetInternalId.Value);
                        }

                        return BudgetTerritoryAssignment;
                    });
        }

        /// <summary>
        /// Final quantity stored on the order row, in the row's own packaging unit; null when the
        /// row is missing or the column is empty.
        /// </summary>
        public decimal? ConfirmedQty
        {
            get;
            private set;
        }

        /// <summary>
        /// Final discount value of the order row; its loaded value is also kept in
        /// OriginalConfirmedRebate.
        /// </summary>
        public decimal? ConfirmedRebate
        {
            get;
            private set;
        }

        /// <summary>
        /// Taken from the row's paid column; null when no row exists or nothing is stored.
        /// </summary>
        public DateTime? PaidDate
        {
            get;
            private set;
        }

        public FinalBookingSheetDeliveryDateCollection DeliveryDates => _finalBookingSheetDeliveryDateCollection.Value;

        /// <summary>
        /// Resolves the product package whose name matches the stored packaging unit, or null when
        /// the product or unit name is missing.
        /// </summary>
        public ProductPackage Unit => _unit.Value;

        public BudgetData Budget => _budgetData.Value;

        public CodelistItem Codelist1Value => InternalCodelist1Value.Value;

        public CodelistItem Codelist2Value => InternalCodelist2Value.Value;

        public CodelistItem Codelist3Value => InternalCodelist3Value.Value;

        public CodelistItem Codelist4Value => InternalCodelist4Value.Value;

        public CodelistItem Codelist5Value => InternalCodelist5Value.Value;

        public CodelistItem Codelist6Value => InternalCodelist6Value.Value;

        public string TextField => InternalTextField;

        public int? IntegerField => InternalIntegerField;

        public decimal? DecimalField => InternalDecimalField;

        public string TextField2 => InternalTextField2;

        public int? IntegerField2 => InternalIntegerField2;

        public decimal? DecimalField2 => InternalDecimalField2;

        /// <summary>
        /// Overrides the base member so the commitment found by the join is returned, or null when
        /// there is none.
        /// </summary>
        internal override ReadOnlyBookingSheetCommitment ReadOnlyBookingSheetCommitment
            => _readOnlyBookingSheetCommitment.Value;

        /// <summary>
        /// Converts ConfirmedQty into booking sheet units: confirmed quantity times the package
        /// quantity, divided by BookingSheetUnitQty.
        /// </summary>
        internal decimal? BookingSheetUnitConfirmedQty
        {
            get
            {
                // Returns null when there is no confirmed quantity or no resolvable unit; the
                // check on BookingSheetUnitQty also keeps the division from running with zero or a
                // negative divisor.
                if (!ConfirmedQty.HasValue || _unit.Value == null || (BookingSheetUnitQty <= 0))
                {
                    return null;
                }

                // Example: ConfirmedQty 10, package Qty 6 and BookingSheetUnitQty 12 give 10 * 6 /
                // 12 = 5.
                return ConfirmedQty * _unit.Value.Qty / BookingSheetUnitQty;
            }
        }

        /// <summary>
        /// The FillFieldsFromDataReader
        /// </summary>
        /// <param name="dataReaderRow">The dataReaderRow<see cref="DbDataReaderRow"/></param>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // The names read here are the aliases of FinalBookingSheetOrderProductStatement, so
            // renaming a column alias there breaks this mapping.
            ConfirmedQty = dataReaderRow.GetDecimalValue("FinalValue");
            ProductName = dataReaderRow.GetStringValue("ProductName", true);
            ProductLongName = dataReaderRow.GetStringValue("ProductLongName", true);
            UnitName = dataReaderRow.GetStringValue("PackagingUnitName", true);
            // UnitName is assigned just above, but the closure reads UnitName and Product when
            // Unit is first accessed, not now.
            _unit = new Lazy<ProductPackage>(
                () =>
                    {
                        if ((Product == null) || (UnitName == null))
                        {
                            return null;
                        }

                        return Product.GetPackage(UnitName);
                    });
            PaidDate = dataReaderRow.GetDateTimeValue("Paid");
            ConfirmedRebate = dataReaderRow.GetDecimalValue("FinalDiscountValue");
            // Keeps the loaded rebate apart from ConfirmedRebate so later code can compare the
            // two.
            OriginalConfirmedRebate = ConfirmedRebate;

            // The keys are read into locals now because the reader is disposed when the
            // constructor's using block ends; the lazy closures below capture these locals, never
            // the reader.
            int? codelist1Key = dataReaderRow.GetIntValue("Codelist1");
            int? codelist2Key = dataReaderRow.GetIntValue("Codelist2");
            int? codelist3Key = dataReaderRow.GetIntValue("Codelist3");
            int? codelist4Key = dataReaderRow.GetIntValue("Codelist4");
            int? codelist5Key = dataReaderRow.GetIntValue("Codelist5");
            int? codelist6Key = dataReaderRow.GetIntValue("Codelist6");

            // Each of the six codelists uses the same pattern: a null key gives a null item,
            // otherwise the key is looked up in the matching BookingSheetProductAssignmentCodelist
            // list on first access.
            InternalCodelist1Value = new Lazy<CodelistItem>(
                () =>
                    {
                        if (!codelist1Key.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(
                            CodelistItemId.BookingSheetProductAssignmentCodelist1,
                            codelist1Key.Value);
                    });
            InternalCodelist2Value = new Lazy<CodelistItem>(
                () =>
                    {
                        if (!codelist2Key.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(
                            CodelistItemId.BookingSheetProductAssignmentCodelist2,
                            codelist2Key.Value);
                    });
            InternalCodelist3Value = new Lazy<CodelistItem>(
                () =>
                    {
                        if (!codelist3Key.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(
                            CodelistItemId.BookingSheetProductAssignmentCodelist3,
                            codelist3Key.Value);
                    });
            InternalCodelist4Value = new Lazy<CodelistItem>(
                () =>
                    {
                        if (!codelist4Key.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(
                            CodelistItemId.BookingSheetProductAssignmentCodelist4,
                            codelist4Key.Value);
                    });
            InternalCodelist5Value = new Lazy<CodelistItem>(
                () =>
                    {
                        if (!codelist5Key.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(
                            CodelistItemId.BookingSheetProductAssignmentCodelist5,
                            codelist5Key.Value);
                    });
            InternalCodelist6Value = new Lazy<CodelistItem>(
                () =>
                    {
                        if (!codelist6Key.HasValue)
                        {
                            return null;
                        }

                        return CodelistItemCollection.GetCodelistItem(
                            CodelistItemId.BookingSheetProductAssignmentCodelist6,
                            codelist6Key.Value);
                    });

            // Reserved fields are read straight from the row, so an empty column gives null here
            // instead of falling back to the definition product.
            InternalDecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            InternalDecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
            InternalIntegerField = dataReaderRow.GetIntValue("IntegerField");
            InternalIntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
            InternalTextField = dataReaderRow.GetStringValue("TextField", true);
            InternalTextField2 = dataReaderRow.GetStringValue("TextField2", true);
            // Null when the left join found no commitment for this order, group and product.
            int? commitmentInternalId = dataReaderRow.GetIntValue("CommitmentId");
            // The commitment object is created only on first access and only when the join
            // supplied an id.
            _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(
                () =>
                    {
                        if (!commitmentInternalId.HasValue)
                        {
                            return null;
                        }

                        return new ReadOnlyBookingSheetCommitment(commitmentInternalId.Value);
                    });
        }
    }
}
