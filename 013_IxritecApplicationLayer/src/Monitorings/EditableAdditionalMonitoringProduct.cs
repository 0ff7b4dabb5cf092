/*
 * Wraps a business-layer additional monitoring product so UI code can add it to or remove it from
 * a monitoring answer and learn of its state changes. The constructor subscribes to the business
 * object's StateChanged event, Dispose unsubscribes, and each change is re-raised on the UI
 * context. AddAsync and RemoveAsync run the business Add or Remove through CustomTaskScheduler,
 * then revalidate the answer hierarchy from this product upward. They also sync this product's
 * photo fragments with the import-photo presenter when photo import is allowed, and raise the
 * answer's count-changed events.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
using ValidationStatus = Ixritec.ApplicationLayer.Monitorings.Data.ValidationStatus;

namespace Ixritec.ApplicationLayer.Monitorings
{
	public class EditableAdditionalMonitoringProduct : EditableMonitoringProduct
	{
        readonly BusinessLayer.Monitorings.EditableAdditionalMonitoringProduct _editableAdditionalMonitoringProduct;
        readonly EditableMonitoringAnswer _editableMonitoringAnswer;

		public event EventHandler StateChanged;
	    public override EditableMonitoringProductType Type => EditableMonitoringProductType.Additional;

	    /// <summary>
	    /// True only while the business object's state equals Added; any other state reads as
	    /// false.
	    /// </summary>
	    public bool IsAdded => _editableAdditionalMonitoringProduct.State.Equals(AdditionalMonitoringProductState.Added);
        
        internal EditableAdditionalMonitoringProduct(BlobUploader blobUploader, BusinessLayer.Monitorings.EditableAdditionalMonitoringProduct editableAdditionalMonitoringProduct, CollectionPresenter<MonitoringQuestion> monitoringQuestions, Func<ValidationStatus, Task> updateAnswerValidationStatus, Customer customer, Campaign campaign, SalesTeam salesTeam, EditableMonitoringAnswer editableMonitoringAnswer) 
            : base(blobUploader, editableAdditionalMonitoringProduct, monitoringQuestions, updateAnswerValidationStatus, customer, campaign, salesTeam, editableMonitoringAnswer)
        {
            _editableAdditionalMonitoringProduct = editableAdditionalMonitoringProduct;
            _editableMonitoringAnswer = editableMonitoringAnswer;
            // The business object holds a reference to this wrapper through the handler until
            // Dispose removes it.
            _editableAdditionalMonitoringProduct.StateChanged += HandleOnAdditionalMonitoringProductStateChanged;
        }

	    public override void Dispose()
	    {
	        base.Dispose();
            _editableAdditionalMonitoringProduct.StateChanged -= HandleOnAdditionalMonitoringProductStateChanged;
	    }

        public async Task AddAsync()
        {
            await CustomTaskScheduler.Schedule(() => _editableAdditionalMonitoringProduct.Add());
            // The cache is cleared before the status and answered-count reads below, so those
            // reads happen after the reset.
            ClearCache();
            var validationStatus = await GetValidationStatusAsync();
            // Only a status other than IsValid is pushed to the answer here; an IsValid status
            // leaves the answer's status untouched.
            if (validationStatus != ValidationStatus.IsValid)
                await _updateAnswerValidationStatus(validationStatus);
            await _editableMonitoringAnswer.ValidateHierarchyFromProductUpward(this);
            if (await _editableMonitoringAnswer.CanImportPhotosAsync())
                (await _editableMonitoringAnswer.GetImportPhotoPresenterAsync()).RestorePhotoFragments(this);
            
            _editableMonitoringAnswer.RaiseMonitoringProductsCountChangedEvent();

            // The monitored-products event fires only if the added product already has answers.
            // With 0 answered questions, only the products-count event above is raised.
            if (await GetAnsweredQuestionCountAsync() > 0)
                _editableMonitoringAnswer.RaiseMonitoredProductsCountChangedEvent();
        }

        public async Task RemoveAsync()
        {
            // The count is read before Remove and before the cache is cleared at the end. It
            // therefore reflects the answers the product had while it was still added.
            var questionsAnswered = await GetAnsweredQuestionCountAsync();
            await CustomTaskScheduler.Schedule(() => _editableAdditionalMonitoringProduct.Remove());
            await _editableMonitoringAnswer.ValidateHierarchyFromProductUpward(this);
            // Unlike AddAsync, removal also revalidates all products of the answer.
            await _editableMonitoringAnswer.ValidateProductsAsync();

            if (await _editableMonitoringAnswer.CanImportPhotosAsync())
                await (await _editableMonitoringAnswer.GetImportPhotoPresenterAsync()).RemovePhotoFragmentsAsync(this);
            _editableMonitoringAnswer.RaiseMonitoringProductsCountChangedEvent();

            if (questionsAnswered > 0)
                _editableMonitoringAnswer.RaiseMonitoredProductsCountChangedEvent();
            ClearCache();
        }

        protected virtual void OnStateChanged()
        {
            // Copying the handler to a local keeps the delegate from turning null between the
            // check and the posted call if a subscriber detaches meanwhile.
            var stateChanged = StateChanged;
            if (stateChanged != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => stateChanged(this, EventArgs.Empty));
        }

        /// <summary>
        /// Forwards the business event, replacing the sender with this wrapper.
        /// </summary>
        void HandleOnAdditionalMonitoringProductStateChanged(object sender, EventArgs e) => OnStateChanged();
	}
}
