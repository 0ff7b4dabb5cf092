/*
 * Print template for the extended customer summary. It stores nothing extra, passes all
 * constructor values to PrintTemplate, and returns CustomerExtendedSummary as its fixed Type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class CustomerExtendedSummaryPrintTemplate : PrintTemplate
    {
        #region Infrastructure

        internal CustomerExtendedSummaryPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
        // A read-only constant that no setter can change.
        get { return PrintTemplateType.CustomerExtendedSummary; }
        }

        #endregion
    }
}
