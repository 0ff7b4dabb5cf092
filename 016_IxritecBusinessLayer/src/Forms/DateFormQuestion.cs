/*
 * Holds a date answer whose stored text is written as a four-digit year, month and day separated
 * by dots, with the time of day dropped. The constructor parses both the current and the previous
 * answer text with the invariant culture. Setting Answer, copying the last answer and removing the
 * answer all change _answer and AnswerData together through SetAnswer or directly, and then update
 * the temporary answer.
 */
using System;
using System.Globalization;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Represents the form question, which type is Date.
    /// </summary>
    public class DateFormQuestion : FormQuestion
    {
        /// <summary>
        /// Null means unanswered, which matches a null AnswerData.
        /// </summary>
        private DateTime? _answer;

        internal DateFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            if (AnswerData != null)
            {
                // Text that DateTime.Parse cannot read throws here while the question is being
                // built.
                _answer = DateTime.Parse(AnswerData, CultureInfo.InvariantCulture);
            }

            if (LastAnswerData != null)
            {
                LastAnswer = DateTime.Parse(LastAnswerData, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets or sets the answer of this form question.
        /// </summary>
        public DateTime? Answer
        {
            get
            {
                return _answer;
            }

            set
            {
                // Read-only questions refuse any new value, null included.
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                SetAnswer(value);

                // The order is to store the value, refresh the children if there are any,
                // recalculate dependents with events allowed, and then update the temporary
                // answer.
                if (HasChildren)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }

                RecalculateDependentQuestions(true);
                UpdateTemporaryAnswer();
            }
        }

        private void SetAnswer(DateTime? value)
        {
            _answer = value;
            // The time part is lost, so after a reload the answer holds only the date at midnight.
            AnswerData = GetAnswerDataString(_answer);
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        public DateTime? LastAnswer { get; internal set; }

        public override FormQuestionType Type
        {
            get { return FormQuestionType.Date; }
        }

        /// <summary>
        /// Copies the last answer.
        /// </summary>
        public void CopyLastAnswer()
        {
            CopyAnswerFromLastAnswer();
        }

        internal override void CopyAnswerFromLastAnswer()
        {
            if (!IsReadOnly)
            {
                if (LastAnswer.HasValue)
                {
                    // Nullable equality compares the values, so an equal date is not copied again;
                    // hidden questions are skipped as well, and the base copy always follows.
                    if (!LastAnswer.Equals(_answer) && Visible)
                    {
                        SetAnswer(LastAnswer);
                        UpdateTemporaryAnswer();
                        OnPropertyChanged(nameof(CopyAnswerFromLastAnswer));
                    }
                }
            }

            base.CopyAnswerFromLastAnswer();
        }

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            _answer = null;
            AnswerData = null;
            // Clearing the answer skips the child refresh and passes the caller's events flag
            // through.
            RecalculateDependentQuestions(allowedEventsChanged);
            UpdateTemporaryAnswer();
        }

        private string GetAnswerDataString(DateTime? answer)
        {
            // Null stays null, so an unanswered date clears AnswerData instead of storing empty
            // text.
            return answer.HasValue ? answer.Value.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) : null;
        }
    }
}
