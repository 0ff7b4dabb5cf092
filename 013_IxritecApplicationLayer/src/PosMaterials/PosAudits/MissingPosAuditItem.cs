/*
 * Serves as the base for audit items that were expected but not counted, so its Type is always
 * Missing. It passes the hide flag for the form answer to PosAuditItem and adds an asynchronous
 * lookup of the business-layer reason as a codelist item.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public abstract class MissingPosAuditItem : PosAuditItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem _posAuditItem;

        protected MissingPosAuditItem(Ixritec.BusinessLayer.PosMaterials.PosAudits.ReadOnlyPosAuditItem posAuditItem, bool hideFormAnswer)
            : base(posAuditItem, hideFormAnswer)
        {
            _posAuditItem = posAuditItem;
        }

        public override PosAuditItemType Type
        {
            get { return PosAuditItemType.Missing; }
        }

        /// <summary>
        /// The reason is wrapped on the scheduler, and the result is null when the business-layer
        /// item has no reason. A new wrapper is created on each call.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Codelists.CodelistItem> GetReasonAsync()
        {
            Ixritec.ApplicationLayer.Codelists.CodelistItem result = null;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    result = _posAuditItem.Reason != null ? new Ixritec.ApplicationLayer.Codelists.CodelistItem(_posAuditItem.Reason) : null;
                });
            return result;
        }
    }
}
