/*
 * Wraps a business-layer official booking sheet template and passes the same object through
 * BookingSheetPrintTemplate to PrintTemplate, with each level keeping its own typed reference. The
 * constructor is internal, so only code in this assembly can create one.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class BookingSheetOfficialPrintTemplate : BookingSheetPrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.BookingSheetOfficialPrintTemplate _bookingSheetOfficialPrintTemplate;

        internal BookingSheetOfficialPrintTemplate(BusinessLayer.PrintTemplates.BookingSheetOfficialPrintTemplate
            bookingSheetOfficialPrintTemplate) : base(bookingSheetOfficialPrintTemplate)
        {
            _bookingSheetOfficialPrintTemplate = bookingSheetOfficialPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.BookingSheetOfficialPrintTemplate BlBookingSheetOfficialPrintTemplate =>
            _bookingSheetOfficialPrintTemplate;
    }
}
