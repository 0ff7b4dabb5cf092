/*
 * Audit scope: full or partial, FullAudit being 0.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum EditablePosMaterialAuditType
	{
		FullAudit,
		PartialAudit
	}
}
