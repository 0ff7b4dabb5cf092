/*
 * Adds the pickup reason to the shared movement item wrapper. The reason is read like the codelist
 * values: inside an awaited scheduled callback, wrapped in a new CodelistItem, or null when no
 * reason is set.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public abstract class PosMaterialPickupMovementItem : PosMaterialMovementItem
    {
        /// <summary>
        /// Kept with the pickup item type because the base field is private and only this type
        /// exposes Reason.
        /// </summary>
        private readonly Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItem _posMaterialMovementItem;

        protected PosMaterialPickupMovementItem(Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementItem posMaterialMovementItem)
            : base(posMaterialMovementItem)
        {
            _posMaterialMovementItem = posMaterialMovementItem;
        }

        public async Task<CodelistItem> GetReasonAsync()
        {
            CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_posMaterialMovementItem.Reason != null)
                {
                    codelistItem = new CodelistItem(_posMaterialMovementItem.Reason);
                }
            });

            return codelistItem;
        }
    }
}
