/*
 * Base for audit items of the Found type, each built from a read-only audit item.
 */
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public abstract class FoundPosAuditItem : PosAuditItem
    {
        /// <summary>
        /// Subclasses cannot choose the second base argument, because it is fixed to false here.
        /// </summary>
        protected FoundPosAuditItem(ReadOnlyPosAuditItem posAuditItem)
            : base(posAuditItem, false)
        {
        }

        public override PosAuditItemType Type => PosAuditItemType.Found;
    }
}
