/*
 * Turns a business-layer booking sheet order into its application-layer counterpart. It switches
 * on the order's Type, downcasts the order to the matching business-layer subtype, and passes it
 * with the customer to that subtype's static Create. Six Type values are handled, and any other
 * value ends in NotImplementedException. The customer is handed through unchanged to every Create
 * call.
 */
using Ixritec.ApplicationLayer.BookingSheets.Order;
using BlBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder;
using BlBookingSheetType = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType;
using BlConfirmedSuggestedBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder;
using BlFinalConfirmedSuggestedBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder;
using BlFinalOfficialBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder;
using BlFinalSuggestedBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.FinalSuggestedBookingSheetOrder;
using BlOfficialBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder;
using BlSuggestedBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.SuggestedBookingSheetOrder;

namespace Ixritec.ApplicationLayer.BookingSheets
{
    class BookingSheetOrderFactory
    {
        internal BookingSheetOrder CreateBookingSheetOrder(BlBookingSheetOrder bookingSheetOrder, BusinessLayer.Customers.Customer customer)
        {
            // Each cast assumes that Type agrees with the object's runtime class. If a
            // Suggested-typed order were some other class, the cast would throw
            // InvalidCastException rather than fall through to another case.
            switch(bookingSheetOrder.Type)
            {
                case BlBookingSheetType.Suggested:
                    return SuggestedBookingSheetOrder.Create((BlSuggestedBookingSheetOrder)bookingSheetOrder, customer);

                case BlBookingSheetType.FinalSuggested:
                    return FinalSuggestedBookingSheetOrder.Create((BlFinalSuggestedBookingSheetOrder)bookingSheetOrder, customer);

                case BlBookingSheetType.ConfirmedSuggested:
                    return ConfirmedSuggestedBookingSheetOrder.Create((BlConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, customer);

                case BlBookingSheetType.FinalConfirmedSuggested:
                    return FinalConfirmedSuggestedBookingSheetOrder.Create((BlFinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, customer);

                case BlBookingSheetType.Official:
                    return OfficialBookingSheetOrder.Create((BlOfficialBookingSheetOrder)bookingSheetOrder, customer);

                case BlBookingSheetType.FinalOfficial:
                    return FinalOfficialBookingSheetOrder.Create((BlFinalOfficialBookingSheetOrder)bookingSheetOrder, customer);
            }

            // Reached only when Type matches none of the six cases above, for example a newly
            // added enum value that has no application-layer wrapper yet.
            throw new System.NotImplementedException();
        }
    }
}
