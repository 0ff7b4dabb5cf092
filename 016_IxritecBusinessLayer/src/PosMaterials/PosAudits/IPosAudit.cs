/*
 * Pos audit contract exposing a read-only flag and a nullable detail id.
 */
namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public interface IPosAudit
    {
        bool IsReadOnly { get; }
        int? PosDetailInternalId { get; }
    }
}
