/*
 * Print template for compensation output. It adds no data of its own, forwards the constructor
 * arguments to PrintTemplate, and reports Type as Compensation.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class CompensationPrintTemplate : PrintTemplate
    {
        #region Infrastructure

        internal CompensationPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
            // Not stored: each subclass answers with its own constant, and that constant is how
            // callers tell templates apart.
            get { return PrintTemplateType.Compensation; }
        }

        #endregion
    }
}
