/*
 * Wraps a business-layer customer question for the application layer. Answer reads wrap the
 * business customer in a new application-layer customer. SetAnswerAsync stores the chosen customer
 * on the custom task scheduler and then asks the owning form answer to revalidate.
 * GetAvailableCustomersAsync loads the choosable customers, sorted by name, into a list presenter.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class EditableCustomerFormQuestion : EditableFormQuestion
    {
        private readonly CustomerFormQuestion _customerFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableCustomerFormQuestion(CustomerFormQuestion customerFormQuestion, EditableFormAnswer editableFormAnswer) : base(customerFormQuestion, editableFormAnswer)
        {
            _customerFormQuestion = customerFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        public override bool IsFilled { get => _customerFormQuestion.Answer != null; }
        /// <summary>
        /// Requires both the form definition's permission for historical answers and a stored last
        /// answer.
        /// </summary>
        public override bool IsLastAnswerAvailable { get => _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _customerFormQuestion.LastAnswer != null; }
        public ApplicationLayer.Customers.Customer Answer
        {
            get
            {
                ApplicationLayer.Customers.Customer customer = null;
                if (_customerFormQuestion.Answer != null)
                {
                    // A new wrapper is created on every read, so separate reads return different
                    // instances.
                    customer = new ApplicationLayer.Customers.Customer(_customerFormQuestion.Answer);
                }
                return customer;
            }
        }
        public ApplicationLayer.Customers.Customer LastAnswer
        {
            get
            {
                ApplicationLayer.Customers.Customer customer = null;
                if (_customerFormQuestion.LastAnswer != null)
                {
                    customer = new ApplicationLayer.Customers.Customer(_customerFormQuestion.LastAnswer);
                }
                return customer;
            }
        }

        /// <summary>
        /// Loads into a fresh customer collection on each call, unlike the contact question, which
        /// narrows by the form answer's customer. The presenter is built inside the scheduled work
        /// and returned once that work has finished.
        /// </summary>
        public async Task<CustomerListPresenter> GetAvailableCustomersAsync(string searchText)
        {
            CustomerListPresenter customerListPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var customers = new CustomerCollection();
                var sorting = new CustomerSortingBuilder();
                sorting.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);

                var filter = new CustomerCollectionFilterBuilder();
                // Blank or whitespace search text skips the fulltext filter and loads every
                // customer, sorted by name ascending.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    filter.FilterCustomersUsingFulltext(searchText);
                }
                customers.LoadItems(filter, sorting);
                customerListPresenter = new CustomerListPresenter(customers);
            });
            return customerListPresenter;
        }

        /// <summary>
        /// Null clears the answer; otherwise the business customer held by the wrapper is stored.
        /// Revalidation is awaited only after the scheduled write completes.
        /// </summary>
        public async Task SetAnswerAsync(ApplicationLayer.Customers.Customer customer)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (customer == null)
                {
                    _customerFormQuestion.Answer = null;
                }
                else
                {
                    _customerFormQuestion.Answer = customer.BlCustomer;
                }
            });

            await this.UpdateFailedAnswerValidationResult();
        }

        public async Task ClearAnswerAsync() => await this.SetAnswerAsync(null);
        /// <summary>
        /// Passes LastAnswer to SetAnswerAsync, so a missing previous answer clears the current
        /// one.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync() => await this.SetAnswerAsync(LastAnswer);
        /// <summary>
        /// Synchronous copy done by the business question, without scheduling or an explicit
        /// revalidation.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _customerFormQuestion.CopyLastAnswer();
        }
    }
}
