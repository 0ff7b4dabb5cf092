/*
 * Presents a sales-folder assignment as an activity step backed by a SalesFolderWebLinkDocument.
 * It follows the same pattern as the file step but has no download. The document is built lazily,
 * using the current user and the highlighting period read from SalesFolderRepository. It is cached
 * in a field that the description, validity and document getters share, and disposal releases it.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.Activities
{
    [PublicAPI]
    public class ActivityStepRelatedToSalesFolderWebLink:ActivityStepRelatedToObject
    {
        private readonly ActivityStepAssignmentOfTypeSalesFolder _activityStepAssignmentOfTypeSalesFolder;
        /// <summary>
        /// Stays null until the first getter call, and is set inside the scheduled callback in
        /// LoadSalesFolderDocumentAsync.
        /// </summary>
        private SalesFolderWebLinkDocument _salesFolderWebLinkDocument;

        internal ActivityStepRelatedToSalesFolderWebLink(ActivityStepAssignmentOfTypeSalesFolder activityStepAssignmentOfTypeSalesFolder, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand,
          CustomerActivity activity)
          : base(activityStepAssignmentOfTypeSalesFolder, parentActivityStepWithCommand, activity)
        {
            _activityStepAssignmentOfTypeSalesFolder = activityStepAssignmentOfTypeSalesFolder;
        }

        public override ActivityStepType Type => ActivityStepType.RelatedToSalesFolderWebLink;

        public override async Task<string> GetDescriptionAsync()
        {
            await LoadSalesFolderDocumentAsync();
            return _salesFolderWebLinkDocument.Description;
        }

        public override async Task<DateTime?> GetValidityDateAsync()
        {
            await LoadSalesFolderDocumentAsync();
            return _salesFolderWebLinkDocument.ValidTill;
        }

        public override async Task<bool> MarkAsCompletedAsync()
        {
            await MarkAsCompletedOnBlAsync();
            // The result reflects Status after the base call, so it is false if the step did not
            // become Completed.
            return Status == ActivityStepStatus.Completed;
        }

        /// <summary>
        /// Возвращает ассоциированный с текущим этапом SalesFolderWebLinkDocument.
        /// </summary>
        public async Task<SalesFolderWebLinkDocument> GetSalesFolderWebLinkDocumentAsync()
        {
            await LoadSalesFolderDocumentAsync();
            return _salesFolderWebLinkDocument;
        }

        internal override void InternalDispose()
        {
            base.InternalDispose();
            // The null check covers a step that was disposed before the document was ever loaded.
            _salesFolderWebLinkDocument?.Dispose();
        }

        private async Task LoadSalesFolderDocumentAsync()
        {
            // The document is built once; later calls skip both the repository query and the
            // scheduling.
            if (_salesFolderWebLinkDocument == null)
            {
                var user = ApplicationSessionContext.Instance.CurrentUser;
                var salesFolderRepository = new SalesFolderRepository();
                var documentHighlightingDays = await salesFolderRepository.GetSalesFolderDocumentHighlightingPeriodInDaysAsync();
                // Reading the assignment's document and constructing the wrapper run through
                // CustomTaskScheduler, with user and period captured beforehand.
                await CustomTaskScheduler.Schedule(() =>
                {
                    var salesFolderDocument = _activityStepAssignmentOfTypeSalesFolder.SalesFolderDocument;
                    _salesFolderWebLinkDocument = new SalesFolderWebLinkDocument(user, salesFolderDocument, documentHighlightingDays);
                });
            }
        }
    }
}
