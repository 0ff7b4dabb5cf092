/*
 * Carries the read-only POS audit to preview, which is set by the public constructor and exposed
 * unchanged.
 */
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class PreviewPosAuditNeededEventArgs
    {
        private readonly PosAudit _readonlyPosAuditToPreview;

        public PreviewPosAuditNeededEventArgs(PosAudit readonlyPosAuditToPreview)
        {
            _readonlyPosAuditToPreview = readonlyPosAuditToPreview;
        }

        public PosAudit PosAuditToPreview
        {
            get { return _readonlyPosAuditToPreview; }
        }
    }
}
