/*
 * Looks up finalized orders, compensations and booking sheet orders, and their items, by internal
 * id. Each of the three collections is created on first use and fully loaded on the first lookup,
 * then reused by later calls on the same instance. Child collections reached through them are
 * loaded the same way. The item getters fetch the parent first and return null when it is not
 * found. Booking sheet products are reached through their product group, with one branch for each
 * final order type.
 */
namespace Ixritec.BusinessLayer.Payments.Repository
{
    using System;
    using Ixritec.BusinessLayer.BookingSheets.Order;
    using Ixritec.BusinessLayer.Documents.Compensations;
    using Ixritec.BusinessLayer.Documents.Orders;

    internal class PaymentItemFinalObjectsRepository
    {
        /// <summary>
        /// Lazy, so an instance that serves only one kind of lookup never builds the other
        /// collections.
        /// </summary>
        private readonly Lazy<FinalOrderCollection> _finalOrderCollection;

        private readonly Lazy<BookingSheetOrderCollection> _bookingSheetOrderCollection;

        private readonly Lazy<Ixritec.BusinessLayer.Documents.Compensations.FinalCompensationCollection> _finalCompensationCollection;

        internal PaymentItemFinalObjectsRepository()
        {
            _finalOrderCollection = new Lazy<FinalOrderCollection>(() => new FinalOrderCollection());
            _bookingSheetOrderCollection = new Lazy<BookingSheetOrderCollection>(() => new BookingSheetOrderCollection(null));
            _finalCompensationCollection = new Lazy<Ixritec.BusinessLayer.Documents.Compensations.FinalCompensationCollection>(() => new Ixritec.BusinessLayer.Documents.Compensations.FinalCompensationCollection());
        }

        internal FinalOrder GetFinalOrder(int orderInternalId)
        {
            // The IsLoaded check means the full load happens once, and later lookups search the
            // collection already in memory.
            if (!_finalOrderCollection.Value.IsLoaded)
            {
                _finalOrderCollection.Value.LoadItems();
            }

            return _finalOrderCollection.Value.GetFinalOrder(orderInternalId);
        }

        /// <summary>
        /// Returns null when the order is unknown; otherwise the order's items are loaded once and
        /// searched, and whatever GetOrderItem returns is passed back.
        /// </summary>
        internal ReadOnlyOrderItem GetReadOnlyOrderItem(int orderInternalId, int orderItemInternalId)
        {
            ReadOnlyOrderItem readOnlyOrderItem = null;

            FinalOrder finalOrder = GetFinalOrder(orderInternalId);

            if (finalOrder != null)
            {
                if (!finalOrder.OrderItems.IsLoaded)
                {
                    finalOrder.OrderItems.LoadItems();
                }

                readOnlyOrderItem = finalOrder.OrderItems.GetOrderItem(orderItemInternalId);
            }

            return readOnlyOrderItem;
        }

        internal FinalCompensation GetFinalCompensation(int compensationInternalId)
        {
            if (!_finalCompensationCollection.Value.IsLoaded)
            {
                _finalCompensationCollection.Value.LoadItems();
            }

            return _finalCompensationCollection.Value.GetFinalCompensation(compensationInternalId);
        }

        /// <summary>
        /// Follows the same steps as GetReadOnlyOrderItem: null for an unknown compensation;
        /// otherwise the compensated items are loaded once and searched.
        /// </summary>
        internal ReadOnlyCompensatedItem GetReadOnlyCompensatedItem(int compensationInternalId, int compensationItemInternalId)
        {
            ReadOnlyCompensatedItem readOnlyCompensatedItem = null;

            FinalCompensation finalCompensation = GetFinalCompensation(compensationInternalId);

            if (finalCompensation != null)
            {
                if (!finalCompensation.CompensatedItems.IsLoaded)
                {
                    finalCompensation.CompensatedItems.LoadItems();
                }

                readOnlyCompensatedItem = finalCompensation.CompensatedItems.GetCompensatedItem(compensationItemInternalId);
            }

            return readOnlyCompensatedItem;
        }

        internal BookingSheetOrder GetBookingSheetOrder(int bookingSheetOrderInternalId)
        {
            if (!_bookingSheetOrderCollection.Value.IsLoaded)
            {
                _bookingSheetOrderCollection.Value.LoadItems();
            }

            return _bookingSheetOrderCollection.Value.GetBookingSheetOrder(bookingSheetOrderInternalId);
        }

        /// <summary>
        /// Returns null for an unknown order or for an order that is neither a confirmed suggested
        /// nor an official final order. For those two types, the product group collection and then
        /// that group's product collection are loaded if needed before the product lookup.
        /// </summary>
        internal BookingSheetOrderProduct GetBookingSheetOrderProduct(int bookingSheetOrderInternalId, int bookingSheetOrderProductGroupInternalId, int bookingSheetOrderProductId)
        {
            BookingSheetOrderProduct bookingSheetOrderProduct = null;

            BookingSheetOrder bookingSheetOrder = GetBookingSheetOrder(bookingSheetOrderInternalId);

            if (bookingSheetOrder != null)
            {
                // The confirmed suggested type is tested first, and the else branch runs only when
                // that test fails.
                if (bookingSheetOrder is FinalConfirmedSuggestedBookingSheetOrder)
                {
                    FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection productGroupCollection = ((FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder).ProductGroups;

                    if (!productGroupCollection.IsLoaded)
                    {
                        productGroupCollection.LoadItems();
                    }

                    FinalConfirmedSuggestedBookingSheetOrderProductCollection productCollection = productGroupCollection.GetFinalConfirmedSuggestedBookingSheetOrderProductGroup(bookingSheetOrderProductGroupInternalId).FinalConfirmedSuggestedBookingSheetOrderProducts;

                    if (!productCollection.IsLoaded)
                    {
                        productCollection.LoadItems();
                    }

                    bookingSheetOrderProduct = productCollection.GetFinalBookingSheetOrderProduct(bookingSheetOrderProductId);
                }
                else if (bookingSheetOrder is FinalOfficialBookingSheetOrder)
                {
                    FinalOfficialBookingSheetOrderProductGroupCollection productGroupCollection = ((FinalOfficialBookingSheetOrder)bookingSheetOrder).ProductGroups;

                    if (!productGroupCollection.IsLoaded)
                    {
                        productGroupCollection.LoadItems();
                    }

                    FinalOfficialBookingSheetOrderProductCollection productCollection = productGroupCollection.GetFinalBookingSheetOrderProductGroup(bookingSheetOrderProductGroupInternalId).FinalOfficialBookingSheetOrderProducts;

                    if (!productCollection.IsLoaded)
                    {
                        productCollection.LoadItems();
                    }

                    bookingSheetOrderProduct = productCollection.GetFinalBookingSheetOrderProduct(bookingSheetOrderProductId);
                }
            }

            return bookingSheetOrderProduct;
        }
    }
}
