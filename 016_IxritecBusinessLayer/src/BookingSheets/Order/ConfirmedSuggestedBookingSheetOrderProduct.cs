/*
 * Loads the saved state of one product in a booking sheet order, identified by order, product
 * group and product, and lets it be edited. The constructor runs a single-row query. A found row
 * fills quantities, packaging unit, rebates, codelist keys, custom fields and commitment id. With
 * no row, the values come from the booking sheet definition product and the default unit. The
 * ConfirmedQty and Unit setters need the order to be an IConfirmedSuggestedBookingSheetOrder in
 * edit mode. They then ask the owning group to recalculate the confirmed rebate and the pricing
 * repository to recalculate values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    /// <exclude />
    /// <summary>
    /// Status of the product order for an editable booking sheet order
    /// </summary>
    public class ConfirmedSuggestedBookingSheetOrderProduct : BookingSheetOrderProduct
    {
        /// <summary>
        /// The inner join to ProdPackU on product and packaging unit name drops a row whose unit
        /// has no matching ProdPackU entry, so the constructor then takes the defaults path. The
        /// left join to Commitment leaves CommitmentId null when there is no commitment. The
        /// parameter names here must match the DbIntParameter names in the constructor, including
        /// the spelling "productGrouptId".
        /// </summary>
        private const string ConfirmedSuggestedBookingSheetOrderProductStatement =
            @"
         select BookingSheetOrderRow.BSOR_SuggestedQty as SuggestedQty,
                BookingSheetOrderRow.BSOR_FinalQty as FinalQty,
                BookingSheetOrderRow.BSOR_ProductName as ProductName,
                BookingSheetOrderRow.BSOR_ProductLongName as ProductLongName,
                BookingSheetOrderRow.BSOR_PackagingUnit as PackagingUnitName,
                BookingSheetOrderRow.BSOR_SuggestedDiscountValue as SuggestedDiscountValue,                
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
                 on ProdPackU.PRD_ID = BookingSheetOrderRow.PRD_ID
                and ProdPackU.PPU_Name = BookingSheetOrderRow.BSOR_PackagingUnit
            left outer join Commitment
                 on Commitment.BookingSheetOrder_BSOH_ID = BookingSheetOrderRow.BSOH_ID
                and Commitment.BookingSheetOrder_BSPG_ID = BookingSheetOrderRow.BSPG_ID
                and Commitment.BookingSheetOrder_PRD_ID = BookingSheetOrderRow.PRD_ID      
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGrouptId
            and BookingSheetOrderRow.PRD_ID = @productId";

        /// <summary>
        /// The owning group, whose RecalculateConfirmedRebate the ConfirmedQty and Unit setters
        /// call. It is assigned only at the end of the constructor, after the row has been read.
        /// </summary>
        private readonly ConfirmedSuggestedBookingSheetOrderProductGroup
            _confirmedSuggestedBookingSheetOrderProductGroup;

        /// <summary>
        /// Kept as the concrete order type because it supplies BookingSheetPricingRepository and
        /// ValidationRepository. The setters also cast it to IConfirmedSuggestedBookingSheetOrder
        /// to check edit mode.
        /// </summary>
        private readonly EditableBookingSheetOrder _bookingSheetOrder;
        private ProductPackage _unit;
        /// <summary>
        /// Lazy, so a ReadOnlyBookingSheetCommitment object is built only when the
        /// ReadOnlyBookingSheetCommitment property is first read.
        /// </summary>
        private Lazy<ReadOnlyBookingSheetCommitment> _readOnlyBookingSheetCommitment;
        /// <summary>
        /// Backing field that FillFieldsFromDataReader writes directly, bypassing the setter's
        /// edit-mode check and recalculations.
        /// </summary>
        private decimal? _confirmedQty;
        private decimal? _confirmedRebate;

        [ExcludeFromCodeCoverage]
        internal ConfirmedSuggestedBookingSheetOrderProduct(
            ConfirmedSuggestedBookingSheetOrderProductGroup confirmedSuggestedBookingSheetOrderProductGroup,
            EditableBookingSheetOrder bookingSheetOrder,
            int productInternalId)
            : base(confirmedSuggestedBookingSheetOrderProductGroup, bookingSheetOrder, productInternalId)
        {
            _bookingSheetOrder = bookingSheetOrder;
            // The reader is disposed when the using block ends. Everything needed later is copied
            // out of it first, and the codelist lambdas capture plain keys rather than the reader.
            using (var dataReader = DatabaseContext.Current.Database
                    .ExecuteQueryTopOne(ConfirmedSuggestedBookingSheetOrderProductStatement,
                        true,
                        new DbIntParameter("bookingSheetOrderId",
                            _bookingSheetOrder.BookingSheetOrderInternalId),
                        new DbIntParameter("productGrouptId",
                            confirmedSuggestedBookingSheetOrderProductGroup.ProductGroupInternalId),
                        new DbIntParameter("productId", productInternalId)))
            {
                // A null reader means no saved row exists for this order, group and product.
                if (dataReader != null)
                {
                    FillFieldsFromDataReader(dataReader);
                }
                else
                {
                    // Defaults path: the unit and all codelist and custom field values come from
                    // the definition. SuggestedQty, ConfirmedQty and both rebates stay null.
                    _unit = DefaultUnit;
                    InternalCodelist1Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist1Value);
                    InternalCodelist2Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist2Value);
                    InternalCodelist3Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist3Value);
                    InternalCodelist4Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist4Value);
                    InternalCodelist5Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist5Value);
                    InternalCodelist6Value = new Lazy<CodelistItem>(() => BookingSheetDefinitionProduct.Codelist6Value);
                    InternalTextField = BookingSheetDefinitionProduct.TextField;
                    InternalIntegerField = BookingSheetDefinitionProduct.IntegerField;
                    InternalDecimalField = BookingSheetDefinitionProduct.DecimalField;
                    InternalTextField2 = BookingSheetDefinitionProduct.TextField2;
                    InternalIntegerField2 = BookingSheetDefinitionProduct.IntegerField2;
                    InternalDecimalField2 = BookingSheetDefinitionProduct.DecimalField2;
                    // A Lazy that yields null keeps the ReadOnlyBookingSheetCommitment getter free
                    // of a null check on the field.
                    _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(() => null);
                }
                _confirmedSuggestedBookingSheetOrderProductGroup = confirmedSuggestedBookingSheetOrderProductGroup;
            }
        }

        /// <summary>
        /// Suggested quantity to be ordered.
        /// </summary>
        /// <remarks>
        /// May be <c>null</c> if no product suggested.
        /// </remarks>
        public decimal? SuggestedQty { get; private set; }

        /// <summary>
        /// Final quantity to be ordered.
        /// </summary>
        /// <remarks>
        /// May be <c>null</c> if no resulting product was ordered.
        /// </remarks>
        public decimal? ConfirmedQty
        {
            get { return _confirmedQty; }
            set
            {
                // The order must implement IConfirmedSuggestedBookingSheetOrder, otherwise
                // InvalidCastException is thrown. It must also report IsEdit, otherwise
                // InvalidOperationException is thrown, and in both cases the value is left
                // unchanged.
                var editableBookingSheetOrder = _bookingSheetOrder as IConfirmedSuggestedBookingSheetOrder;
                if (editableBookingSheetOrder == null)
                {
                    throw new InvalidCastException("Wrong type of booking sheet order passed");
                }
                if (!editableBookingSheetOrder.IsEdit)
                {
                    throw new InvalidOperationException();
                }
                // The value is stored before the recalculations because they read it back through
                // this product. The group rebate is updated first, then the confirmed value is
                // pushed to the pricing repository.
                _confirmedQty = value;
                _confirmedSuggestedBookingSheetOrderProductGroup.RecalculateConfirmedRebate(true);
                _bookingSheetOrder.BookingSheetPricingRepository.RecalculateConfirmedValue(this, ConfirmedValue);
            }
        }

        /// <summary>
        /// Chosen packagin unit for the order
        /// </summary>
        public ProductPackage Unit
        {
            get { return _unit; }
            set
            {
                var editableBookingSheetOrder = _bookingSheetOrder as IConfirmedSuggestedBookingSheetOrder;
                if (editableBookingSheetOrder == null)
                {
                    throw new InvalidCastException("Wrong type of booking sheet order passed");
                }
                if (!editableBookingSheetOrder.IsEdit)
                {
                    throw new InvalidOperationException();
                }
                // The unit can only be chosen when neither a suggested quantity nor a default unit
                // exists. A product with either keeps its unit for good.
                if (SuggestedQty != null)
                {
                    throw new InvalidOperationException(
                        "Attempt to change packaging unit of the product with filled suggested quantity");
                }
                if (DefaultUnit != null)
                {
                    throw new InvalidOperationException(
                        "Attempt to change packaging unit of the product with pre-filled unit");
                }
                // Suggested and confirmed values both depend on the unit, so both are
                // recalculated, after the group's confirmed rebate.
                _unit = value;
                _confirmedSuggestedBookingSheetOrderProductGroup.RecalculateConfirmedRebate(true);
                _bookingSheetOrder.BookingSheetPricingRepository.RecalculateSuggestedValue(this, SuggestedValue);
                _bookingSheetOrder.BookingSheetPricingRepository.RecalculateConfirmedValue(this, ConfirmedValue);
            }
        }

        /// <summary>
        /// Suggested discount for the specific product order.
        /// </summary>
        /// <remarks>
        /// The resulting value is calculated during the definition stage and is read from the database.
        /// May be <c>null</c> if no discount was calculated or suggested.
        /// </remarks>
        public decimal? SuggestedRebate { get; private set; }

        /// <summary>
        /// Confirmed discount for the specific product order.
        /// </summary>
        /// <remarks>
        /// The resulting value is calculated during any changes in the data 
        /// and is recalculated when committing the changes.
        /// May be <c>null</c> if no discount was calculated.
        /// </remarks>
        public decimal? ConfirmedRebate
        {
            get { return _confirmedRebate; }
            // Internal, so only code in this assembly, such as the group's rebate recalculation or
            // FillFieldsFromDataReader, sets it.
            internal set
            {
                // The event fires only on a real change under nullable comparison. For example,
                // null to 5 fires, 5 to 5 does not, and null to null does not.
                if (_confirmedRebate != value)
                {
                    _confirmedRebate = value;
                    ConfirmedRebateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Gets the budget assigned to the product.
        /// </summary>
        public Budget Budget
        {
            // Returns the base class's BudgetTerritoryAssignment unchanged.
            get { return BudgetTerritoryAssignment; }
        }

        /// <summary>
        /// Gets a value from codelist 1.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get { return InternalCodelist1Value.Value; }
            // Replaces any pending database lookup with a Lazy that already holds the given value,
            // null included.
            set { InternalCodelist1Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Gets a value from codelist 2.
        /// </summary>
        public CodelistItem Codelist2Value
        {
            get { return InternalCodelist2Value.Value; }
            set { InternalCodelist2Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Gets a value from codelist 3.
        /// </summary>
        public CodelistItem Codelist3Value
        {
            get { return InternalCodelist3Value.Value; }
            set { InternalCodelist3Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Gets a value from codelist 4.
        /// </summary>
        public CodelistItem Codelist4Value
        {
            get { return InternalCodelist4Value.Value; }
            set { InternalCodelist4Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Gets a value from codelist 5.
        /// </summary>
        public CodelistItem Codelist5Value
        {
            get { return InternalCodelist5Value.Value; }
            set { InternalCodelist5Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Gets a value from codelist 6.
        /// </summary>
        public CodelistItem Codelist6Value
        {
            get { return InternalCodelist6Value.Value; }
            set { InternalCodelist6Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Gets the value of the product's text field.
        /// </summary>
        [MaxLength(20)]
        public string TextField
        {
            // MaxLength(20) is only an annotation: this setter stores any length as given. The
            // same holds for TextField2.
            get { return InternalTextField; }
            set { InternalTextField = value; }
        }

        /// <summary>
        /// Gets the value of the product's integer field.
        /// </summary>
        public int? IntegerField
        {
            get { return InternalIntegerField; }
            set { InternalIntegerField = value; }
        }

        /// <summary>
        /// Gets the value of the product's decimal field.
        /// </summary>
        public decimal? DecimalField
        {
            get { return InternalDecimalField; }
            set { InternalDecimalField = value; }
        }

        /// <summary>
        /// Gets the value of the product's text field.
        /// </summary>
        [MaxLength(20)]
        public string TextField2
        {
            get { return InternalTextField2; }
            set { InternalTextField2 = value; }
        }

        /// <summary>
        /// Gets the value of the product's integer field.
        /// </summary>
        public int? IntegerField2
        {
            get { return InternalIntegerField2; }
            set { InternalIntegerField2 = value; }
        }

        /// <summary>
        /// Gets the value of the product's decimal field.
        /// </summary>
        public decimal? DecimalField2
        {
            get { return InternalDecimalField2; }
            set { InternalDecimalField2 = value; }
        }

        /// <summary>
        /// Resolves the lazy commitment, so the first read may construct a
        /// ReadOnlyBookingSheetCommitment.
        /// </summary>
        internal override ReadOnlyBookingSheetCommitment ReadOnlyBookingSheetCommitment
        {
            get { return _readOnlyBookingSheetCommitment.Value; }
        }

        internal decimal? BookingSheetUnitConfirmedQty
        {
            get
            {
                // Returns null with no confirmed quantity or no unit. It also returns null when
                // BookingSheetUnitQty is zero or negative, which also keeps the division below
                // from dividing by zero.
                if (ConfirmedQty == null || _unit == null || BookingSheetUnitQty <= 0)
                {
                    return null;
                }
                // Converts a quantity counted in the chosen package into booking sheet units. For
                // example, ConfirmedQty 3 with a unit Qty of 12 and BookingSheetUnitQty 6 gives 3
                // * 12 / 6 = 6.
                return ConfirmedQty * _unit.Qty / BookingSheetUnitQty;
            }
        }

        internal decimal? BookingSheetUnitSuggestedQty
        {
            get
            {
                if (SuggestedQty == null || _unit == null || BookingSheetUnitQty <= 0)
                {
                    return null;
                }
                // Same conversion for the suggested quantity. For example, SuggestedQty 10 with
                // unit Qty 1 and BookingSheetUnitQty 5 gives 2.
                return SuggestedQty * _unit.Qty / BookingSheetUnitQty;
            }
        }

        /// <summary>
        /// Validates the booking sheet order product.
        /// </summary>
        /// <returns>An instance of validation for this booking sheet order product</returns>
        public BookingSheetOrderProductValidation Validate()
        {
            // Validation is delegated to the order's validation repository, which receives both
            // the order and this product.
            return _bookingSheetOrder.ValidationRepository.GetSheetOrderProductValidation(_bookingSheetOrder, this);
        }

        /// <summary>
        /// Checks if the given commitment belongs to this booking sheet order product,
        /// then create a read-only booking sheet commitment.
        /// </summary>
        internal void SetReadOnlyBookingSheetCommitment(int? commitmentInternalId)
        {
            // Replaces any earlier lazy commitment. A null id makes the property return null;
            // otherwise a ReadOnlyBookingSheetCommitment with that id is created on first read.
            _readOnlyBookingSheetCommitment =
                new Lazy<ReadOnlyBookingSheetCommitment>(
                    () => commitmentInternalId != null
                        ? new ReadOnlyBookingSheetCommitment((int) commitmentInternalId)
                        : null);
        }

        [ExcludeFromCodeCoverage]
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // The unit resolves to null when the product is missing or the stored name is null.
            // Otherwise it is looked up by name through Product.GetPackage.
            var unitName = dataReaderRow.GetStringValue("PackagingUnitName", true);
            _unit = Product == null || unitName == null
                ? null
                : Product.GetPackage(unitName);
            // Written to the backing field so loading does not require edit mode and does not
            // trigger rebate or value recalculation.
            _confirmedQty = dataReaderRow.GetDecimalValue("FinalQty");
            SuggestedQty = dataReaderRow.GetDecimalValue("SuggestedQty");
            // Goes through the internal setter, which can raise ConfirmedRebateChanged during
            // construction. The loaded value is then kept as OriginalConfirmedRebate.
            ConfirmedRebate = dataReaderRow.GetDecimalValue("FinalDiscountValue");
            OriginalConfirmedRebate = ConfirmedRebate;
            SuggestedRebate = dataReaderRow.GetDecimalValue("SuggestedDiscountValue");
            // The keys are read eagerly while the reader is open. The codelist lookups run only
            // when each value is first requested, and a null key yields a null item.
            var codelist1Key = dataReaderRow.GetIntValue("Codelist1");
            var codelist2Key = dataReaderRow.GetIntValue("Codelist2");
            var codelist3Key = dataReaderRow.GetIntValue("Codelist3");
            var codelist4Key = dataReaderRow.GetIntValue("Codelist4");
            var codelist5Key = dataReaderRow.GetIntValue("Codelist5");
            var codelist6Key = dataReaderRow.GetIntValue("Codelist6");
            InternalCodelist1Value = new Lazy<CodelistItem>(() =>
            {
                return codelist1Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist1,
                        codelist1Key.Value);
            });
            InternalCodelist2Value = new Lazy<CodelistItem>(() =>
            {
                return codelist2Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist2,
                        codelist2Key.Value);
            });
            InternalCodelist3Value = new Lazy<CodelistItem>(() =>
            {
                return codelist3Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist3,
                        codelist3Key.Value);
            });
            InternalCodelist4Value = new Lazy<CodelistItem>(() =>
            {
                return codelist4Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist4,
                        codelist4Key.Value);
            });
            InternalCodelist5Value = new Lazy<CodelistItem>(() =>
            {
                return codelist5Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist5,
                        codelist5Key.Value);
            });
            InternalCodelist6Value = new Lazy<CodelistItem>(() =>
            {
                return codelist6Key == null
                    ? null
                    : CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist6,
                        codelist6Key.Value);
            });
            // Custom fields are copied straight from the row; nulls stay null rather than falling
            // back to the definition product.
            InternalDecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            InternalDecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
            InternalIntegerField = dataReaderRow.GetIntValue("IntegerField");
            InternalIntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
            InternalTextField = dataReaderRow.GetStringValue("TextField", true);
            InternalTextField2 = dataReaderRow.GetStringValue("TextField2", true);
            // A null CommitmentId, from the left join finding no commitment, makes the commitment
            // property return null.
            var commitmentInternalId = dataReaderRow.GetIntValue("CommitmentId");
            SetReadOnlyBookingSheetCommitment(commitmentInternalId);
        }
    }
}
