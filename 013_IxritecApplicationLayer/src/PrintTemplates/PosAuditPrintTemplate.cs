/*
 * Wraps a business-layer POS audit print template for the application layer, handing it to
 * PrintTemplate and keeping a typed reference that internal code reads via
 * BlPosAuditPrintTemplate.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class PosAuditPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.PosAuditPrintTemplate _posAuditPrintTemplate;

        internal PosAuditPrintTemplate(BusinessLayer.PrintTemplates.PosAuditPrintTemplate posAuditPrintTemplate) : base(
            posAuditPrintTemplate)
        {
            _posAuditPrintTemplate = posAuditPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.PosAuditPrintTemplate BlPosAuditPrintTemplate => _posAuditPrintTemplate;
    }
}
