using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    /// <summary>
    /// Represents editable multi-photo question.
    /// </summary>
    public class EditableMultiPhotoFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.MultiPhotoFormQuestion _photoFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableMultiPhotoFormQuestion(BusinessLayer.Forms.MultiPhotoFormQuestion photoFormQuestion, EditableFormAnswer editableFormAnswer) : base(photoFormQuestion, editableFormAnswer)
        {
            _photoFormQuestion = photoFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        #region Public properties

        /// <summary>
        /// Gets value that tells whether form question has been filled.
        /// </summary>
        public override bool IsFilled
        {
            // Filled as soon as at least one photo entry exists in the answer.
            get { return _photoFormQuestion.GetAnswer().Any(); }
        }

        /// <summary>
        /// Gets value value that tells whether last answer is available or even allowed to use.
        /// </summary>
        public override bool IsLastAnswerAvailable
        {
            // Photos are never reused from a previous answer, whatever the form definition allows.
            get { return false; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns answer data of the current photo question.
        /// </summary>
        public async Task<List<PhotoAnswerData>> GetAnswerAsync()
        {
            var result = new List<PhotoAnswerData>();

            var answers = _photoFormQuestion.GetAnswer();
            foreach (var data in answers)
            {
                // Each entry gets its own wrapper that keeps a reference to this question, so the
                // entry can act on the question that owns it.
                var photoAnswer = new PhotoAnswerData(_photoFormQuestion, _editableFormAnswer, this);
                await photoAnswer.SetDataAsync(data);
                result.Add(photoAnswer);
            }

            return result;
        }

        /// <summary>
        /// Adds new photo answer.
        /// </summary>
        public async Task<PhotoAnswerData> AddPhotoAsync(Core.StandardizedPhoto photo, bool? uploadedFromFile, DateTime? created)
        {
            // The photo data is prepared before the answer list is read, so the new entry is
            // appended to the answers as they stand after that preparation.
            var photoData = new PhotoAnswerData(_photoFormQuestion, _editableFormAnswer, this);
            await photoData.SetDataAsync(photo, uploadedFromFile, created);
            var currentAnswer = _photoFormQuestion.GetAnswer().ToList();
            currentAnswer.Add(photoData.BlPhotoAnswerData);

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                _photoFormQuestion.SetAnswer(currentAnswer);
            });

            await UpdateFailedAnswerValidationResult();
            return photoData;
        }

        /// <summary>
        /// Removes photo answer.
        /// </summary>
        public async Task RemovePhoto(PhotoAnswerData photoAnswerData)
        {
            var currentAnswer = _photoFormQuestion.GetAnswer().ToList();
            // Entries are matched against the business object held by the wrapper; if it is not in
            // the list, the answer is written back unchanged.
            currentAnswer.Remove(photoAnswerData.BlPhotoAnswerData);

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                _photoFormQuestion.SetAnswer(currentAnswer);
            });

            await UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// Updates photo answer.
        /// Unlike in photo question this multiple-photo question's set answer method does not replace photos with unique blob file name. 
        /// Thus when you replace a photo in single-photo question - you just set answer and it will result in different unique blob name and will upload a new photo. 
        /// But in multiple-photo question the old photo will remain in the answer until you remove it or add a new photo. 
        /// You can not just set another photo as an answer. This is a sign that photo was updated not added as new photo. 
        /// Instead you need to remove the old one from the question and add a new one. 
        /// </summary>
        public async Task UpdatePhotoAsync()
        {
            // Writes the same entries back unchanged, so the business layer and validation see a
            // change to an existing photo without adding a new one.
            var currentAnswer = _photoFormQuestion.GetAnswer().ToList();
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                _photoFormQuestion.SetAnswer(currentAnswer);
            });

            await UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// Gets available tags i.e. those tags which can be picked.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<FormQuestionTag>> GetAvailableTagsAsync()
        {
            // Assigned inside the scheduled work; the awaited call has completed before the
            // presenter is built.
            var result = (List<FormQuestionTag>)null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var blTagsCollection = _photoFormQuestion.AvailableTagsCollection;
                // Items must be loaded before they are enumerated.
                blTagsCollection.LoadItems();
                result = blTagsCollection.Select(bl => new FormQuestionTag(bl)).ToList();
            });

            return new Core.Presenters.CollectionPresenter<FormQuestionTag>(result);
        }


        /// <summary>
        /// Clears answer i.e. marks it unanswered.
        /// </summary>
        public async Task ClearAnswerAsync()
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Null rather than an empty list marks the question unanswered.
                _photoFormQuestion.SetAnswer(null);
            });

            await UpdateFailedAnswerValidationResult();
        }

        #endregion
    }
}
