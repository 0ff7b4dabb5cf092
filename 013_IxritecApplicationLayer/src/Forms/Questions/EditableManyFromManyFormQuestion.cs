/*
 * Wraps a business-layer multiple-choice form question so the application layer can read and
 * change its selected options. Reads turn each business option into a new FormQuestionOption and
 * return them in a CollectionPresenter. Every public change goes through SetAnswerAsync, which
 * replaces the whole selection inside a scheduled action and then refreshes the validation result.
 * Clearing and copying the last answer reuse that path, so they are validated the same way. The
 * internal copy method is the exception: it calls the business object directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    /// <summary>
    /// Represents editable many form question.
    /// </summary>
    public class EditableManyFromManyFormQuestion : EditableFormQuestion
    {
        /// <summary>
        /// Same object that is passed to the base constructor, kept under its specific type so
        /// members can use many-from-many members without casting.
        /// </summary>
        private readonly BusinessLayer.Forms.ManyFromManyFormQuestion _manyFromManyFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableManyFromManyFormQuestion(BusinessLayer.Forms.ManyFromManyFormQuestion manyFromManyFormQuestion, EditableFormAnswer editableFormAnswer) : base(manyFromManyFormQuestion, editableFormAnswer)
        {
            _manyFromManyFormQuestion = manyFromManyFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        #region Public properties

        /// <summary>
        /// Gets value that tells whether form question has been filled.
        /// </summary>
        public override bool IsFilled
        {
            // Filled means at least one option is selected, so an empty list, such as the one
            // ClearAnswerAsync stores, reads as unfilled.
            get { return _manyFromManyFormQuestion.Answer.Count > 0; }
        }

        /// <summary>
        /// Gets value value that tells whether last answer is available or even allowed to use.
        /// </summary>
        public override bool IsLastAnswerAvailable
        {
            // Both the form-level permission and a non-empty last answer are required; because of
            // the short-circuit, the last answer is not read when history is disallowed.
            get { return _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _manyFromManyFormQuestion.LastAnswer.Any(); }
        }

        /// <summary>
        /// Gets the answer.
        /// </summary>
        public Core.Presenters.CollectionPresenter<FormQuestionOption> Answer
        {
            get
            {
                // A new list of new wrappers is built on every read, so a list already returned
                // does not change when the answer is set later.
                var enabledAnswerOptions = new List<FormQuestionOption>();
                foreach (BusinessLayer.Forms.FormQuestionOption answerBl in _manyFromManyFormQuestion.Answer)
                {
                        enabledAnswerOptions.Add(new FormQuestionOption(answerBl));
                }
                return new Core.Presenters.CollectionPresenter<FormQuestionOption>(enabledAnswerOptions);
            }
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public Core.Presenters.CollectionPresenter<FormQuestionOption> LastAnswer
        {
            get
            {
                var enabledAnswerOptions = new List<FormQuestionOption>();
                foreach (BusinessLayer.Forms.FormQuestionOption answerBl in _manyFromManyFormQuestion.LastAnswer)
                {
                    enabledAnswerOptions.Add(new FormQuestionOption(answerBl));
                }
                return new Core.Presenters.CollectionPresenter<FormQuestionOption>(enabledAnswerOptions);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets all possible answer options.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<FormQuestionOption>> GetPossibleAnswerOptionsAsync()
        {
            // The list is filled inside the scheduled action and is only wrapped after the await,
            // so the caller gets the complete set of options.
            var possibleAnswerOptions = new List<FormQuestionOption>();
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                    {
                        foreach (BusinessLayer.Forms.FormQuestionOption option in _manyFromManyFormQuestion.AnswerOptions)
                        {
                            possibleAnswerOptions.Add(new FormQuestionOption(option));
                        }
                    });
            return new Core.Presenters.CollectionPresenter<FormQuestionOption>(possibleAnswerOptions);
        }

        /// <summary>
        /// Sets answer.
        /// </summary>
        public async Task SetAnswerAsync(IEnumerable<FormQuestionOption> questionOptions)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // Replaces the entire selection with the business options behind the given
                    // wrappers, keeping their input order; ToList runs inside the action.
                    _manyFromManyFormQuestion.Answer = questionOptions.Select(x => x.BlFormQuestionOption).ToList();
                });
            // Runs after the new selection is stored, so the validation result describes the new
            // answer.
            await UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// Clears answer.
        /// </summary>
        public async Task ClearAnswerAsync()
        {
            // An empty list is passed rather than null, so the answer stays a list and IsFilled
            // reads a Count of 0.
            await SetAnswerAsync(new List<FormQuestionOption>());
        }

        /// <summary>
        /// Copy answer from last answer.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync()
        {
            // The last answer is re-wrapped and passed through SetAnswerAsync, so the copy is
            // scheduled and validated like a user edit.
            await SetAnswerAsync(LastAnswer);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Unlike CopyAnswerFromLastAnsweAsync, this bypasses the scheduler and does not refresh
        /// the validation result.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _manyFromManyFormQuestion.CopyLastAnswer();
        }

        #endregion
    }
}
