/*
 * Holds one photo of a multi-photo question: the business attachment row plus the blob file loaded
 * or created for it. SetDataAsync creates a new blob only when the incoming photo differs from the
 * current one, and picks the storage object type from where the form is used. It then writes the
 * file name, upload flag and creation time into the row. Finally it asks the owning multi-photo
 * wrapper to update. Tags for the attachment are read and written through the business question on
 * the custom task scheduler.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Forms;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Core;
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class PhotoAnswerData
    {
        private MultiPhotoFormQuestion _photoFormQuestion;
        private EditableFormAnswer _editableFormAnswer;
        private readonly EditableMultiPhotoFormQuestion _editableMultiPhotoFormQuestion;

        /// <summary>
        /// Starts as a row built with three null arguments until the internal SetDataAsync replaces
        /// it.
        /// </summary>
        internal FormAnswerRowAttachment BlPhotoAnswerData { get; private set; }
        public BlobFile BlobFile { get; internal set; }
        /// <summary>
        /// Reads and writes go straight to the attachment row, so they share state with
        /// SetDataAsync.
        /// </summary>
        public bool? UploadedFromFile { get => BlPhotoAnswerData.Uploaded; internal set => BlPhotoAnswerData.Uploaded = value; }
        public DateTime? Created { get => BlPhotoAnswerData.Created; internal set => BlPhotoAnswerData.Created = value; }

        internal PhotoAnswerData(MultiPhotoFormQuestion photoFormQuestion, EditableFormAnswer editableFormAnswer, EditableMultiPhotoFormQuestion editableMultiPhotoFormQuestion)
        {
            _photoFormQuestion = photoFormQuestion;
            _editableFormAnswer = editableFormAnswer;
            _editableMultiPhotoFormQuestion = editableMultiPhotoFormQuestion;

            BlPhotoAnswerData = new FormAnswerRowAttachment(null, null, null);
        }

        /// <summary>
        /// Replaces the row wholesale and loads the existing blob named by the row's file name.
        /// </summary>
        internal async Task SetDataAsync(FormAnswerRowAttachment photoAnswerData)
        {
            BlPhotoAnswerData = photoAnswerData;
            BlobFile = await ApplicationLayer.Infrastructure.Blobs.BlobFile.LoadExistingFileAsync(photoAnswerData.FileName);
        }

        public async Task SetDataAsync(StandardizedPhoto photo, bool? uploadedFromFile, DateTime? created)
        {
            // The current blob's data is compared with the incoming photo, so an identical photo
            // does not create a new blob.
            var originalPhoto = BlobFile != null ? new StandardizedPhoto(BlobFile.Data) : null;
            // There are three cases. A new, different photo with data gets a new blob. A null or
            // empty photo clears the blob. A photo equal to the current one leaves BlobFile as it
            // is.
            if (photo != null && photo.HasData() && !photo.Equals(originalPhoto))
            {
                // Issue-related availability values store the photo as an issue file; every other
                // value stores it as a form object.
                var displayType = _photoFormQuestion.GetFormAvailableAtForFileName();
                switch (displayType)
                {
                    case FormAvailableAt.IssueTask:
                    case FormAvailableAt.IssueTaskClose:
                    case FormAvailableAt.IssueTaskItem:
                    case FormAvailableAt.IssueTaskItemClose:
                    case FormAvailableAt.IssueDeliveryItemPrepared:
                        BlobFile = await ApplicationLayer.Infrastructure.Blobs.BlobFile.CreateNewPhotoAsync(_editableFormAnswer.BlobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.IssueFile);
                        break;
                    default:
                        BlobFile = await ApplicationLayer.Infrastructure.Blobs.BlobFile.CreateNewPhotoAsync(_editableFormAnswer.BlobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.Form);
                        break;
                }
            }
            else if (photo == null || !photo.HasData())
            {
                BlobFile = null;
            }

            // The row is rewritten in all three cases. The file name becomes null when there is no
            // blob.
            BlPhotoAnswerData.FileName = BlobFile?.Name;
            BlPhotoAnswerData.Uploaded = uploadedFromFile;
            BlPhotoAnswerData.Created = created;
            // The owning multi-photo question is notified only after the row holds the new values.
            await _editableMultiPhotoFormQuestion.UpdatePhotoAsync();
        }

        public async Task<CollectionPresenter<FormQuestionTag>> GetTagsAsync()
        {
            CollectionPresenter<FormQuestionTag> result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Tags are looked up for this attachment row, so they follow whichever row the
                // internal SetDataAsync set.
                var collection = _photoFormQuestion.GetTagsForAttachmentCollection(this.BlPhotoAnswerData);
                result = new CollectionPresenter<FormQuestionTag>(collection.Select(bl => new FormQuestionTag(bl)).ToList());
            });
            return result;
        }

        public async Task SetTagsAsync(List<FormQuestionTag> tags)
        {
            await ApplicationLayer.Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // tags must not be null, because Select is applied to it inside the scheduled
                // work.
                _photoFormQuestion.SetTagsForAttachment(this.BlPhotoAnswerData, tags.Select(al => al.formQuestionTagBl).ToList());
            });
        }
    }
}
