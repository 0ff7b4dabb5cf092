/*
 * Print template for payments. It keeps no state of its own, forwards the constructor values to
 * PrintTemplate, and returns Payment as its Type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class PaymentPrintTemplate : PrintTemplate
    {
        #region Infrastructure

        internal PaymentPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
        // Fixed per class. Callers compare this value to choose the payment layout.
        get { return PrintTemplateType.Payment; }
        }

        #endregion
    }
}
