/*
 * Exposes a single-photo form question whose stored answer is a blob file name held by the
 * business object. SetAnswerAsync loads the current blob and compares it with the incoming photo.
 * It uploads a new high-definition blob only when the photo differs, picking the hash object type
 * from where the form is available. It then stores the new name, or null, together with source
 * flag and creation date, and refreshes validation. Tags are read and replaced separately from the
 * photo, and ClearAnswerAsync clears the photo first and the tags second. History is never offered
 * for this question type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    /// <summary>
    /// Represents editable photo question.
    /// </summary>
    public class EditablePhotoFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.PhotoFormQuestion _photoFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditablePhotoFormQuestion(BusinessLayer.Forms.PhotoFormQuestion photoFormQuestion, EditableFormAnswer editableFormAnswer) : base(photoFormQuestion, editableFormAnswer)
        {
            _photoFormQuestion = photoFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        #region Public properties

        /// <summary>
        /// Gets value that tells whether form question has been filled
        /// </summary>
        public override bool IsFilled
        {
            // Filled depends only on a non-empty stored file name; whether the upload finished is
            // reported separately by IsPhotoUploaded.
            get { return !String.IsNullOrEmpty(_photoFormQuestion.GetAnswerFileName()); }
        }

        /// <summary>
        /// Gets value value that tells whether last answer is available or even allowed to use
        /// </summary>
        public override bool IsLastAnswerAvailable
        {
            // Last answers are never offered here, whatever the form definition allows.
            get { return false; }
        }

        #endregion

        #region Public methods

       /// <summary>
        /// Gets answer image.
        /// </summary>
        public async Task<Infrastructure.Blobs.BlobFile> GetAnswerAsync()
        {
            // Loads the blob named by the stored answer; SetAnswerAsync treats a null result as no
            // existing photo.
            return await Infrastructure.Blobs.BlobFile.LoadExistingFileAsync(_photoFormQuestion.GetAnswerFileName());
        }

        /// <summary>
        /// Sets answer image.
        /// </summary>
        /// <param name="photo">StandardizedPhoto</param>
        /// <param name="uploadedFromFile">Value indicating whether provided photo was uploaded from file.</param>
        /// <param name="created">Date of photo creation which can be explicitly set if photo is uploaded from file</param>
        public async Task SetAnswerAsync(Core.StandardizedPhoto photo, bool? uploadedFromFile, DateTime? created)
        {
            // The current photo is loaded so that resubmitting an identical photo can be detected
            // and no new blob is created.
            var photoBlobFile = await GetAnswerAsync();
            var existingPhoto = photoBlobFile != null ? new Core.StandardizedPhoto(photoBlobFile.Data) : null;

            // Three cases: a photo with data that differs from the existing one is uploaded; a
            // null or empty photo clears the answer; otherwise the photo is unchanged and the
            // method returns early.
            if (photo != null && photo.HasData() && (!photo.Equals(existingPhoto)))
            {
                // The place where the form is available decides which hash object type the
                // uploaded blob gets.
                var resource = _photoFormQuestion.GetFormAvailableAtForFileName();
                switch (resource)
                {
                    // These five locations store the photo as a vehicle photo; every other value
                    // falls to the default and is stored as a form answer photo.
                    case BusinessLayer.Forms.FormAvailableAt.Vin:
                    case BusinessLayer.Forms.FormAvailableAt.Delivery:
                    case BusinessLayer.Forms.FormAvailableAt.TestDrive:
                    case BusinessLayer.Forms.FormAvailableAt.Service:
                    case BusinessLayer.Forms.FormAvailableAt.Peepho:
                        photoBlobFile = await Infrastructure.Blobs.BlobFile.CreateNewPhotoAsync
                            (_editableFormAnswer.BlobUploader, photo, Core.StandardizedPhotoResizingType.HighDefinition,
                            objectType: NetworkStorageHashing.NetworkStorageHash.ObjectType.VehiclePhoto);
                        break;
                    default:
                        photoBlobFile = await Infrastructure.Blobs.BlobFile.CreateNewPhotoAsync
                       (_editableFormAnswer.BlobUploader, photo, Core.StandardizedPhotoResizingType.HighDefinition,
                       objectType: NetworkStorageHashing.NetworkStorageHash.ObjectType.FormAnswerPhoto);
                        break;
                }
                
            }
            else if (photo == null || !photo.HasData())
            {
                // With a null blob, the null-conditional below stores a null file name, which
                // makes IsFilled false.
                photoBlobFile = null;
            }
            else
            {
                // Returning here also skips storing uploadedFromFile and created, so new values
                // passed with an unchanged photo are not saved, and validation is not refreshed.
                return;
            }

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // File name, source flag and creation date are written together in one scheduled
                // action.
                _photoFormQuestion.SetAnswerFileName(photoBlobFile?.Name, uploadedFromFile, created);
            });
            await UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// Clears answer.
        /// </summary>
        public async Task ClearAnswerAsync()
        {
            // The photo is cleared before the tags, and the method completes only after both have
            // finished.
            await SetAnswerAsync(null, null, null);
            await SetTagsAsync(new List<FormQuestionTag>());
        }

        /// <summary>
        /// Gets available tags i.e. those tags which can be picked.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<FormQuestionTag>> GetAvailableTagsAsync()
        {
            var result = new List<FormQuestionTag>();

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var blTagsCollection = _photoFormQuestion.AvailableTagsCollection;
                // Items are loaded explicitly before Select enumerates the collection.
                blTagsCollection.LoadItems();
                result = blTagsCollection.Select(bl => new FormQuestionTag(bl)).ToList();
            });

            return new Core.Presenters.CollectionPresenter<FormQuestionTag>(result);
        }

        /// <summary>
        /// Gets tags assigned to the question.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<FormQuestionTag>> GetTagsAsync()
        {
            var result = new List<FormQuestionTag>();

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Same load-then-project pattern as GetAvailableTagsAsync, but over the tags
                // already assigned to this question.
                var blTagsCollection = _photoFormQuestion.GetTagsCollection();
                blTagsCollection.LoadItems();
                result = blTagsCollection.Select(bl => new FormQuestionTag(bl)).ToList();
            });

            return new Core.Presenters.CollectionPresenter<FormQuestionTag>(result);
        }

        /// <summary>
        /// Replaces tags assigned to the question.
        /// </summary>
        public async Task SetTagsAsync(List<FormQuestionTag> tags)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Replaces the whole tag set, so an empty list removes every tag; unlike setting
                // the photo, this does not refresh the validation result.
                _photoFormQuestion.SetTags(tags.Select(t => t.formQuestionTagBl));
            });
        }

        /// <summary>
        /// Gets value that tells whether photo has been uploaded
        /// </summary>
        public bool IsPhotoUploaded
        {
            get { return _photoFormQuestion.IsPhotoUploaded; }
        }

        /// <summary>
        /// Internal only; exposes the creation date stored with the answer.
        /// </summary>
        internal DateTime? PhotoCreationDate
        {
            get { return _photoFormQuestion.PhotoCreationDate; }
        }

        #endregion
    }
}
