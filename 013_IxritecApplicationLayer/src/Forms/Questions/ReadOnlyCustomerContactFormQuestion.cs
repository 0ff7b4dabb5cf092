/*
 * Read-only view of a customer contact question. Answer builds a new CustomerContact on each read,
 * passing null as its second argument. It returns null when no contact is stored, and IsFilled
 * tests the same business answer.
 */
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyCustomerContactFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.CustomerContactFormQuestion _customerContactFormQuestion;

        internal ReadOnlyCustomerContactFormQuestion(BusinessLayer.Forms.CustomerContactFormQuestion customerContactFormQuestion)
            : base(customerContactFormQuestion)
        {
            _customerContactFormQuestion = customerContactFormQuestion;
        }

        public override bool IsFilled => _customerContactFormQuestion.Answer != null;

        public CustomerContact Answer
        {
            get
            {
                CustomerContact answer = null;
                if (_customerContactFormQuestion.Answer != null)
                    answer = new CustomerContact(_customerContactFormQuestion.Answer, null);
                return answer;
            }
        }
    }
}
