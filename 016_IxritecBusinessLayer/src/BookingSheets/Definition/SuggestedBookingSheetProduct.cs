/*
 * Booking sheet product subtype with no members of its own; it forwards group and product id.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class SuggestedBookingSheetProduct : BookingSheetProduct
    {
        /// <summary>
        /// Internal, so only this assembly can construct one.
        /// </summary>
        internal SuggestedBookingSheetProduct(BookingSheetProductGroup bookingSheetProductGroup, int productId)
            : base(bookingSheetProductGroup, productId)
        {
        }
    }
}
