/*
 * Represents one product row of an official booking sheet order, loaded from the database when it
 * is constructed. The constructor looks up the stored order row for this order, product group and
 * product. With no row, it seeds unit, codelists and custom fields from the definition product's
 * defaults. Otherwise FillFieldsFromDataReader reads them along with the linked commitment id.
 * Changes to the confirmed quantity or unit push recalculation to the product group's rebate and
 * the order's pricing repository. Delivery dates are built lazily, and RecalculateConfirmedQty
 * sums their quantities back into ConfirmedQty.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class OfficialBookingSheetOrderProduct : BookingSheetOrderProduct
    {
        /// <summary>
        /// The inner join on ProdPackU means a stored row whose packaging unit name has no matching
        /// package for this product returns nothing, so the product is treated as not filled. The
        /// left join leaves CommitmentId null when no commitment references the row.
        /// </summary>
        private const string OfficialBookingSheetOrderProductStatement = @"
         select BookingSheetOrderRow.BSOR_FinalQty as FinalQty,
                BookingSheetOrderRow.BSOR_PackagingUnit as PackagingUnitName,                
                BookingSheetOrderRow.BSOR_FinalDiscountValue as FinalDiscountValue,                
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
            join ProdPackU
                 on ProdPackU.PPU_Name = BookingSheetOrderRow.BSOR_PackagingUnit
                and ProdPackU.PRD_ID = BookingSheetOrderRow.PRD_ID
            left outer join Commitment
                 on Commitment.BookingSheetOrder_BSOH_ID = BookingSheetOrderRow.BSOH_ID
                and Commitment.BookingSheetOrder_BSPG_ID = BookingSheetOrderRow.BSPG_ID
                and Commitment.BookingSheetOrder_PRD_ID = BookingSheetOrderRow.PRD_ID
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGrouptId
            and BookingSheetOrderRow.PRD_ID = @productId";

        /// <summary>
        /// Created on first access to DeliveryDates and receives this product together with its
        /// group and order.
        /// </summary>
        private readonly Lazy<BookingSheetDeliveryDateCollection> _bookingSheetDeliveryDateCollection;
        private readonly OfficialBookingSheetOrderProductGroup _bookingSheetProductGroup;
        private readonly OfficialBookingSheetOrder _bookingSheetOrder;
        /// <summary>
        /// Null when no packaging unit is stored, when Product is null, or when an unfilled product
        /// has no DefaultUnit.
        /// </summary>
        private ProductPackage _unit;
        private decimal? _confirmedQty;
        private decimal? _confirmedRebate;

        /// <summary>
        /// Not readonly because SetReadOnlyBookingSheetCommitment replaces it with a new lazy
        /// lookup.
        /// </summary>
        private Lazy<ReadOnlyBookingSheetCommitment> _readOnlyBookingSheetCommitment;

        /// <summary>
        /// The reader row is used only inside the using block, so every value needed later must be
        /// copied out before it is disposed.
        /// </summary>
        internal OfficialBookingSheetOrderProduct(OfficialBookingSheetOrderProductGroup bookingSheetProductGroup, OfficialBookingSheetOrder bookingSheetOrder, int productInternalId) : base(bookingSheetProductGroup, bookingSheetOrder, productInternalId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(OfficialBookingSheetOrderProductStatement, true, new DbParameter[] {
                new DbIntParameter("bookingSheetOrderId", bookingSheetOrder.BookingSheetOrderInternalId),
                new DbIntParameter("productGrouptId", bookingSheetProductGroup.ProductGroupInternalId),
                new DbIntParameter("productId", productInternalId)
            }))
            {

                //Not Filled Product
                if (dataReaderRow == null)
                {
                    // An unfilled product starts with the definition's default unit and field
                    // values, so it shows the same defaults a new row would get.
                    _unit = DefaultUnit;
                    InternalCodelist1Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist1Value);
                    InternalCodelist2Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist2Value);
                    InternalCodelist3Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist3Value);
                    InternalCodelist4Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist4Value);
                    InternalCodelist5Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist5Value);
                    InternalCodelist6Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist6Value);
                    TextField = BookingSheetDefinitionProduct.TextField;
                    IntegerField = BookingSheetDefinitionProduct.IntegerField;
                    DecimalField = BookingSheetDefinitionProduct.DecimalField;
                    TextField2 = BookingSheetDefinitionProduct.TextField2;
                    IntegerField2 = BookingSheetDefinitionProduct.IntegerField2;
                    DecimalField2 = BookingSheetDefinitionProduct.DecimalField2;
                    // With no stored row there is no commitment, so the lazy value always resolves
                    // to null.
                    _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(() => null);
                }
                else
                    FillFieldsFromDataReader(dataReaderRow);

                // These are assigned only after the fields are filled. Any setter that reaches
                // _bookingSheetOrder or _bookingSheetProductGroup, such as ConfirmedQty or Unit,
                // would hit null if it ran before this point.
                _bookingSheetProductGroup = bookingSheetProductGroup;
                _bookingSheetOrder = bookingSheetOrder;

                _bookingSheetDeliveryDateCollection =
                    new Lazy<BookingSheetDeliveryDateCollection>(() => new BookingSheetDeliveryDateCollection(this, bookingSheetProductGroup, bookingSheetOrder));
            }
        }

        /// <summary>
        /// Raised by the ConfirmedRebate setter only when the new value differs from the current
        /// one.
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;


        public decimal? ConfirmedQty
        {
            get => _confirmedQty;
            // Every assignment asks the order's pricing repository to recalculate the confirmed
            // value, even when the value is the same. RecalculateConfirmedQty avoids that by
            // assigning only on change.
            private set
            {
                _confirmedQty = value;
                _bookingSheetOrder.BookingSheetPricingRepository.RecalculateConfirmedValue(this, ConfirmedValue);
            }
        }

        public decimal? ConfirmedRebate
        {
            get => _confirmedRebate;
            internal set
            {
                // Nullable comparison: null to null counts as equal, so clearing an already empty
                // rebate raises no event.
                if (_confirmedRebate != value)
                {
                    _confirmedRebate = value;
                    ConfirmedRebateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ProductPackage Unit
        {
            get => _unit;
            // The unit is set first and then the group rebate is recalculated. The order's
            // confirmed value is recalculated last, using the new unit.
            set
            {
                // A product whose definition supplies a default unit has a fixed unit. Only
                // products without a DefaultUnit may choose their package.
                if (DefaultUnit != null)
                    throw new InvalidOperationException("Attempt to change packaging unit of the product with pre-filled unit");
                _unit = value;
                _bookingSheetProductGroup.RecalculateConfirmedRebate(true);
                _bookingSheetOrder.BookingSheetPricingRepository.RecalculateConfirmedValue(this, ConfirmedValue);
            }
        }
        public Budget Budget => BudgetTerritoryAssignment;
        public BookingSheetDeliveryDateCollection DeliveryDates => _bookingSheetDeliveryDateCollection.Value;
        /// <summary>
        /// The setter wraps the given value in a new lazy, which replaces any pending database
        /// lookup from loading. The getter then returns the assigned item as is, including null.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get => InternalCodelist1Value.Value;
            set => InternalCodelist1Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist2Value
        {
            get => InternalCodelist2Value.Value;
            set => InternalCodelist2Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist3Value
        {
            get => InternalCodelist3Value.Value;
            set => InternalCodelist3Value = new Lazy<CodelistItem>(() => value);
        }
        public CodelistItem Codelist4Value
        {
            get => InternalCodelist4Value.Value;
            set => InternalCodelist4Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist5Value
        {
            get => InternalCodelist5Value.Value;
            set => InternalCodelist5Value = new Lazy<CodelistItem>(() => value);
        }

        public CodelistItem Codelist6Value
        {
            get => InternalCodelist6Value.Value;
            set => InternalCodelist6Value = new Lazy<CodelistItem>(() => value);
        }

        /// <summary>
        /// The custom fields pass straight through to the base class storage, which is filled
        /// either from defaults or from the stored row.
        /// </summary>
        public string TextField
        {
            get => InternalTextField;
            set => InternalTextField = value;
        }

        public int? IntegerField
        {
            get => InternalIntegerField;
            set => InternalIntegerField = value;
        }

        public decimal? DecimalField
        {
            get => InternalDecimalField;
            set => InternalDecimalField = value;
        }

        public string TextField2
        {
            get => InternalTextField2;
            set => InternalTextField2 = value;
        }

        public int? IntegerField2
        {
            get => InternalIntegerField2;
            set => InternalIntegerField2 = value;
        }

        public decimal? DecimalField2
        {
            get => InternalDecimalField2;
            set => InternalDecimalField2 = value;
        }

        /// <summary>
        /// Resolves to null for an unfilled product or when the stored row has no linked
        /// commitment.
        /// </summary>
        internal override ReadOnlyBookingSheetCommitment ReadOnlyBookingSheetCommitment =>
            _readOnlyBookingSheetCommitment.Value;

        /// <summary>
        /// Converts the confirmed quantity from the chosen package into booking sheet units. For
        /// example, ConfirmedQty 10 with _unit.Qty 12 and BookingSheetUnitQty 6 gives 10 * 12 / 6 =
        /// 20. It returns null when quantity or unit is missing. It also returns null when
        /// BookingSheetUnitQty is zero or negative, which avoids dividing by zero.
        /// </summary>
        internal decimal? BookingSheetUnitConfirmedQty
        {
            get
            {
                if (!ConfirmedQty.HasValue)
                    return null;
                if (_unit == null)
                    return null;
                if (BookingSheetUnitQty <= 0)
                    return null;
                return ConfirmedQty.Value * _unit.Qty / BookingSheetUnitQty;
            }
        }

        /// <summary>
        /// The commitment is not loaded here. The lazy creates it on first read of
        /// ReadOnlyBookingSheetCommitment, and a null id yields null.
        /// </summary>
        internal void SetReadOnlyBookingSheetCommitment(int? commitmentInternalId)
        {
            _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(() =>
            {
                if (commitmentInternalId == null)
                    return null;
                return new ReadOnlyBookingSheetCommitment(commitmentInternalId.Value);
            });
        }

        /// <summary>
        /// With no filled delivery dates the result is null rather than zero. Filled dates with
        /// quantities 5 and 3 give 8. Only a real change is applied: the ConfirmedQty setter
        /// recalculates the confirmed value, and then the group rebate is recalculated.
        /// </summary>
        internal void RecalculateConfirmedQty()
        {
            var bookingSheetConfirmedQty = DeliveryDates.FilledDeliveryDates.Count <= 0 ? (decimal?)null : DeliveryDates.FilledDeliveryDates.Sum(x => x.Quantity);
            if (bookingSheetConfirmedQty != ConfirmedQty)
            {
                ConfirmedQty = bookingSheetConfirmedQty;
                _bookingSheetProductGroup.RecalculateConfirmedRebate(true);
            }
        }

        /// <summary>
        /// Called from the constructor before _bookingSheetOrder and _bookingSheetProductGroup are
        /// assigned.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {

            var packagingUnitName = dataReaderRow.GetStringValue("PackagingUnitName", true);
            // The stored unit name is resolved against the product's own packages. It is left null
            // if either the product or the name is missing.
            _unit = Product == null || packagingUnitName == null ? null : Product.GetPackage(packagingUnitName);
            // Written to the field directly because the ConfirmedQty setter uses
            // _bookingSheetOrder, which is still null at this point.
            _confirmedQty = dataReaderRow.GetDecimalValue("FinalQty");
            ConfirmedRebate = dataReaderRow.GetDecimalValue("FinalDiscountValue");
            // The loaded rebate is also kept as OriginalConfirmedRebate, so the two start equal.
            OriginalConfirmedRebate = ConfirmedRebate;

            // The keys are read now, while the reader is open, and captured by the lazies below.
            // The codelist item lookups themselves run only when a value is first read.
            var codelist1Key = dataReaderRow.GetIntValue("Codelist1");
            var codelist2Key = dataReaderRow.GetIntValue("Codelist2");
            var codelist3Key = dataReaderRow.GetIntValue("Codelist3");
            var codelist4Key = dataReaderRow.GetIntValue("Codelist4");
            var codelist5Key = dataReaderRow.GetIntValue("Codelist5");
            var codelist6Key = dataReaderRow.GetIntValue("Codelist6");

            InternalCodelist1Value = new Lazy<CodelistItem>(() => codelist1Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist1, codelist1Key.Value));
            InternalCodelist2Value = new Lazy<CodelistItem>(() => codelist2Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist2, codelist2Key.Value));
            InternalCodelist3Value = new Lazy<CodelistItem>(() => codelist3Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist3, codelist3Key.Value));
            InternalCodelist4Value = new Lazy<CodelistItem>(() => codelist4Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist4, codelist4Key.Value));
            InternalCodelist5Value = new Lazy<CodelistItem>(() => codelist5Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist5, codelist5Key.Value));
            InternalCodelist6Value = new Lazy<CodelistItem>(() => codelist6Key == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist6, codelist6Key.Value));

            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            DecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            IntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
            TextField = dataReaderRow.GetStringValue("TextField", true);
            TextField2 = dataReaderRow.GetStringValue("TextField2", true);

            // A null id from the left join leads to a commitment that resolves to null.
            var bsCommitmetId = dataReaderRow.GetIntValue("CommitmentId");
            SetReadOnlyBookingSheetCommitment(bsCommitmetId);
        }
    }
}
