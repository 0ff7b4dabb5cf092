/*
 * Loads one product row of a suggested booking sheet order, or falls back to the booking sheet
 * definition product's defaults when no saved row is found. It holds the packaging unit, the
 * suggested and confirmed quantities, the rebates, six codelist values, six custom fields and an
 * optional commitment. Setting a quantity or the unit asks the owning product group to recalculate
 * rebates and the order's pricing repository to recalculate values. The group and the order passed
 * to the constructor must therefore stay valid for the object's lifetime. Codelist and commitment
 * lookups are wrapped in Lazy, so they run on first read rather than during loading.
 */
using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Exceptions;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class SuggestedBookingSheetOrderProduct : BookingSheetOrderProduct
    {
        /// <summary>
        /// Parameters select a single row by order, product group and product. The inner join on
        /// ProdPackU drops a row whose packaging unit name has no matching package for the product.
        /// The left join leaves CommitmentId null when no commitment exists for that order row.
        /// </summary>
        private const string OrderProductStatement =
            @"
         select BookingSheetOrderRow.BSOR_SuggestedQty as SuggestedQty,
                BookingSheetOrderRow.BSOR_PackagingUnit as PackagingUnitName,
                BookingSheetOrderRow.BSOR_SuggestedDiscountValue as SuggestedDiscountValue,                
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
        /// Owning group, which the quantity and unit setters call to recalculate suggested and
        /// confirmed rebates.
        /// </summary>
        private readonly SuggestedBookingSheetOrderProductGroup _suggestedBookingSheetOrderProductGroup;
        /// <summary>
        /// Owning order, which supplies the pricing repository for value recalculation and the
        /// validation repository used by Validate.
        /// </summary>
        private readonly SuggestedBookingSheetOrder _suggestedBookingSheetOrder;
        /// <summary>
        /// Null when the loaded unit name could not be resolved to a package, or when there is no
        /// row and DefaultUnit is null.
        /// </summary>
        private ProductPackage _unit;
        /// <summary>
        /// Assigned on both constructor paths so that reading ReadOnlyBookingSheetCommitment never
        /// meets an unset Lazy.
        /// </summary>
        private Lazy<ReadOnlyBookingSheetCommitment> _readOnlyBookingSheetCommitment;

        private decimal? _confirmedQty;
        private decimal? _suggestedQty;
        public event EventHandler SuggestedRebateChanged;
        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// The setter recalculates the group rebate first and the pricing value second, and does so
        /// even when the value is unchanged. Loading writes _suggestedQty directly, so construction
        /// does not trigger these recalculations.
        /// </summary>
        public decimal? SuggestedQty
        {
            get { return _suggestedQty; }
            set
            {
                _suggestedQty = value;
                _suggestedBookingSheetOrderProductGroup.RecalculateSuggestedRebate(true);
                _suggestedBookingSheetOrder.BookingSheetPricingRepository.RecalculateSuggestedValue(this, SuggestedValue);
            }
        }

        /// <summary>
        /// Mirrors SuggestedQty for the confirmed side. Nothing in this class loads _confirmedQty,
        /// so it stays null until it is set.
        /// </summary>
        public decimal? ConfirmedQty
        {
            get { return _confirmedQty; }
            set
            {
                _confirmedQty = value;
                _suggestedBookingSheetOrderProductGroup.RecalculateConfirmedRebate(true);
                _suggestedBookingSheetOrder.BookingSheetPricingRepository.RecalculateConfirmedValue(this, ConfirmedValue);
            }
        }

        /// <summary>
        /// Changing the unit affects both the suggested and the confirmed figures, so both rebates
        /// and both values are recalculated.
        /// </summary>
        public ProductPackage Unit
        {
            get { return _unit; }
            set
            {
                // When the definition supplies a default unit, the unit is fixed and any
                // assignment throws, including an assignment of the same package.
                if (this.DefaultUnit != null)
                {
                    throw new InvalidOperationException("Attempt to change packaging unit of the product with pre-filled unit");
                }

                _unit = value;
                _suggestedBookingSheetOrderProductGroup.RecalculateSuggestedRebate(true);
                _suggestedBookingSheetOrderProductGroup.RecalculateConfirmedRebate(true);
                _suggestedBookingSheetOrder.BookingSheetPricingRepository.RecalculateSuggestedValue(this, SuggestedValue);
                _suggestedBookingSheetOrder.BookingSheetPricingRepository.RecalculateConfirmedValue(this, ConfirmedValue);
            }
        }

        private decimal? _suggestedRebate;
        /// <summary>
        /// The internal setter raises SuggestedRebateChanged only when the nullable value really
        /// changes. For example, 5 to 5 raises nothing, while null to 0 raises the event, because
        /// null and 0 compare as different.
        /// </summary>
        public decimal? SuggestedRebate
        {
            get { return _suggestedRebate; }
            internal set
            {
                if (_suggestedRebate != value)
                {
                    _suggestedRebate = value;
                    if (SuggestedRebateChanged != null)
                    {
                        SuggestedRebateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        private decimal? _confirmedRebate;
        /// <summary>
        /// Same change-only rule as SuggestedRebate, applied to the confirmed rebate and its own
        /// event.
        /// </summary>
        public decimal? ConfirmedRebate
        {
            get { return _confirmedRebate; }
            internal set
            {
                if (_confirmedRebate != value)
                {
                    _confirmedRebate = value;

                    if (ConfirmedRebateChanged != null)
                    {
                        ConfirmedRebateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the base class's BudgetTerritoryAssignment under the name Budget.
        /// </summary>
        public Budgets.Budget Budget { get { return BudgetTerritoryAssignment; } }


        /// <summary>
        /// The setter replaces any pending lookup with a Lazy that returns exactly the assigned
        /// value, so a later get skips the codelist lookup. The same holds for codelists 2 to 6.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get { return InternalCodelist1Value.Value; }
            set { InternalCodelist1Value = new Lazy<CodelistItem>(() => value); }
        }

        public CodelistItem Codelist2Value
        {
            get { return InternalCodelist2Value.Value; }
            set { InternalCodelist2Value = new Lazy<CodelistItem>(() => value); }
        }

        public CodelistItem Codelist3Value
        {
            get { return InternalCodelist3Value.Value; }
            set { InternalCodelist3Value = new Lazy<CodelistItem>(() => value); }
        }

        public CodelistItem Codelist4Value
        {
            get { return InternalCodelist4Value.Value; }
            set { InternalCodelist4Value = new Lazy<CodelistItem>(() => value); }
        }

        public CodelistItem Codelist5Value
        {
            get { return InternalCodelist5Value.Value; }
            set { InternalCodelist5Value = new Lazy<CodelistItem>(() => value); }
        }

        public CodelistItem Codelist6Value
        {
            get { return InternalCodelist6Value.Value; }
            set { InternalCodelist6Value = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// These six custom-field properties pass straight through to the base class's Internal*
        /// storage and have no side effects.
        /// </summary>
        public string TextField
        {
            get { return InternalTextField; }
            set { InternalTextField = value; }
        }

        public int? IntegerField
        {
            get { return InternalIntegerField; }
            set { InternalIntegerField = value; }
        }

        public decimal? DecimalField
        {
            get { return InternalDecimalField; }
            set { InternalDecimalField = value; }
        }

        public string TextField2
        {
            get { return InternalTextField2; }
            set { InternalTextField2 = value; }
        }

        public int? IntegerField2
        {
            get { return InternalIntegerField2; }
            set { InternalIntegerField2 = value; }
        }

        public decimal? DecimalField2
        {
            get { return InternalDecimalField2; }
            set { InternalDecimalField2 = value; }
        }

        /// <summary>
        /// The first read evaluates the Lazy, and later reads reuse its result. The result is null
        /// when no commitment id was found.
        /// </summary>
        internal override ReadOnlyBookingSheetCommitment ReadOnlyBookingSheetCommitment => _readOnlyBookingSheetCommitment.Value;

        /// <summary>
        /// Captures the id and builds the commitment object only on first access. A null id yields
        /// a null commitment rather than an exception.
        /// </summary>
        internal void SetReadOnlyBookingSheetCommitment(int? commitmentInternalId)
        {
            _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(() =>
            {
                if (!commitmentInternalId.HasValue)
                {
                    return null;
                }

                return new ReadOnlyBookingSheetCommitment(commitmentInternalId.Value);
            });
        }

        /// <summary>
        /// The base constructor runs first. The owners are then stored, because the load path below
        /// and every setter depend on them.
        /// </summary>
        internal SuggestedBookingSheetOrderProduct(SuggestedBookingSheetOrderProductGroup suggestedBookingSheetOrderProductGroup, SuggestedBookingSheetOrder suggestedBookingSheetOrder, int productInternalId) : base(suggestedBookingSheetOrderProductGroup, suggestedBookingSheetOrder, productInternalId)
        {
            _suggestedBookingSheetOrderProductGroup = suggestedBookingSheetOrderProductGroup;
            _suggestedBookingSheetOrder = suggestedBookingSheetOrder;

            DbParameter[] orderRowParameters = new DbParameter[]
                                                   {
                                                       new DbIntParameter("bookingSheetOrderId", suggestedBookingSheetOrder.BookingSheetOrderInternalId),
                                                       new DbIntParameter("productGrouptId", suggestedBookingSheetOrderProductGroup.ProductGroupInternalId),
                                                       new DbIntParameter("productId", productInternalId)
                                                   };

            var database = DatabaseContext.Current.Database;
            // Cleared before either load path, so neither path leaves an earlier value behind.
            OriginalConfirmedRebate = null;

            using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(OrderProductStatement, true,
                                                                               orderRowParameters))
            {
                // No saved row: the unit comes from DefaultUnit, and the quantities and rebates
                // stay null. The codelists defer to the definition product, while the custom
                // fields are copied from it now.
                if (dataReaderRow == null)
                {
                    _unit = DefaultUnit;

                    //get default values from definition product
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
                    // Gives the commitment an explicit null Lazy instead of leaving the field
                    // unset.
                    _readOnlyBookingSheetCommitment = new Lazy<ReadOnlyBookingSheetCommitment>(() => null);
                    // Returning inside the using block still disposes the reader row.
                    return;
                }

                // A saved row exists, so every field comes from it rather than from the definition
                // product.
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Confirmed quantity recomputed for all products in booking sheet
        /// </summary>
        internal decimal? BookingSheetUnitConfirmedQty => 
            (ConfirmedQty == null || _unit == null || BookingSheetUnitQty <= 0) 
            ? (decimal?)null 
            : ConfirmedQty * _unit.Qty / BookingSheetUnitQty;

        /// <summary>
        /// Suggested quantity recomputed for all products in booking sheet
        /// </summary>
        internal decimal? BookingSheetUnitSuggestedQty =>
            (SuggestedQty == null || _unit == null || BookingSheetUnitQty <= 0)
            ? (decimal?)null
            : SuggestedQty * _unit.Qty / BookingSheetUnitQty;


        /// <summary>
        /// Delegates to the order's validation repository, passing both the order and this product,
        /// and changes no state here.
        /// </summary>
        public BookingSheetOrderProductValidation Validate()
        {
            return _suggestedBookingSheetOrder.ValidationRepository.GetSheetOrderProductValidation(_suggestedBookingSheetOrder, this);
        }

        /// <summary>
        /// Called only from the constructor, while the reader row is still open.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            string unitName = dataReaderRow.GetStringValue("PackagingUnitName", true);

            // The package is looked up by name only when both the product and the name are
            // present; otherwise the unit stays null.
            _unit = (this.Product != null && unitName != null)
                ? this.Product.GetPackage(unitName)
                : null;

            // A stored quantity is discarded when its unit did not resolve. For example, a row
            // holding 12 with an unresolvable unit loads as null. Writing the backing field skips
            // the setter's recalculations.
            _suggestedQty = (_unit == null)
                ? (decimal?)null
                : dataReaderRow.GetDecimalValue("SuggestedQty");

            // Assigned through the internal setter, so the change comparison runs on it.
            SuggestedRebate = dataReaderRow.GetDecimalValue("SuggestedDiscountValue");


            // The keys are read eagerly while the row is open, and the lambdas below capture only
            // these locals. The deferred codelist lookups can therefore run after the reader is
            // disposed.
            int? codelist1Key = dataReaderRow.GetIntValue("Codelist1");
            int? codelist2Key = dataReaderRow.GetIntValue("Codelist2");
            int? codelist3Key = dataReaderRow.GetIntValue("Codelist3");
            int? codelist4Key = dataReaderRow.GetIntValue("Codelist4");
            int? codelist5Key = dataReaderRow.GetIntValue("Codelist5");
            int? codelist6Key = dataReaderRow.GetIntValue("Codelist6");

            // A null key gives a null codelist item, and a present key is looked up in the
            // matching BookingSheetProductAssignment codelist on first read.
            InternalCodelist1Value = new Lazy<CodelistItem>(() => codelist1Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist1, codelist1Key.Value) : null);
            InternalCodelist2Value = new Lazy<CodelistItem>(() => codelist2Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist2, codelist2Key.Value) : null);
            InternalCodelist3Value = new Lazy<CodelistItem>(() => codelist3Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist3, codelist3Key.Value) : null);
            InternalCodelist4Value = new Lazy<CodelistItem>(() => codelist4Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist4, codelist4Key.Value) : null);
            InternalCodelist5Value = new Lazy<CodelistItem>(() => codelist5Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist5, codelist5Key.Value) : null);
            InternalCodelist6Value = new Lazy<CodelistItem>(() => codelist6Key.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist6, codelist6Key.Value) : null);
            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            DecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            IntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
            TextField = dataReaderRow.GetStringValue("TextField", true);
            TextField2 = dataReaderRow.GetStringValue("TextField2", true);

            // Null here when the left join found no commitment, which makes the lazy commitment
            // null.
            var commitmentInternalId = dataReaderRow.GetIntValue("CommitmentId");
            SetReadOnlyBookingSheetCommitment(commitmentInternalId);
        }
    }
}
