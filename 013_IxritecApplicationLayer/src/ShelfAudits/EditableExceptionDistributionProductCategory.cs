/*
 * Makes a distribution exception row for a product category editable. IsReadOnly is overridden to
 * return false. SetUserActionAsync converts the chosen application-layer codelist item to its
 * business-layer item and records it on the business-layer product category, against the same
 * target exception the base class was built from. The work runs in a delegate passed to
 * Core.AyncSupport.CustomTaskScheduler.Schedule, and the returned task is awaited.
 */
using System.Threading.Tasks;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class EditableExceptionDistributionProductCategory : ExceptionDistributionProductCategory
    {
        /// <summary>
        /// The business-layer objects are kept here because the base class holds only
        /// application-layer wrappers, and SetUserAction needs the originals.
        /// </summary>
        private readonly BusinessLayer.Monitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
        private readonly BusinessLayer.Monitorings.DistributionMonitoringTargetException _distributionMonitoringTargetException;

        internal EditableExceptionDistributionProductCategory(Monitorings.EditableMonitoringAnswer editableMonitoringAnswer, BusinessLayer.Monitorings.EditableMonitoringProductCategory editableMonitoringProductCategory, BusinessLayer.Monitorings.DistributionMonitoringTargetException distributionMonitoringTargetException)
            : base(editableMonitoringAnswer, editableMonitoringProductCategory, distributionMonitoringTargetException)
        {
            _distributionMonitoringTargetException = distributionMonitoringTargetException;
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
                // A null user action is forwarded as a null business-layer item instead of being
                // dereferenced. No SaveUserData call follows, unlike in
                // EditableExceptionFacingsProduct.
                BlCodelistItem blUserAction = userAction != null ? userAction.BlCodelistItem : null;
                _editableMonitoringProductCategory.SetUserAction(_distributionMonitoringTargetException, blUserAction);
            });
        }
    }
}
