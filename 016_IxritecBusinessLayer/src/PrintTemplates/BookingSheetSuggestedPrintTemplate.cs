/*
 * Booking sheet template for the suggested variant. It shares its base class with the official
 * variant and differs only in the Type value it returns.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class BookingSheetSuggestedPrintTemplate : BookingSheetPrintTemplate
    {
        #region Infrastructure

        internal BookingSheetSuggestedPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
            // Fixed per class, because nothing is stored for Type.
            // BookingSheetOfficialPrintTemplate returns a different constant from the same base.
            get { return PrintTemplateType.BookingSheetSuggested; }
        }

        #endregion
    }
}
