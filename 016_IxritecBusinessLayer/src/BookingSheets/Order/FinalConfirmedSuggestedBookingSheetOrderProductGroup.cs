/*
 * Builds a booking sheet order's product group together with its totals. The constructor sums
 * suggested and final rebates and totals over the group's order rows. When that query returns a
 * row, it also computes summed quantities in booking sheet units by loading the group's products
 * twice, once filtered to confirmed and once to suggested. The product collection exposed publicly
 * and the rebate definitions are separate objects, created lazily on first access.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    /// <summary>
    /// Represents a booking sheet product group containing suggested and confirmed 
    /// products in case of final confirmed suggested booking sheet order.
    /// </summary>
    public class FinalConfirmedSuggestedBookingSheetOrderProductGroup : BookingSheetProductGroup
    {
        #region Private fields

        /// <summary>
        /// Without a group by clause, the aggregate returns one row, whose sums are null when the
        /// group has no order rows in this order.
        /// </summary>
        private const string ProductGroupStatement =
            @"
         select sum(BookingSheetOrderRow.BSOR_SuggestedDiscountValue) as SuggestedRebate,
                sum(BookingSheetOrderRow.BSOR_FinalDiscountValue) as FinalRebate,
                sum(BookingSheetOrderRow.BSOR_SuggestedTotal) as SuggestedValue,
                sum(BookingSheetOrderRow.BSOR_FinalTotal) as FinalValue
           from BookingSheetOrderRow
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGrouptId";

        private readonly BookingSheetOrder _finalConfirmedSuggestedBookingSheetOrder;
        private readonly Lazy<FinalConfirmedSuggestedBookingSheetOrderProductCollection> _finalConfirmedSuggestedBookingSheetOrderProductCollection;
        private readonly Lazy<ReadOnlyRebateDefinitionCollection> _rebateDefinitions;

        #endregion

        #region Creation and destruction

        /// <summary>
        /// The order field must be set before the query block, because the two SetSum methods pass
        /// it to the collections they build.
        /// </summary>
        internal FinalConfirmedSuggestedBookingSheetOrderProductGroup(int bookingSheeProductGroupInternalId, BookingSheetOrder finalConfirmedSuggestedBookingSheetOrder)
            : base(bookingSheeProductGroupInternalId)
        {
            _finalConfirmedSuggestedBookingSheetOrder = finalConfirmedSuggestedBookingSheetOrder;
            // Get booking sheet order values.
            using (DbDataReaderRow dataReaderRow =
                DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    FinalConfirmedSuggestedBookingSheetOrderProductGroup.ProductGroupStatement,
                    true,
                    new DbIntParameter("bookingSheetOrderId", _finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId),
                    new DbIntParameter("productGrouptId", bookingSheeProductGroupInternalId)))
            {
                if (dataReaderRow != null)
                {
                    // Each call loads a complete product collection, and every product in it runs
                    // its own single-row query. This makes construction cost grow with the number
                    // of products in the group.
                    SetSumConfirmedQty();
                    SetSumSuggestedQty();
                    SuggestedRebate = dataReaderRow.GetDecimalValue("SuggestedRebate");
                    ConfirmedRebate = dataReaderRow.GetDecimalValue("FinalRebate");
                    SuggestedValue = dataReaderRow.GetDecimalValue("SuggestedValue");
                    ConfirmedValue = dataReaderRow.GetDecimalValue("FinalValue");
                }
            }

            // Separate from the filtered collections used for the sums, and created only when
            // FinalConfirmedSuggestedBookingSheetOrderProducts is first read.
            _finalConfirmedSuggestedBookingSheetOrderProductCollection = new Lazy<FinalConfirmedSuggestedBookingSheetOrderProductCollection>(() =>
                    new FinalConfirmedSuggestedBookingSheetOrderProductCollection(this, _finalConfirmedSuggestedBookingSheetOrder));
            
            _rebateDefinitions = new Lazy<ReadOnlyRebateDefinitionCollection>(() => new ReadOnlyRebateDefinitionCollection(this, finalConfirmedSuggestedBookingSheetOrder));
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Value of discount.
        /// </summary>
        public decimal? SuggestedRebate { get; private set; }

        /// <summary>
        /// Value of discount.
        /// </summary>
        public decimal? ConfirmedRebate { get; private set; }

        /// <summary>
        /// Value of suggested order.
        /// </summary>
        public decimal? SuggestedValue { get; private set; }

        /// <summary>
        /// Value of final confirmed suggested order.
        /// </summary>
        public decimal? ConfirmedValue { get; private set; }

        public override RebateDefinitionCollection RebateDefinitions => _rebateDefinitions.Value;

        /// <summary>
        /// Final confirmed suggested booking sheet order products.
        /// </summary>
        public FinalConfirmedSuggestedBookingSheetOrderProductCollection FinalConfirmedSuggestedBookingSheetOrderProducts => _finalConfirmedSuggestedBookingSheetOrderProductCollection.Value;

        /// <summary>
        /// Null when no product passes the confirmed filter or when the group query returned no
        /// row.
        /// </summary>
        internal decimal? SumConfirmedQty { get; private set; }

        internal decimal? SumSuggestedQty { get; private set; }

        #endregion

        #region Private methods

        /// <summary>
        /// Uses a fresh collection loaded with the confirmed filter. LoadItems fills the filter
        /// parameters from the order's customer, user and sales team. LINQ Sum over nullable
        /// decimals skips nulls, so products with 6, null and 4 give 10, and products that are all
        /// null give 0. An empty collection gives null instead of 0.
        /// </summary>
        private void SetSumConfirmedQty()
        {
            FinalConfirmedSuggestedBookingSheetOrderProductCollection finalConfirmedSuggestedBookingSheetOrderProductCollection =
                    new FinalConfirmedSuggestedBookingSheetOrderProductCollection(this, _finalConfirmedSuggestedBookingSheetOrder);
            FinalBookingSheetOrderProductCollectionFilterBuilder filter = new FinalBookingSheetOrderProductCollectionFilterBuilder();
            filter.FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);
            finalConfirmedSuggestedBookingSheetOrderProductCollection.LoadItems(filter);
            SumConfirmedQty = finalConfirmedSuggestedBookingSheetOrderProductCollection.Count <= 0
                    ? (decimal?)null
                    : finalConfirmedSuggestedBookingSheetOrderProductCollection.Sum(x => x.BookingSheetUnitConfirmedQty);
        }

        /// <summary>
        /// Mirrors SetSumConfirmedQty but uses the suggested filter and the per-product suggested
        /// quantities in booking sheet units.
        /// </summary>
        private void SetSumSuggestedQty()
        {
            FinalConfirmedSuggestedBookingSheetOrderProductCollection finalConfirmedSuggestedBookingSheetOrderProductCollection =
                    new FinalConfirmedSuggestedBookingSheetOrderProductCollection(this, _finalConfirmedSuggestedBookingSheetOrder);
            FinalBookingSheetOrderProductCollectionFilterBuilder filter = new FinalBookingSheetOrderProductCollectionFilterBuilder();
            filter.FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Suggested);
            finalConfirmedSuggestedBookingSheetOrderProductCollection.LoadItems(filter);
            SumSuggestedQty = finalConfirmedSuggestedBookingSheetOrderProductCollection.Count <= 0
                    ? (decimal?)null
                    : finalConfirmedSuggestedBookingSheetOrderProductCollection.Sum(x => x.BookingSheetUnitSuggestedQty);
        }

        #endregion
    }
}
