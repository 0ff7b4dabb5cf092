/*
 * Wraps a business-layer final confirmed/suggested order product group and exposes its products
 * and totals to the application layer. Create loads the group's product collection once unfiltered
 * to decide whether the group is virtual (exactly one product), then reloads it under the chosen
 * filter type and sums the filtered products' quantities converted to the group unit.
 * GetProductsAsync later repeats the filtered load on the custom scheduler and wraps freshly built
 * products in a presenter. Both paths share the collection field, which LoadItems reads and
 * reloads in place.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using BLFinalConfirmedSuggestedBookingSheetOrderProductGroup = Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProductGroup;
using BLFinalConfirmedSuggestedBookingSheetOrderProductCollection = Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProductCollection;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Application layer of FinalConfirmedSuggestedBookingSheetOrderProductGroup
    /// </summary>
    public class FinalConfirmedSuggestedBookingSheetOrderProductGroup : BookingSheetProductGroup
    {
        private readonly BLFinalConfirmedSuggestedBookingSheetOrderProductGroup _finalConfirmedSuggestedBookingSheetOrderProductGroup;
        private readonly BookingSheetDefinition _bookingSheetDefinition;
        private readonly SuggestedBookingSheetOrderProductGroupFilterType _suggestedBookingSheetOrderProductGroupFilterType;
        /// <summary>
        /// Assigned in Create and again on every GetProductsAsync call; LoadItems does nothing
        /// while it is null.
        /// </summary>
        private BLFinalConfirmedSuggestedBookingSheetOrderProductCollection _finalConfirmedSuggestedBookingSheetOrderProductCollection;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="finalConfirmedSuggestedBookingSheetOrderProductGroup"></param>
        /// <param name="bookingSheetDefinition"></param>
        /// <param name="commonGroupIdentificator"></param>
        /// <param name="suggestedBookingSheetOrderProductGroupFilterType"></param>
        /// <param name="isVirtual"></param>
        private FinalConfirmedSuggestedBookingSheetOrderProductGroup(
            BLFinalConfirmedSuggestedBookingSheetOrderProductGroup finalConfirmedSuggestedBookingSheetOrderProductGroup, BookingSheetDefinition bookingSheetDefinition, string commonGroupIdentificator,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType, bool isVirtual)
            : base(finalConfirmedSuggestedBookingSheetOrderProductGroup, commonGroupIdentificator, isVirtual)
        {
            // The filter type is kept so that GetProductsAsync applies the same filter that Create
            // used for the totals.
            _suggestedBookingSheetOrderProductGroupFilterType = suggestedBookingSheetOrderProductGroupFilterType;

            _finalConfirmedSuggestedBookingSheetOrderProductGroup = finalConfirmedSuggestedBookingSheetOrderProductGroup;
            _bookingSheetDefinition = bookingSheetDefinition;
        }

        #region Properties

        /// <summary>
        /// Suggested Qty
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal SuggestedQty { get; private set; }

        /// <summary>
        /// Suggested rabate
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SuggestedRebate => _finalConfirmedSuggestedBookingSheetOrderProductGroup.SuggestedRebate.GetValueOrDefault();

        /// <summary>
        /// Confirmed Qty
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal ConfirmedQty { get; private set; }

        /// <summary>
        /// Confirmed rabate
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ConfirmedRebate => _finalConfirmedSuggestedBookingSheetOrderProductGroup.ConfirmedRebate.GetValueOrDefault();

        /// <summary>
        /// Suggested value
        /// </summary>
        public decimal? SuggestedValue => _finalConfirmedSuggestedBookingSheetOrderProductGroup.SuggestedValue;

        /// <summary>
        /// Confirmed value
        /// </summary>
        public decimal? ConfirmedValue => _finalConfirmedSuggestedBookingSheetOrderProductGroup.ConfirmedValue;

        #endregion

        #region Method

        /// <summary>
        /// Get collection of FinalConfirmedSuggestedBookingSheetOrderProduct
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProduct>> GetProductsAsync()
        {
            // Starts empty only so the variable is assigned before the scheduled lambda replaces
            // it with the built list.
            var finalBookingSheetOrderProducts = new System.Collections.Generic.List<FinalConfirmedSuggestedBookingSheetOrderProduct>();
            // The body runs through CustomTaskScheduler because Create on the product is marked as
            // needing scheduler invocation.
            await CustomTaskScheduler.Schedule(() =>
            {
                // Re-reads the collection from the business-layer group on each call, so the
                // filter below is applied to whatever that property returns now.
                _finalConfirmedSuggestedBookingSheetOrderProductCollection = _finalConfirmedSuggestedBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts;
                LoadItems(_suggestedBookingSheetOrderProductGroupFilterType);
                // Each call creates new product instances, passing the group's Unit as the group
                // unit the products convert their quantities into.
                finalBookingSheetOrderProducts =
                    _finalConfirmedSuggestedBookingSheetOrderProductCollection.Select(
                        (finalBookingSheetOrderProduct) =>
                            FinalConfirmedSuggestedBookingSheetOrderProduct.Create(finalBookingSheetOrderProduct, _bookingSheetDefinition, _finalConfirmedSuggestedBookingSheetOrderProductGroup.Unit))
                        .ToList();
            });

            return new CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProduct>(finalBookingSheetOrderProducts);
        }

        /// <summary>
        /// Empty group?
        /// </summary>
        /// <returns></returns>
        internal override bool IsEmpty()
        {
            // The group reports itself as non-empty regardless of how many products it holds.
            return false;
        }

        /// <summary>
        /// Create instance of editable booking sheet product group within applicaiton layer from BL layer
        /// </summary>
        /// <param name="finalBookingSheetOrderProductGroup">BL Editable Booking Sheet Product Group</param>
        /// <param name="bookingSheetDefinition">Booking Sheet Definition</param>
        /// <param name="commonGroupIdentificator">Common Group Identificator</param>
        /// <param name="suggestedBookingSheetOrderProductGroupFilterType">Filter type</param>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        internal static FinalConfirmedSuggestedBookingSheetOrderProductGroup Create(BLFinalConfirmedSuggestedBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup,
            BookingSheetDefinition bookingSheetDefinition, string commonGroupIdentificator,
            SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType)
        {
            // This first load is unfiltered, so the count below reflects every product in the
            // group and not just the confirmed or suggested ones.
            finalBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
            // A group with exactly one product is marked virtual; zero or two or more products
            // give a non-virtual group.
            var isVirtual = finalBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts.Count() == 1;
            // The object initializer sets the collection field before LoadItems runs, since
            // LoadItems returns early on a null collection.
            var applicationLayerBookingSheetProductGroup = new FinalConfirmedSuggestedBookingSheetOrderProductGroup(finalBookingSheetOrderProductGroup,
                bookingSheetDefinition, commonGroupIdentificator, suggestedBookingSheetOrderProductGroupFilterType, isVirtual)
            {
                _finalConfirmedSuggestedBookingSheetOrderProductCollection = finalBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts
            };

            // Reloads the same collection with the filter, so RecalculateQuantities sums only the
            // products that pass it.
            applicationLayerBookingSheetProductGroup.LoadItems(suggestedBookingSheetOrderProductGroupFilterType);
            // Must follow the filtered load; calling it earlier would total the unfiltered
            // products.
            applicationLayerBookingSheetProductGroup.RecalculateQuantities(finalBookingSheetOrderProductGroup);

            return applicationLayerBookingSheetProductGroup;
        }

        private void RecalculateQuantities(BLFinalConfirmedSuggestedBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup)
        {
            // Products are built here only to reach their group-unit conversion methods; they are
            // not kept.
            var finalBookingSheetOrderProducts =
                _finalConfirmedSuggestedBookingSheetOrderProductCollection.Select(
                    (x) => FinalConfirmedSuggestedBookingSheetOrderProduct.Create(x, _bookingSheetDefinition, finalBookingSheetOrderProductGroup.Unit))
                    .ToList();

            // Each product converts its quantity when its Unit and the group package differ.
            // Example: ConfirmedQty 2 with Unit.Qty 12 and GroupPackage.Qty 6 gives 2 * 12 / 6 =
            // 4, added to the total. An empty collection gives 0.
            ConfirmedQty = finalBookingSheetOrderProducts.Sum(x => x.GetConfirmedQuantyToGroupUnit());
            // Same conversion and summing as the confirmed total, applied to each product's
            // SuggestedQty.
            SuggestedQty = finalBookingSheetOrderProducts.Sum(x => x.GetSuggestedQuantyToGroupUnit());
        }

        /// <summary>
        /// Load items based on filter type filter
        /// </summary>
        /// <param name="suggestedBookingSheetOrderProductGroupFilterType">Filter type</param>
        private void LoadItems(SuggestedBookingSheetOrderProductGroupFilterType suggestedBookingSheetOrderProductGroupFilterType)
        {
            // Guards calls made before a collection has been assigned.
            if (_finalConfirmedSuggestedBookingSheetOrderProductCollection == null) return;

            // Confirmed and Suggested each load with a filter builder and return; any other filter
            // value falls through to the unfiltered load at the end.
            switch (suggestedBookingSheetOrderProductGroupFilterType)
            {
                case SuggestedBookingSheetOrderProductGroupFilterType.Confirmed:
                    var confirmedFilterBuilder = new BusinessLayer.BookingSheets.Order.FinalBookingSheetOrderProductCollectionFilterBuilder();
                    // Restricts the load using the Confirmed value of
                    // FilteredBookingSheetOrderProductsOnly.
                    confirmedFilterBuilder.FilterFilledBookingSheetOrderProductsOnly(BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly.Confirmed);
                    _finalConfirmedSuggestedBookingSheetOrderProductCollection.LoadItems(confirmedFilterBuilder);
                    // Returning here keeps the unfiltered LoadItems below from overwriting the
                    // filtered load.
                    return;

                case SuggestedBookingSheetOrderProductGroupFilterType.Suggested:
                    var suggestedFilterBuilder = new BusinessLayer.BookingSheets.Order.FinalBookingSheetOrderProductCollectionFilterBuilder();
                    // Restricts the load using the Suggested value of
                    // FilteredBookingSheetOrderProductsOnly.
                    suggestedFilterBuilder.FilterFilledBookingSheetOrderProductsOnly(BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly.Suggested);
                    _finalConfirmedSuggestedBookingSheetOrderProductCollection.LoadItems(suggestedFilterBuilder);
                    // Returning here keeps the unfiltered LoadItems below from overwriting the
                    // filtered load.
                    return;
            }

            // Reached for every filter type other than Confirmed and Suggested, loading all items
            // with no filter.
            _finalConfirmedSuggestedBookingSheetOrderProductCollection.LoadItems();
        }

        #endregion
    }
}
