/*
 * Audit-level failures: an item failed validation, or some Pos materials were not audited.
 */
namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public enum PosAuditValidationFailure
    {
        OneOrMorePosAuditItemValidationsFailed,
        OneOrMorePosMaterialsAreNotAudited
    }
}
