/*
 * Exposes a calculated question to the application layer as read-only, with no setter. The current
 * and previous answers are passed straight through from the business-layer question. The question
 * counts as filled only when its answer text is neither null, empty nor whitespace.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class CalculatedFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.CalculatedFormQuestion _calculatedFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal CalculatedFormQuestion(BusinessLayer.Forms.CalculatedFormQuestion calculatedFormQuestion, EditableFormAnswer editableFormAnswer) : base(calculatedFormQuestion, editableFormAnswer)
        {
            _calculatedFormQuestion = calculatedFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        public override bool IsFilled { get => !string.IsNullOrWhiteSpace(_calculatedFormQuestion.Answer); }
        /// <summary>
        /// A previous answer is offered only when both the form definition allows historical
        /// answers and the business question holds a non-null last answer.
        /// </summary>
        public override bool IsLastAnswerAvailable { get => _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _calculatedFormQuestion.LastAnswer != null; }
        public string Answer { get => _calculatedFormQuestion.Answer; }
        public string LastAnswer { get => _calculatedFormQuestion.LastAnswer; }
    }
}
