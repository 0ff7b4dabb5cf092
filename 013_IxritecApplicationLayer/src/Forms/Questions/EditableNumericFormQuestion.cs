using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    /// <summary>
    /// Represents editable numeric question.
    /// </summary>
    public class EditableNumericFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.NumericFormQuestion _numericFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableNumericFormQuestion(BusinessLayer.Forms.NumericFormQuestion numericFormQuestion, EditableFormAnswer editableFormAnswer) : base(numericFormQuestion, editableFormAnswer)
        {
            _numericFormQuestion = numericFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        #region Public properties

        /// <summary>
        /// Gets value that tells whether form question has been filled.
        /// </summary>
        public override bool IsFilled
        {
            get { return _numericFormQuestion.Answer.HasValue; }
        }

        /// <summary>
        /// Gets value value that tells whether last answer is available or even allowed to use.
        /// </summary>
        public override bool IsLastAnswerAvailable
        {
            get 
            {
                // The historical-answer setting decides first; a stored last answer is used only
                // when the form allows it.
                if (_editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer)
                    return _numericFormQuestion.LastAnswer.HasValue;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets the answer.
        /// </summary>
        public decimal? Answer
        {
            get { return _numericFormQuestion.Answer; }
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public decimal? LastAnswer
        {
            get { return _numericFormQuestion.LastAnswer; }
        }

        /// <summary>
        /// Gets the number of digits.
        /// </summary>
        public int NumberOfDigits
        {
            get { return _numericFormQuestion.NumberOfDigits; }
        }

        /// <summary>
        /// Gets the number of decimal places.
        /// </summary>
        public int NumberOfDecimalPlaces
        {
            get { return _numericFormQuestion.NumberOfDecimalPlaces; }
        }

        /// <summary>
        /// Gets the allowed ranges.
        /// </summary>
        public IEnumerable<Infrastructure.Range<decimal>> AllowedRanges
        {
            // Each range is copied into a new range object, so callers cannot change the business
            // question's ranges through this list.
            get { return new Core.Presenters.CollectionPresenter<Infrastructure.Range<decimal>>(_numericFormQuestion.AllowedRanges.Select(x => new Infrastructure.Range<decimal>(x)).ToList());  }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets answer.
        /// </summary>
        public async Task SetAnswerAsync(decimal? number)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // The value is stored as given; checks against digits, decimal places and
                    // allowed ranges happen in the validation that follows.
                    _numericFormQuestion.Answer = number;
                });
            await UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// Clears answer.
        /// </summary>
        public async Task ClearAnswerAsync()
        {
            // Null, not zero, means unanswered: zero still counts as filled, because HasValue is
            // true.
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

        internal void CopyAnswerFromLastAnswer()
        {
            _numericFormQuestion.CopyLastAnswer();
        }

        #endregion
    }
}
