/*
 * Print template for the point-of-sale audit. It forwards every constructor value to PrintTemplate
 * and reports the constant PosAudit as its Type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class PosAuditPrintTemplate : PrintTemplate
    {
        #region Infrastructure

        internal PosAuditPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
            // The constant is not stored, so no instance can report a different Type.
            get { return PrintTemplateType.PosAudit; }
        }

        #endregion
    }
}
