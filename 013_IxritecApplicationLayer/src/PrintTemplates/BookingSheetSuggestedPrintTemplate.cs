/*
 * Wraps a business-layer suggested booking sheet template and passes it through
 * BookingSheetPrintTemplate to PrintTemplate. The field here and the one in
 * BookingSheetPrintTemplate hold the same object, so BlBookingSheetSuggestedPrintTemplate and
 * BlBookingSheetPrintTemplate return one instance.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class BookingSheetSuggestedPrintTemplate : BookingSheetPrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.BookingSheetSuggestedPrintTemplate
            _bookingSheetSuggestedPrintTemplate;

        internal BookingSheetSuggestedPrintTemplate(BusinessLayer.PrintTemplates.BookingSheetSuggestedPrintTemplate
            bookingSheetSuggestedPrintTemplate) : base(bookingSheetSuggestedPrintTemplate)
        {
            _bookingSheetSuggestedPrintTemplate = bookingSheetSuggestedPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.BookingSheetSuggestedPrintTemplate
            BlBookingSheetSuggestedPrintTemplate => _bookingSheetSuggestedPrintTemplate;
    }
}
