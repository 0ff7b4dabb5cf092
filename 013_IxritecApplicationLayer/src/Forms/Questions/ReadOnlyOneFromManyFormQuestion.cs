/*
 * Presents a single-choice question read-only. The chosen option and every possible option are
 * wrapped as application-layer FormQuestionOption objects. The option list is built on the custom
 * task scheduler and returned as a collection presenter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyOneFromManyFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.OneFromManyFormQuestion _oneFromManyFormQuestion;
        
        internal ReadOnlyOneFromManyFormQuestion(BusinessLayer.Forms.OneFromManyFormQuestion oneFromManyFormQuestion)
            : base(oneFromManyFormQuestion)
        {
            _oneFromManyFormQuestion = oneFromManyFormQuestion;
        }

        public override bool IsFilled
        {
            get { return (_oneFromManyFormQuestion.Answer != null); }
        }
        public FormQuestionOption Answer
        {
            get
            {
                // Each read creates a new wrapper, so two reads never return the same instance.
                // The result is null when no option has been chosen, which matches IsFilled.
                FormQuestionOption result = null;
                if (_oneFromManyFormQuestion.Answer != null)
                {
                    result = new FormQuestionOption(_oneFromManyFormQuestion.Answer);
                }
                return result;
            }
        }

        public async Task<CollectionPresenter<FormQuestionOption>> GetPossibleAnswerOptionsAsync()
        {
            List<FormQuestionOption> possibleAnswerOptions = new List<FormQuestionOption>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Options are copied in the order the business object enumerates them. An empty
                // option set gives an empty presenter.
                foreach (BusinessLayer.Forms.FormQuestionOption formQuestionOption in _oneFromManyFormQuestion.AnswerOptions)
                {
                    possibleAnswerOptions.Add(new FormQuestionOption(formQuestionOption));
                }
            });

            return new CollectionPresenter<FormQuestionOption>(possibleAnswerOptions);
        }
    }
}
