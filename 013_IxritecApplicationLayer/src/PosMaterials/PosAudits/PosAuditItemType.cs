/*
 * Audit item kinds: new, missing or found.
 */
namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	public enum PosAuditItemType
	{
		New,
		Missing,
		Found,
	}
}
