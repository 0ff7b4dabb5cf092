/*
 * Abstract middle layer for the booking sheet templates. It adds no state and leaves Type
 * abstract, so the official and suggested subclasses can be handled as one type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
   public abstract class BookingSheetPrintTemplate : PrintTemplate
   {
      #region Infrastructure

      internal BookingSheetPrintTemplate(
         int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
         : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
      {
      }

      #endregion
   }
}
