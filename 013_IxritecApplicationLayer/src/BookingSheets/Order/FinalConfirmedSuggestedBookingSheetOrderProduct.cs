using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Products;
using BLFinalConfirmedSuggestedBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProduct;
using BLBookingSheetOrderProduct = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Application layer class of Final Suggested Booking Sheet Product
    /// </summary>
    public class FinalConfirmedSuggestedBookingSheetOrderProduct : BookingSheetOrderProduct
    {
        /// <summary>
        /// Kept typed as the final confirmed/suggested business object so its extra fields can be
        /// read without casting; the base class sees the same instance through
        /// BlBookingSheetOrderProduct.
        /// </summary>
        private readonly BLFinalConfirmedSuggestedBookingSheetOrderProduct _finalConfirmedSuggestedBookingSheetOrderProduct;
        private BudgetData _budgetData;

        /// <summary>
        /// Create final BLFinalConfirmedSuggestedBookingSheetOrderProduct from base BLBookingSheetOrderProduct of type DataIntegrationBookingSheetOrderProduct
        /// </summary>
        /// <param name="bookingSheetProduct">final BLBookingSheetOrderProduct</param>
        /// <param name="bookingSheetDefinition">Booking sheet definition</param>
        /// <param name="groupUnit">Unit</param>
        public FinalConfirmedSuggestedBookingSheetOrderProduct(BLFinalConfirmedSuggestedBookingSheetOrderProduct bookingSheetProduct,
            BookingSheetDefinition bookingSheetDefinition, string groupUnit)
            : base(bookingSheetProduct, bookingSheetDefinition, groupUnit)
        {
            // Assigned after the base constructor has run, so anything the base constructor does
            // cannot reach the fields of this class through this reference.
            _finalConfirmedSuggestedBookingSheetOrderProduct = bookingSheetProduct;
        }

        #region Properties

        /// <summary>
        /// Suggested Qty
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal SuggestedQty => _finalConfirmedSuggestedBookingSheetOrderProduct.SuggestedQty.GetValueOrDefault();

        /// <summary>
        /// Confirmed Qty
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal ConfirmedQty => _finalConfirmedSuggestedBookingSheetOrderProduct.ConfirmedQty.GetValueOrDefault();

        /// <summary>
        /// Confirmed rebate
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ConfirmedRebate => _finalConfirmedSuggestedBookingSheetOrderProduct.ConfirmedRebate.GetValueOrDefault();

        /// <summary>
        /// Suggested rebate
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate => _finalConfirmedSuggestedBookingSheetOrderProduct.SuggestedRebate.GetValueOrDefault();

        /// <summary>
        /// Suggested value
        /// </summary>
        public decimal? SuggestedValue => BlBookingSheetOrderProduct.SuggestedValue;

        /// <summary>
        /// Booking sheet type
        /// </summary>
        public override BookingSheetType BookingSheetType => BookingSheetType.FinalConfirmedSuggested;

        /// <summary>
        /// Loaded when 7. field is codelist 1
        /// </summary>
        public CodelistItem Codelist1Value { get; private set; }

        /// <summary>
        /// Loaded when 8. field is codelist 2
        /// </summary>
        public CodelistItem Codelist2Value { get; private set; }

        /// <summary>
        /// Loaded when 9. field is codelist 3
        /// </summary>
        public CodelistItem Codelist3Value { get; private set; }

        /// <summary>
        /// Loaded when 10. field is codelist 4
        /// </summary>
        public CodelistItem Codelist4Value { get; private set; }

        /// <summary>
        /// Loaded when 11. field is codelist 5
        /// </summary>
        public CodelistItem Codelist5Value { get; private set; }

        /// <summary>
        /// Loaded when 12. field is codelist 6
        /// </summary>
        public CodelistItem Codelist6Value { get; private set; }

        /// <summary>
        /// Loaded when 15. field is decimal field
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _finalConfirmedSuggestedBookingSheetOrderProduct.DecimalField;

        /// <summary>
        /// Loaded when 16. field is decimal field
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2 => _finalConfirmedSuggestedBookingSheetOrderProduct.DecimalField2;

        /// <summary>
        /// Loaded when 23. field is unit
        /// </summary>
        public ProductPackage Unit { get; private set; }

        /// <summary>
        /// Loaded when 26. field is paid date
        /// </summary>
        public DateTime? PaidDate => _finalConfirmedSuggestedBookingSheetOrderProduct.PaidDate;

        /// <summary>
        /// Loaded when 33. field is text field
        /// </summary>
        public string TextField => _finalConfirmedSuggestedBookingSheetOrderProduct.TextField;

        /// <summary>
        /// Loaded when 34. field is integer field
        /// </summary>
        public int? IntegerField => _finalConfirmedSuggestedBookingSheetOrderProduct.IntegerField;

        /// <summary>
        /// Loaded when 35. field is text field2
        /// </summary>
        public string TextField2 => _finalConfirmedSuggestedBookingSheetOrderProduct.TextField2;

        /// <summary>
        /// Loaded when 36. field is integer field
        /// </summary>
        public int? IntegerField2 => _finalConfirmedSuggestedBookingSheetOrderProduct.IntegerField2;

        /// <summary>
        /// FinalBookingSheetOrderProduct from BL layer
        /// </summary>
        internal override BLBookingSheetOrderProduct BlBookingSheetOrderProduct => _finalConfirmedSuggestedBookingSheetOrderProduct;

        /// <summary>
        /// Budget
        /// </summary>
        public async Task<BudgetData> GetBudgetDataAsync()
        {
            // The budget is cached after the first successful load; when the business object has
            // no budget the field stays null, so every call schedules the check again and returns
            // null.
            if (_budgetData == null)
            {
                // Reading the business object must run on the custom scheduler, the same rule that
                // marks Create with SchedulerInvocationRequired.
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalConfirmedSuggestedBookingSheetOrderProduct.Budget != null)
                    {
                        _budgetData = BudgetData.Create(_finalConfirmedSuggestedBookingSheetOrderProduct.Budget);
                    }
                });
            }

            return _budgetData;
        }

        #endregion

        #region MyRegion
        /// <summary>
        /// Get suggested quantity converted to group unit
        /// </summary>
        /// <returns>SuggesterQty in groud Unit</returns>
        internal decimal GetSuggestedQuantyToGroupUnit()
        {
            // With no unit, no group package, or the same package on both sides, the quantity is
            // already in group units and is returned unchanged.
            var result = SuggestedQty;
            // Packages are compared by internal id rather than by reference, because each product
            // builds its own ProductPackage wrapper.
            if (Unit != null && GroupPackage != null &&
                Unit.BlProductPackage.ProductPackageInternalId != GroupPackage.BlProductPackage.ProductPackageInternalId)
            {
                // Converts through the package sizes. Example: 6 units of a 12-piece package in a
                // 24-piece group give 6 * 12 / 24 = 3. A group package with Qty 0 throws
                // DivideByZeroException.
                result = SuggestedQty * Unit.Qty / GroupPackage.Qty;
            }

            return result;
        }

        /// <summary>
        /// Get confirmed quantity converted to group unit
        /// </summary>
        /// <returns>ConfirmedQuantyToGroupUnit in groud Unit</returns>
        internal decimal GetConfirmedQuantyToGroupUnit()
        {
            // Uses the same conversion rule as the suggested quantity, so the confirmed and
            // suggested totals of a group stay comparable.
            var result = ConfirmedQty;
            if (Unit != null && GroupPackage != null &&
                Unit.BlProductPackage.ProductPackageInternalId != GroupPackage.BlProductPackage.ProductPackageInternalId)
            {
                // Example: 10 confirmed in a 5-piece unit with a 50-piece group package gives 10 *
                // 5 / 50 = 1.
                result = ConfirmedQty * Unit.Qty / GroupPackage.Qty;
            }

            return result;
        }

        /// <summary>
        /// Create new FinalConfirmedSuggestedBookingSheetOrderProduct in Application layer from BL layer FinalConfirmedSuggestedBookingSheetOrderProduct
        /// </summary>
        /// <param name="finalBookingSheetOrderProduct"></param>
        /// <param name="bookingSheetDefinition"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        internal static FinalConfirmedSuggestedBookingSheetOrderProduct Create(BLFinalConfirmedSuggestedBookingSheetOrderProduct finalBookingSheetOrderProduct,
            BookingSheetDefinition bookingSheetDefinition, string unit)
        {
            var applicationLayerBookingSheetOrderProduct = new FinalConfirmedSuggestedBookingSheetOrderProduct(finalBookingSheetOrderProduct, bookingSheetDefinition, unit);
            // Base properties are set up first; the final properties are added on top of them
            // afterwards.
            applicationLayerBookingSheetOrderProduct.InitBaseProperties();
            applicationLayerBookingSheetOrderProduct.InitFinalProperties();

            return applicationLayerBookingSheetOrderProduct;
        }

        /// <summary>
        /// Init/extend to FinalBookingSheetOrderProducts properties
        /// </summary>
        private void InitFinalProperties()
        {
            // Each codelist value, and Unit below, is wrapped only when the business object holds
            // one, and is left null otherwise. Unit must be set before the group-unit conversions
            // are used, because a null Unit skips the conversion.
            Codelist1Value = _finalConfirmedSuggestedBookingSheetOrderProduct.Codelist1Value != null ? new CodelistItem(_finalConfirmedSuggestedBookingSheetOrderProduct.Codelist1Value) : null;
            Codelist2Value = _finalConfirmedSuggestedBookingSheetOrderProduct.Codelist2Value != null ? new CodelistItem(_finalConfirmedSuggestedBookingSheetOrderProduct.Codelist2Value) : null;
            Codelist3Value = _finalConfirmedSuggestedBookingSheetOrderProduct.Codelist3Value != null ? new CodelistItem(_finalConfirmedSuggestedBookingSheetOrderProduct.Codelist3Value) : null;
            Codelist4Value = _finalConfirmedSuggestedBookingSheetOrderProduct.Codelist4Value != null ? new CodelistItem(_finalConfirmedSuggestedBookingSheetOrderProduct.Codelist4Value) : null;
            Codelist5Value = _finalConfirmedSuggestedBookingSheetOrderProduct.Codelist5Value != null ? new CodelistItem(_finalConfirmedSuggestedBookingSheetOrderProduct.Codelist5Value) : null;
            Codelist6Value = _finalConfirmedSuggestedBookingSheetOrderProduct.Codelist6Value != null ? new CodelistItem(_finalConfirmedSuggestedBookingSheetOrderProduct.Codelist6Value) : null;
            Unit = _finalConfirmedSuggestedBookingSheetOrderProduct.Unit != null ? new ProductPackage(_finalConfirmedSuggestedBookingSheetOrderProduct.Unit) : null;
        }

        #endregion
    }
}
