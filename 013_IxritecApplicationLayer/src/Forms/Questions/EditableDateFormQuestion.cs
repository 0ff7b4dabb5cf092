/*
 * Wraps a business-layer date question. The nullable date is passed through for reading. Writes go
 * onto the custom task scheduler and are followed by revalidation of the owning form answer.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Forms;
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class EditableDateFormQuestion : EditableFormQuestion
    {
        private readonly DateFormQuestion _dateFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableDateFormQuestion(DateFormQuestion dateFormQuestion, EditableFormAnswer editableFormAnswer) : base(dateFormQuestion, editableFormAnswer)
        {
            _dateFormQuestion = dateFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        public override bool IsFilled { get => _dateFormQuestion.Answer.HasValue; }
        /// <summary>
        /// Yields false whenever the form definition disallows historical answers, even if a
        /// previous date is stored.
        /// </summary>
        public override bool IsLastAnswerAvailable { get => _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer ? _dateFormQuestion.LastAnswer.HasValue : false; }
        public DateTime? Answer { get => _dateFormQuestion.Answer; }
        public DateTime? LastAnswer { get => _dateFormQuestion.LastAnswer; }

        /// <summary>
        /// Any nullable date is accepted; null clears the answer and makes IsFilled false.
        /// Revalidation waits for the scheduled write to finish.
        /// </summary>
        public async Task SetAnswerAsync(DateTime? date)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _dateFormQuestion.Answer = date;
            });
            await UpdateFailedAnswerValidationResult();
        }

        public async Task ClearAnswerAsync() => await SetAnswerAsync(null);
        /// <summary>
        /// A null previous date clears the current answer, since it goes through SetAnswerAsync
        /// unchanged.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync() => await SetAnswerAsync(this.LastAnswer);
        /// <summary>
        /// Delegates to the business question synchronously, with no scheduling or explicit
        /// revalidation here.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _dateFormQuestion.CopyLastAnswer();
        }
    }
}
