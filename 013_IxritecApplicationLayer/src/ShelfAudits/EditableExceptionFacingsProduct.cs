/*
 * Makes a facings exception row for a single product editable. IsReadOnly returns false.
 * SetUserActionAndSaveAsync records the chosen user action on the business-layer product against
 * the target exception the base class was built from. It then saves the user data of the
 * business-layer answer, all inside one delegate scheduled through
 * Core.AyncSupport.CustomTaskScheduler.Schedule.
 */
using System.Threading.Tasks;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class EditableExceptionFacingsProduct : ExceptionFacingsProduct
    {
        /// <summary>
        /// The answer is kept, not only passed to the base, because saving goes through its
        /// BlEditableMonitoringAnswer.
        /// </summary>
        private readonly Monitorings.EditableMonitoringAnswer _editableMonitoringAnswer;
        private readonly BusinessLayer.Monitorings.EditableMonitoringProduct _editableMonitoringProduct;
        private readonly BusinessLayer.Monitorings.FacingsMonitoringTargetException _facingsMonitoringTargetException;

        internal EditableExceptionFacingsProduct(Monitorings.EditableMonitoringAnswer editableMonitoringAnswer, BusinessLayer.Monitorings.EditableMonitoringProduct editableMonitoringProduct, BusinessLayer.Monitorings.FacingsMonitoringTargetException facingsMonitoringTargetException)
            : base(editableMonitoringAnswer, editableMonitoringProduct, facingsMonitoringTargetException)
        {
            _editableMonitoringAnswer = editableMonitoringAnswer;
            _editableMonitoringProduct = editableMonitoringProduct;
            _facingsMonitoringTargetException = facingsMonitoringTargetException;
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public async Task SetUserActionAndSaveAsync(Codelists.CodelistItem userAction)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // A null user action becomes a null business-layer item.
                BlCodelistItem blUserAction = userAction != null ? userAction.BlCodelistItem : null;
                _editableMonitoringProduct.SetUserAction(_facingsMonitoringTargetException, blUserAction);
                // SaveUserData runs after SetUserAction within the same delegate, so the save
                // already includes the new action.
                _editableMonitoringAnswer.BlEditableMonitoringAnswer.SaveUserData();
            });
        }
    }
}
