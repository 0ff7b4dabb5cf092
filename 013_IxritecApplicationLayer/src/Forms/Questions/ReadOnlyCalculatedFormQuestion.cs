/*
 * Read-only view of a calculated question whose answer is a string. It counts as filled whenever
 * that string is not null, so an empty string still counts.
 */
namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyCalculatedFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.CalculatedFormQuestion _calculatedFormQuestion;

        internal ReadOnlyCalculatedFormQuestion(BusinessLayer.Forms.CalculatedFormQuestion calculatedFormQuestion)
            : base(calculatedFormQuestion)
        {
            _calculatedFormQuestion = calculatedFormQuestion;
        }

        public override bool IsFilled => _calculatedFormQuestion.Answer != null;

        public string Answer => _calculatedFormQuestion.Answer;
    }
}
