/*
 * Booking sheet template for the official variant. It forwards all data to
 * BookingSheetPrintTemplate and reports Type as BookingSheetOfficial.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
   public class BookingSheetOfficialPrintTemplate : BookingSheetPrintTemplate
   {
      #region Infrastructure

      internal BookingSheetOfficialPrintTemplate(
         int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
         : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
      {
      }

      #endregion
      #region Public properties

      public override PrintTemplateType Type
      {
         // The constant is fixed per class. A check against the BookingSheetPrintTemplate base
         // type covers this template and the suggested one.
         get { return PrintTemplateType.BookingSheetOfficial; }
      }

      #endregion
   }
}
