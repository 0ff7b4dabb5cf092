/*
 * Makes an out-of-stock exception row for a product category editable. IsReadOnly returns false,
 * and SetUserActionAsync records a user action on the business-layer category for the target
 * exception supplied at construction. The call runs inside a delegate awaited through
 * Core.AyncSupport.CustomTaskScheduler.Schedule and does not save the answer.
 */
using System.Threading.Tasks;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class EditableExceptionOutOfStockProductCategory : ExceptionOutOfStockProductCategory
    {
        /// <summary>
        /// These fields hold the business-layer originals that SetUserAction needs. The base class
        /// keeps only wrappers.
        /// </summary>
        private readonly BusinessLayer.Monitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
        private readonly BusinessLayer.Monitorings.OutOfStockMonitoringTargetException _outOfStockMonitoringTargetException;

        internal EditableExceptionOutOfStockProductCategory(Monitorings.EditableMonitoringAnswer editableMonitoringAnswer, BusinessLayer.Monitorings.EditableMonitoringProductCategory editableMonitoringProductCategory, BusinessLayer.Monitorings.OutOfStockMonitoringTargetException outOfStockMonitoringTargetException)
            : base(editableMonitoringAnswer, editableMonitoringProductCategory, outOfStockMonitoringTargetException)
        {
            _outOfStockMonitoringTargetException = outOfStockMonitoringTargetException;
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
                // Passing null forwards null instead of throwing.
                BlCodelistItem blUserAction = userAction != null ? userAction.BlCodelistItem : null;
                _editableMonitoringProductCategory.SetUserAction(_outOfStockMonitoringTargetException, blUserAction);
            });
        }
    }
}
