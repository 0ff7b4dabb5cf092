/*
 * Represents one product group of a final booking sheet order and carries its totals: the summed
 * final rebate and final value of the order's rows in the group, and the summed confirmed quantity
 * in booking sheet units. The constructor runs the sum query, then SetSumConfirmedQty builds its
 * own product collection filtered to confirmed products and adds up each product's
 * BookingSheetUnitConfirmedQty. The product collection exposed through
 * FinalOfficialBookingSheetOrderProducts is a separate instance, created lazily on first access.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    using System;
    using System.Linq;
    using Definition;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;

    /// <summary>
    /// Defines the <see cref="FinalOfficialBookingSheetOrderProductGroup" />
    /// </summary>
    public class FinalOfficialBookingSheetOrderProductGroup : OfficialBookingSheetProductGroup
    {
        #region Constants

        /// <summary>
        /// Defines the ProductGroupStatement
        /// </summary>
        private const string ProductGroupStatement =
            @"
         select sum(BookingSheetOrderRow.BSOR_FinalDiscountValue) as FinalRebate,
                sum(BookingSheetOrderRow.BSOR_FinalTotal) as FinalValue
           from BookingSheetOrderRow
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGrouptId";

        #endregion

        #region Fields

        /// <summary>
        /// Defines the _finalOfficialBookingSheetOrder
        /// </summary>
        private readonly FinalOfficialBookingSheetOrder _finalOfficialBookingSheetOrder;

        /// <summary>
        /// Defines the _finalOfficialBookingSheetOrderProductCollection
        /// </summary>
        private readonly Lazy<FinalOfficialBookingSheetOrderProductCollection> _finalOfficialBookingSheetOrderProductCollection;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FinalOfficialBookingSheetOrderProductGroup"/> class.
        /// </summary>
        /// <param name="bookingSheeProductGrouptId">The bookingSheeProductGrouptId<see cref="int"/></param>
        /// <param name="finalOfficialBookingSheetOrder">The finalOfficialBookingSheetOrder<see cref="FinalOfficialBookingSheetOrder"/></param>
        internal FinalOfficialBookingSheetOrderProductGroup(int bookingSheeProductGrouptId, FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder)
            : base(bookingSheeProductGrouptId)
        {
            // Must be set before the query block, because SetSumConfirmedQty builds a collection
            // from this field.
            _finalOfficialBookingSheetOrder = finalOfficialBookingSheetOrder;
            // An aggregate with no GROUP BY returns one row even when no order rows match, with
            // null sums in that case.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ProductGroupStatement,
                true,
                new DbIntParameter("bookingSheetOrderId", _finalOfficialBookingSheetOrder.BookingSheetOrderInternalId),
                new DbIntParameter("productGrouptId", bookingSheeProductGrouptId)))
            {
                if (dataReaderRow != null)
                {
                    // Runs only after a row is returned, and each product it loads issues its own
                    // query, so building a group costs one query per confirmed product.
                    SetSumConfirmedQty();
                    // Null when the group has no order rows or all discount values are empty.
                    ConfirmedRebate = dataReaderRow.GetDecimalValue("FinalRebate");
                    ConfirmedValue = dataReaderRow.GetDecimalValue("FinalValue");
                }
            }

            // A fresh collection separate from the one used for the sum; it is created on first
            // access and not preloaded.
            _finalOfficialBookingSheetOrderProductCollection = new Lazy<FinalOfficialBookingSheetOrderProductCollection>(
                () => new FinalOfficialBookingSheetOrderProductCollection(this, _finalOfficialBookingSheetOrder));
            // Rebate definitions are created at once from this group and the order.
            RebateDefinitions = new ReadOnlyRebateDefinitionCollection(this, finalOfficialBookingSheetOrder);
        }

        public decimal? ConfirmedRebate
        {
            get;
            private set;
        }

        public decimal? ConfirmedValue
        {
            get;
            private set;
        }

        public override RebateDefinitionCollection RebateDefinitions { get; }

        public FinalOfficialBookingSheetOrderProductCollection FinalOfficialBookingSheetOrderProducts
            => _finalOfficialBookingSheetOrderProductCollection.Value;

        /// <summary>
        /// Total of BookingSheetUnitConfirmedQty over confirmed products; null when no confirmed
        /// products were loaded.
        /// </summary>
        internal decimal? SumConfirmedQty { get; private set; }

        internal FinalOfficialBookingSheetOrder FinalOfficialBookingSheetOrder
            => _finalOfficialBookingSheetOrder;

        /// <summary>
        /// The SetSumConfirmedQty
        /// </summary>
        private void SetSumConfirmedQty()
        {
            // The collection gets this group, whose unit and id decide which products are loaded
            // and how each is built.
            FinalOfficialBookingSheetOrderProductCollection collection =
                new FinalOfficialBookingSheetOrderProductCollection(this, _finalOfficialBookingSheetOrder);
            FinalBookingSheetOrderProductCollectionFilterBuilder filterBuilder =
                new FinalBookingSheetOrderProductCollectionFilterBuilder();
            // Only products with a confirmed quantity are loaded, so unconfirmed lines do not
            // enter the sum.
            filterBuilder.FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);
            collection.LoadItems(filterBuilder);

            // LINQ's Sum over decimal? skips nulls, so products whose quantity cannot be converted
            // add nothing: values 5, null and 3 give 8, and all nulls give 0, not null.
            SumConfirmedQty = collection.Count <= 0
                                  ? null
                                  : collection.Sum(x => x.BookingSheetUnitConfirmedQty);
        }
    }
}
