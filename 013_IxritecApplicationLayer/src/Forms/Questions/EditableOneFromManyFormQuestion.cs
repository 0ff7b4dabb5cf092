using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    /// <summary>
    /// Represents editable one form many form question (i.e. picker out of a many categories to pick just one).
    /// </summary>
    public class EditableOneFromManyFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.OneFromManyFormQuestion _oneFromManyFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableOneFromManyFormQuestion(BusinessLayer.Forms.OneFromManyFormQuestion oneFromManyFormQuestion, EditableFormAnswer editableFormAnswer) : base(oneFromManyFormQuestion, editableFormAnswer)
        {
            _oneFromManyFormQuestion = oneFromManyFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        #region Public properties

        /// <summary>
        /// Gets value that tells whether form question has been filled.
        /// </summary>
        public override bool IsFilled
        {
            // Filled only when an option is selected; there is no other empty state.
            get { return _oneFromManyFormQuestion.Answer != null; }
        }

        /// <summary>
        /// Gets value value that tells whether last answer is available or even allowed to use.
        /// </summary>
        public override bool IsLastAnswerAvailable
        {
            get { return _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _oneFromManyFormQuestion.LastAnswer != null; }
        }

        /// <summary>
        /// Gets the answer.
        /// </summary>
        public FormQuestionOption Answer
        {
            get
            {
                // Null when nothing is selected, so callers must check for it before use.
                FormQuestionOption answer = null;
                if (_oneFromManyFormQuestion.Answer != null)
                {
                    answer = new FormQuestionOption(_oneFromManyFormQuestion.Answer);
                }
                return answer;
            }
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public FormQuestionOption LastAnswer
        {
            get
            {
                FormQuestionOption answer = null;
                if (_oneFromManyFormQuestion.LastAnswer != null)
                {
                    answer = new FormQuestionOption(_oneFromManyFormQuestion.LastAnswer);
                }
                return answer;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets all possible answer options.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<FormQuestionOption>> GetPossibleAnswerOptionsAsync()
        {
            var possibleAnswerOptions = new List<FormQuestionOption>();
            // Options are enumerated on the custom scheduler, and the list is complete once the
            // awaited call returns.
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                foreach (BusinessLayer.Forms.FormQuestionOption option in _oneFromManyFormQuestion.AnswerOptions)
                {
                    possibleAnswerOptions.Add(new FormQuestionOption(option));
                }
            });
            return new Core.Presenters.CollectionPresenter<FormQuestionOption>(possibleAnswerOptions);
        }

        /// <summary>
        /// Sets answer.
        /// </summary>
        public async Task SetAnswerAsync(FormQuestionOption questionOption)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // A null option clears the answer instead of dereferencing its business object.
                if (questionOption == null)
                {
                    _oneFromManyFormQuestion.Answer = null;                    
                } else
                {
                    _oneFromManyFormQuestion.Answer = questionOption.BlFormQuestionOption;
                }
            });
            await UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// Clears answer.
        /// </summary>
        public async Task ClearAnswerAsync()
        {
            await SetAnswerAsync(null);
        }

        /// <summary>
        /// Copy answer from last answer.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync()
        {
            // When there is no last answer, this clears the current answer instead of leaving it
            // as it was.
            await SetAnswerAsync(LastAnswer);
        }

        #endregion

        #region Internal methods

        internal void CopyAnswerFromLastAnswer()
        {
            _oneFromManyFormQuestion.CopyLastAnswer();
        }

        #endregion
    }
}
