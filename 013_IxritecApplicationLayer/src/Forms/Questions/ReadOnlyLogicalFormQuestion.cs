/*
 * Read-only view of a yes/no question whose answer is a nullable bool. False still counts as
 * filled; only null does not.
 */
namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyLogicalFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.LogicalFormQuestion _logicalFormQuestion;

        internal ReadOnlyLogicalFormQuestion(BusinessLayer.Forms.LogicalFormQuestion logicalFormQuestion)
            : base(logicalFormQuestion)
        {
            _logicalFormQuestion = logicalFormQuestion;
        }

        public override bool IsFilled => _logicalFormQuestion.Answer.HasValue;

        public bool? Answer => _logicalFormQuestion.Answer;
    }
}
