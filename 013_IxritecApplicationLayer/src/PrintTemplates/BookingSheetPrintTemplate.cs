/*
 * Abstract middle layer for booking sheet templates: the protected constructor lets only
 * subclasses create it, passes the business-layer template on to PrintTemplate, and exposes it
 * typed as a booking sheet template.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public abstract class BookingSheetPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.BookingSheetPrintTemplate _bookingSheetPrintTemplate;

        protected BookingSheetPrintTemplate(BusinessLayer.PrintTemplates.BookingSheetPrintTemplate
            bookingSheetPrintTemplate) : base(bookingSheetPrintTemplate)
        {
            _bookingSheetPrintTemplate = bookingSheetPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.BookingSheetPrintTemplate BlBookingSheetPrintTemplate =>
            _bookingSheetPrintTemplate;
    }
}
