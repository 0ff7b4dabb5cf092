/*
 * Presents a single-photo question read-only. The answer is one file name, loaded as a blob file
 * on request. Tags come either from the question's own tag collection or from its available tags,
 * and each collection is loaded and projected into FormQuestionTag wrappers inside
 * CustomTaskScheduler.Schedule.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyPhotoFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.PhotoFormQuestion _photoFormQuestion;

        internal ReadOnlyPhotoFormQuestion(BusinessLayer.Forms.PhotoFormQuestion photoFormQuestion)
            : base(photoFormQuestion)
        {
            _photoFormQuestion = photoFormQuestion;
        }

        public override bool IsFilled

        {
            // Null and empty file names both count as unfilled.
            get { return !string.IsNullOrEmpty(_photoFormQuestion.GetAnswerFileName()); }
        }

        public async Task<BlobFile> GetAnswerAsync()
        {
            // Loads by the stored file name and does not consult IsFilled first.
            return await BlobFile.LoadExistingFileAsync(_photoFormQuestion.GetAnswerFileName(), false);
        }

        public async Task<CollectionPresenter<FormQuestionTag>> GetTagsAsync()
        {
            List<FormQuestionTag> tags = new List<FormQuestionTag>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var tagsCollection = _photoFormQuestion.GetTagsCollection();
                // The tag collection is loaded before Select projects it, and both steps run on
                // the scheduler.
                tagsCollection.LoadItems();
                tags = tagsCollection.Select(bl => new FormQuestionTag(bl)).ToList();
            });

            // Wraps whichever list the scheduled work assigned, or the initial empty list.
            return new CollectionPresenter<FormQuestionTag>(tags);
        }

        public async Task<CollectionPresenter<FormQuestionTag>> GetAvailableTagsAsync()
        {
            List<FormQuestionTag> tags = new List<FormQuestionTag>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var tagsCollection = _photoFormQuestion.AvailableTagsCollection;
                tagsCollection.LoadItems();
                tags = tagsCollection.Select(bl => new FormQuestionTag(bl)).ToList();
            });

            return new CollectionPresenter<FormQuestionTag>(tags);
        }
    }
}
