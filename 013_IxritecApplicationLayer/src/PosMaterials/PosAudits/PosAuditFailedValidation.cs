/*
 * Sole audit-level failure: some POS materials are not audited.
 */
namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	public enum PosAuditFailedValidation
	{
		OneOrMorePosMaterialsAreNotAudited,
	}
}
