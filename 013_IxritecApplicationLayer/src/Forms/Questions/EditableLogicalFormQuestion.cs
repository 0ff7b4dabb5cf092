/*
 * Wraps a business-layer yes/no question whose answer is a nullable bool. Reads pass straight
 * through. Writes are scheduled on the custom task scheduler and followed by revalidation of the
 * owning form answer.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class EditableLogicalFormQuestion : EditableFormQuestion
    {
        private readonly LogicalFormQuestion _logicalFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableLogicalFormQuestion(LogicalFormQuestion logicalFormQuestion, EditableFormAnswer editableFormAnswer) : base(logicalFormQuestion, editableFormAnswer)
        {
            _logicalFormQuestion = logicalFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        /// <summary>
        /// Both true and false count as filled; only null means unanswered.
        /// </summary>
        public override bool IsFilled { get => _logicalFormQuestion.Answer.HasValue; }
        /// <summary>
        /// False whenever the form definition disallows historical answers, whatever value is
        /// stored.
        /// </summary>
        public override bool IsLastAnswerAvailable { get => _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer ? _logicalFormQuestion.LastAnswer.HasValue : false; }
        public bool? Answer { get => _logicalFormQuestion.Answer; }
        public bool? LastAnswer { get => _logicalFormQuestion.LastAnswer; }

        /// <summary>
        /// Null clears the answer. Revalidation starts only after the scheduled assignment has
        /// completed.
        /// </summary>
        public async Task SetAnswerAsync(bool? logicalValue)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _logicalFormQuestion.Answer = logicalValue;
            });
            await this.UpdateFailedAnswerValidationResult();
        }
        public async Task ClearAnswerAsync() => await this.SetAnswerAsync(null);
        /// <summary>
        /// A null previous answer clears the current one, because it goes through SetAnswerAsync as
        /// is.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync() => await this.SetAnswerAsync(this.LastAnswer);
        /// <summary>
        /// Synchronous copy left to the business question, without the scheduler or an explicit
        /// revalidation.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _logicalFormQuestion.CopyLastAnswer();
        }
    }
}
