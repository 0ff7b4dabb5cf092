/*
 * Read-only view of a customer question. Answer wraps the business customer in a new Customer on
 * every read and returns null when there is none. This matches IsFilled, which tests the same
 * value.
 */
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyCustomerFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.CustomerFormQuestion _customerFormQuestion;

        internal ReadOnlyCustomerFormQuestion(BusinessLayer.Forms.CustomerFormQuestion customerFormQuestion)
            : base(customerFormQuestion)
        {
            _customerFormQuestion = customerFormQuestion;
        }

        public override bool IsFilled => _customerFormQuestion.Answer != null;

        public Customer Answer
        {
            get
            {
                Customer answer = null;
                if (_customerFormQuestion.Answer != null)
                    answer = new Customer(_customerFormQuestion.Answer);

                return answer;
            }
        }
    }
}
