/*
 * A location question whose answer is one option from a list, read from the business-layer
 * question it wraps.
 */
using BlOneFromManyLocationQuestion = Ixritec.BusinessLayer.Locations.OneFromManyLocationQuestion;
namespace Ixritec.ApplicationLayer.Locations.Questions
{
    public class OneFromManyLocationQuestion : LocationQuestion
    {
        private readonly BlOneFromManyLocationQuestion _oneFromManyLocationQuestion;

        internal OneFromManyLocationQuestion(BlOneFromManyLocationQuestion oneFromManyLocationQuestion) :
            base(oneFromManyLocationQuestion)
        {
            _oneFromManyLocationQuestion = oneFromManyLocationQuestion;
        }

        /// <summary>
        /// Each read wraps the business-layer answer in a new option object, so compare answers
        /// with Equals, which matches on internal id, rather than by reference; null means
        /// unanswered.
        /// </summary>
        public OneFromManyLocationQuestionAnswerOption Answer
        {
            get
            {
                OneFromManyLocationQuestionAnswerOption answer = null;

                if (_oneFromManyLocationQuestion.Answer != null)
                {
                    answer = new OneFromManyLocationQuestionAnswerOption(_oneFromManyLocationQuestion.Answer);
                }

                return answer;
            }
        }

        public override bool HasAnswer => Answer != null;
    }
}
