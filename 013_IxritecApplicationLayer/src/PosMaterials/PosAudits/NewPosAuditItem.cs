/*
 * Base for audit items of the New type; unlike the Found variant, subclasses decide whether the
 * form answer is hidden.
 */
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public abstract class NewPosAuditItem : PosAuditItem
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor.
        /// </summary>
        protected NewPosAuditItem(ReadOnlyPosAuditItem posAuditItem, bool hideFormAnswer)
            : base(posAuditItem, hideFormAnswer)
        {
        }

        public override PosAuditItemType Type => PosAuditItemType.New;
    }
}
