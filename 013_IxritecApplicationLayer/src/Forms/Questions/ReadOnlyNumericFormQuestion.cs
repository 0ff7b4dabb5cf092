/*
 * Exposes a numeric question's answer read-only as a nullable decimal. Only null counts as
 * unfilled, so an answer of zero counts as filled.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyNumericFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.NumericFormQuestion _numericFormQuestion;

        internal ReadOnlyNumericFormQuestion(BusinessLayer.Forms.NumericFormQuestion numericFormQuestion)
            : base(numericFormQuestion)
        {
            _numericFormQuestion = numericFormQuestion;
        }

        public override bool IsFilled
        {
            get { return _numericFormQuestion.Answer != null; }
        }
        public decimal? Answer
        {
            get
            {
                // Passes the business value through unchanged, null included.
                return _numericFormQuestion.Answer;
            }
        }
    }
}
