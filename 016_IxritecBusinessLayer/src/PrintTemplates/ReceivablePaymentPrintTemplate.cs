/*
 * Print template whose Type is always ReceivablePayment. Its internal constructor passes all six
 * loaded values unchanged to PrintTemplate, and PrintTemplateFactory creates it for that stored
 * type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
   public class ReceivablePaymentPrintTemplate : PrintTemplate
   {
      internal ReceivablePaymentPrintTemplate(int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content) : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
      {
      }

      public override PrintTemplateType Type
      {
         get { return PrintTemplateType.ReceivablePayment; }
      }
   }
}
