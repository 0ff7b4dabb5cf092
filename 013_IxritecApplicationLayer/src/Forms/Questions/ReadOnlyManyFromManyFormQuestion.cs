/*
 * Read-only view of a multiple-choice question. It exposes both the chosen options and all
 * possible options as collection presenters of FormQuestionOption wrappers.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyManyFromManyFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.ManyFromManyFormQuestion _manyFromManyFormQuestion;

        internal ReadOnlyManyFromManyFormQuestion(BusinessLayer.Forms.ManyFromManyFormQuestion manyFromManyFormQuestion) : base(manyFromManyFormQuestion)
        {
            _manyFromManyFormQuestion = manyFromManyFormQuestion;
        }

        /// <summary>
        /// Filled once at least one option is chosen. An empty selection counts as unanswered.
        /// </summary>
        public override bool IsFilled => _manyFromManyFormQuestion.Answer.Count > 0;

        /// <summary>
        /// Builds a new list and presenter on every read, synchronously, unlike the
        /// possible-options getter.
        /// </summary>
        public CollectionPresenter<FormQuestionOption> Answer
        {
            get
            {
                var answerPresenters = new System.Collections.Generic.List<FormQuestionOption>();

                foreach (var answer in _manyFromManyFormQuestion.Answer)
                {
                    answerPresenters.Add(new FormQuestionOption(answer));
                }

                return new CollectionPresenter<FormQuestionOption>(answerPresenters);
            }
        }

        /// <summary>
        /// The list is filled inside the scheduled action and wrapped in a presenter only after
        /// that action completes.
        /// </summary>
        public async Task<CollectionPresenter<FormQuestionOption>> GetPossibleAnswerOptionsAsync()
        {
            var possibleAnswerOptions = new System.Collections.Generic.List<FormQuestionOption>();
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var item in _manyFromManyFormQuestion.AnswerOptions)
                {
                    possibleAnswerOptions.Add(new FormQuestionOption(item));
                }
            });
            return new CollectionPresenter<FormQuestionOption>(possibleAnswerOptions);
        }
    }
}
