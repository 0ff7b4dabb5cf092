/*
 * Presents a multi-photo question's answer read-only. Attachment file names from the business
 * object become loaded blob files, and tags are looked up for a single attachment or taken from
 * the question's available tags. Tag reads run inside CustomTaskScheduler.Schedule and fill local
 * lists, which are wrapped in a CollectionPresenter after the await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyMultiPhotoFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.MultiPhotoFormQuestion _photoFormQuestion;

        public ReadOnlyMultiPhotoFormQuestion(BusinessLayer.Forms.MultiPhotoFormQuestion formQuestion)
            : base(formQuestion)
        {
            _photoFormQuestion = formQuestion;
        }

        public override bool IsFilled

        {
            // The question counts as filled when GetAnswer yields at least one attachment.
            get { return _photoFormQuestion.GetAnswer().Any(); }
        }

        public async Task<List<BlobFile>> GetAnswerAsync()
        {
            List<BlobFile> result = new List<BlobFile>();
            // Files load one after another in answer order, and the result keeps that order. An
            // empty answer gives an empty list.
            foreach (BusinessLayer.Forms.FormAnswerRowAttachment fa in _photoFormQuestion.GetAnswer())
            {
                result.Add(await BlobFile.LoadExistingFileAsync(fa.FileName, false));
            }
            return result;
        }

        public async Task<CollectionPresenter<FormQuestionTag>> GetTagsForAnswerAsync(BlobFile blobFile)
        {
            List<FormQuestionTag> tags = new List<FormQuestionTag>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blobFiles = _photoFormQuestion.GetAnswer();
                if (blobFiles != null)
                {
                    // Attachments are matched to the blob file by exact file name, and the first
                    // match wins. When nothing matches, or the answer is null, the tag list stays
                    // empty.
                    var singleOrDefault = blobFiles.FirstOrDefault(ans => ans.FileName.Equals(blobFile.Name));
                    if (singleOrDefault != null)
                    {
                        var tagsCollection = _photoFormQuestion.GetTagsForAttachmentCollection(singleOrDefault);
                        tags = tagsCollection.Select(bl => new FormQuestionTag(bl)).ToList();
                    }
                }
            });

            // Built after the await, so it holds either the list assigned in the scheduled work or
            // the initial empty list.
            return new CollectionPresenter<FormQuestionTag>(tags);
        }

        public async Task<CollectionPresenter<FormQuestionTag>> GetAvailableTagsAsync()
        {
            List<FormQuestionTag> tags = new List<FormQuestionTag>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var tagsCollection = _photoFormQuestion.AvailableTagsCollection;
                // The available tag collection is loaded before it is projected, and both steps
                // run on the scheduler.
                tagsCollection.LoadItems();
                tags = tagsCollection.Select(bl => new FormQuestionTag(bl)).ToList();
            });

            return new CollectionPresenter<FormQuestionTag>(tags);
        }
    }
}
