using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    /// <summary>
    /// Represents editable text question.
    /// </summary>
    public class EditableTextFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.TextFormQuestion _textFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableTextFormQuestion(BusinessLayer.Forms.TextFormQuestion textFormQuestion, EditableFormAnswer editableFormAnswer) : base(textFormQuestion, editableFormAnswer)
        {
            _textFormQuestion = textFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        #region Public properties

        /// <summary>
        /// Gets value that tells whether form question has been filled
        /// </summary>
        public override bool IsFilled
        {
            // Whitespace-only text counts as unfilled, though it is stored as given.
            get { return !String.IsNullOrWhiteSpace(_textFormQuestion.Answer); }
        }

        /// <summary>
        /// Gets value value that tells whether last answer is available or even allowed to use
        /// </summary>
        public override bool IsLastAnswerAvailable
        {
            // A non-null last answer counts even when it is empty, unlike IsFilled, which also
            // rejects blank text.
            get { return _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _textFormQuestion.LastAnswer != null; }
        }

        /// <summary>
        /// Gets the answer.
        /// </summary>
        public string Answer
        {
            get { return _textFormQuestion.Answer; }
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public string LastAnswer
        {
            get { return _textFormQuestion.LastAnswer; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets answer.
        /// </summary>
        public async Task SetAnswerAsync(string text)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // Text is stored without trimming; clearing stores null.
                    _textFormQuestion.Answer = text;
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
            await SetAnswerAsync(LastAnswer);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Copies in the business layer without rerunning validation; CopyAnswerFromLastAnsweAsync
        /// does rerun it.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _textFormQuestion.CopyLastAnswer();
        }

        #endregion
    }
}
