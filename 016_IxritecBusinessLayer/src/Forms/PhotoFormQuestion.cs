/*
 * Stores a photo question's answer as a file name in AnswerData, with the upload flag and creation
 * date passed in when it is set. Two tag sets are reached lazily. The available tags come from
 * TaggableFormQuestion. The tags on this answer come from a collection that is rebuilt whenever
 * the answer's internal or temporary id changes.
 */
namespace Ixritec.BusinessLayer.Forms
{
    using System;
    using System.Collections.Generic;

    public class PhotoFormQuestion : TaggableFormQuestion
    {
        /// <summary>
        /// Kept because the lazy factory in InitializeTags runs after the constructor and still
        /// needs the id.
        /// </summary>
        private int _formQuestionInternalId;
        private Lazy<FormQuestionTagsCollection> _tagsCollection;

        internal PhotoFormQuestion(int formQuestionInternalId, 
                                   Forms.FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            _formQuestionInternalId = formQuestionInternalId;
            InitializeTags();
        }

        public string GetAnswerFileName()
        {
            return AnswerData;
        }

        /// <summary>
        /// Throws on a read-only question. Otherwise the upload flag and date are stored before the
        /// file name, then child questions are refreshed, dependents recalculated and the temporary
        /// answer saved.
        /// </summary>
        public void SetAnswerFileName(string fileName, bool? photoUploaded, DateTime? photoCreated)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }
            PhotoUploaded = photoUploaded;
            PhotoCreationDate = photoCreated;
            AnswerData = fileName;
            if (HasChildren)
            {
                FormQuestionRepository.RefreshChildrens(this);
            }
            RecalculateDependentQuestions(true);
            UpdateTemporaryAnswer();
        }

        public override FormQuestionType Type
        {
            get { return FormQuestionType.Photo; }
        }

        public FormAvailableAt GetFormAvailableAtForFileName()
        {
            return FormAvailableAtToDbValueConverter.Convert(_formAvailableAt);
        }

        public FormQuestionTagsCollection GetTagsCollection()
        {
            return _tagsCollection.Value;
        }

        /// <summary>
        /// A null upload flag counts as not uploaded.
        /// </summary>
        public bool IsPhotoUploaded
        {
            get { return PhotoUploaded.HasValue ? PhotoUploaded.Value : false; }
        }

        public void SetTags(IEnumerable<FormQuestionTag> tags)
        {
            this.UpdateTemporaryAnswerTags(tags);
        }      

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            AnswerData = null;
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }

        /// <summary>
        /// Both id changes replace the lazy collection. The next GetTagsCollection then builds a
        /// new one from the current Answer instead of returning tags loaded under the old id.
        /// </summary>
        internal void AnswerInternalIdWasChanged()
        {
            InitializeTags();
        }

        internal void AnswerTemporaryIdWasChanged()
        {
            InitializeTags();
        }

        private void InitializeTags()
        {
            _tagsCollection = new Lazy<FormQuestionTagsCollection>(() => new FormQuestionTagsCollection(_formQuestionInternalId, Answer));
        }
    }
}
