/*
 * Editable group question that keeps its own expanded state, starting from the business object's
 * value, and reports changes through an internal event. A group never counts as filled and never
 * offers a last answer. Attachments are loaded and wrapped inside a scheduled action and returned
 * as a collection presenter.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class GroupFormQuestion : EditableFormQuestion
    {
        /// <summary>
        /// Raised with the new expanded value after SetIsExpandedAsync has changed it.
        /// </summary>
        internal event EventHandler<bool> ExpandStateChanged;

        private readonly BusinessLayer.Forms.GroupFormQuestion _formQuestion;

        public GroupFormQuestion(BusinessLayer.Forms.GroupFormQuestion formQuestion, EditableFormAnswer editableFormAnswer) : base(formQuestion, editableFormAnswer)
        {
            _formQuestion = formQuestion;
            // Copied once here. Later changes stay in this wrapper and are not written back to the
            // business object.
            IsExpanded = _formQuestion.IsExpanded;
        }

        public string Description => _formQuestion.Description;

        public override bool IsFilled => false;

        public override bool IsLastAnswerAvailable => false;

        public bool IsExpanded { get; internal set; }

        public int VisibleChildsCount => _formQuestion.VisibleChildrenCount;

        /// <summary>
        /// Does nothing when the value is unchanged, so the event fires only on a real change. It
        /// fires after the scheduled assignment has completed.
        /// </summary>
        public async Task SetIsExpandedAsync(bool isExpanded)
        {
            if (IsExpanded != isExpanded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    IsExpanded = isExpanded;
                });

                ExpandStateChanged?.Invoke(this, IsExpanded);
            }
        }

        /// <summary>
        /// Calls LoadItems on the business attachment collection before enumerating it, then wraps
        /// each item in a new FormQuestionAttachment.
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
