/*
 * Makes a share-of-shelf exception row for a product category editable. IsReadOnly returns false.
 * SetUserActionAsync unwraps the chosen codelist item to its business-layer item and hands it to
 * SetUserAction on the business-layer category, together with the target exception stored at
 * construction. The work runs in a delegate awaited through
 * Core.AyncSupport.CustomTaskScheduler.Schedule, and no save follows it.
 */
using System.Threading.Tasks;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class EditableExceptionShareOfShelfProductCategory : ExceptionShareOfShelfProductCategory
    {
        /// <summary>
        /// The business-layer category and exception are stored because the base class wraps them
        /// and keeps no reference to the originals.
        /// </summary>
        private readonly BusinessLayer.Monitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
        private readonly BusinessLayer.Monitorings.ShareOfShelfMonitoringTargetException _shareOfShelfMonitoringTargetExceptionn;

        internal EditableExceptionShareOfShelfProductCategory(Monitorings.EditableMonitoringAnswer editableMonitoringAnswer, BusinessLayer.Monitorings.EditableMonitoringProductCategory editableMonitoringProductCategory, BusinessLayer.Monitorings.ShareOfShelfMonitoringTargetException shareOfShelfMonitoringTargetException)
            : base(editableMonitoringAnswer, editableMonitoringProductCategory, shareOfShelfMonitoringTargetException)
        {
            _shareOfShelfMonitoringTargetExceptionn = shareOfShelfMonitoringTargetException;
            _editableMonitoringProductCategory = editableMonitoringProductCategory;
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public async Task SetUserActionAsync(Codelists.CodelistItem userAction)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // A null user action is forwarded as null.
                BlCodelistItem blUserAction = userAction != null ? userAction.BlCodelistItem : null;
                _editableMonitoringProductCategory.SetUserAction(_shareOfShelfMonitoringTargetExceptionn, blUserAction);
            });
        }
    }
}
