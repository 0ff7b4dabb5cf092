/*
 * Read-only view of a group question that never counts as filled and exposes its description and
 * attachments. The constructor casts the business question to GroupFormQuestion, so passing any
 * other kind throws. Attachments are loaded and wrapped inside a scheduled action, the same way
 * the editable group question does it.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyGroupFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.GroupFormQuestion _formQuestion;

        public ReadOnlyGroupFormQuestion(BusinessLayer.Forms.FormQuestion formQuestion) : base(formQuestion)
        {
            _formQuestion = (BusinessLayer.Forms.GroupFormQuestion)formQuestion;
        }

        public override bool IsFilled => false;

        public string Description => _formQuestion.Description;

        /// <summary>
        /// Loads the business attachment collection before enumerating it, wraps each item in a new
        /// FormQuestionAttachment, and returns the list in a presenter after the schedule
        /// completes.
        /// </summary>
        public async Task<CollectionPresenter<FormQuestionAttachment>> GetAttachmentCollectionAsync()
        {
            CollectionPresenter<FormQuestionAttachment> presenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var attachmentCollection = _formQuestion.Attachments;

                attachmentCollection.LoadItems();

                var attachemntPresentersList = new System.Collections.Generic.List<FormQuestionAttachment>();

                foreach (var attachmentBl in attachmentCollection)
                {
                    attachemntPresentersList.Add(new FormQuestionAttachment(attachmentBl));
                }

                presenter = new CollectionPresenter<FormQuestionAttachment>(attachemntPresentersList);
            });

            return presenter;
        }
    }
}
