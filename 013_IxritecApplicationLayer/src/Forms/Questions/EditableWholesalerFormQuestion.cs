/*
 * Wraps a business-layer wholesaler question for editing and exposes its current and previous
 * answers as application-layer Customer objects, built fresh on each read. The wholesaler lookup
 * and the answer write both run inside CustomTaskScheduler.Schedule. Their results leave the
 * scheduled action through captured locals or the wrapped business object. Every async path that
 * changes the answer goes through SetAnswerAsync. That method writes the business-layer answer and
 * then awaits the base class's UpdateFailedAnswerValidationResult, so validation always follows
 * the write.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Customers;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class EditableWholesalerFormQuestion : EditableFormQuestion
    {
        private readonly BusinessLayer.Forms.WholesalerFormQuestion _wholesalerFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableWholesalerFormQuestion(BusinessLayer.Forms.WholesalerFormQuestion wholesalerFormQuestion, EditableFormAnswer editableFormAnswer)
            : base(wholesalerFormQuestion, editableFormAnswer)
        {
            _wholesalerFormQuestion = wholesalerFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        public override bool IsFilled => _wholesalerFormQuestion.Answer != null;

        /// <summary>
        /// Both conditions must hold: a stored LastAnswer is not offered unless the form definition
        /// allows historical answers.
        /// </summary>
        public override bool IsLastAnswerAvailable => _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _wholesalerFormQuestion.LastAnswer != null;

        /// <summary>
        /// A new Customer wrapper is made on every get, so two reads give distinct objects over the
        /// same business customer. The result is null when no answer is set.
        /// </summary>
        public Customer Answer
        {
            get
            {
                Customer answer = null;
                if (_wholesalerFormQuestion.Answer != null)
                    answer = new Customer(_wholesalerFormQuestion.Answer);
                return answer;
            }
        }

        public Customer LastAnswer
        {
            get
            {
                Customer answer = null;
                if (_wholesalerFormQuestion.LastAnswer != null)
                    answer = new Customer(_wholesalerFormQuestion.LastAnswer);
                return answer;
            }
        }

        /// <summary>
        /// The list is built inside the scheduled action and handed back through the captured
        /// presenter variable. Results are wholesalers only, sorted by name ascending. A null,
        /// empty or whitespace searchText skips the fulltext filter and returns every wholesaler.
        /// </summary>
        public async Task<CustomerListPresenter> GetAvailableWholesalersAsync(string searchText)
        {
            CustomerListPresenter presenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var customerCollection = new CustomerCollection();

                var sorting = new CustomerSortingBuilder();
                sorting.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);

                var filtering = new CustomerCollectionFilterBuilder();
                filtering.FilterCustomersWhereCustomerIsWholesaler();

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    filtering.FilterCustomersUsingFulltext(searchText);
                }

                customerCollection.LoadItems(filtering, sorting);

                presenter = new CustomerListPresenter(customerCollection);
            });

            return presenter;
        }

        public async Task SetAnswerAsync(Customer wholesaler)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (wholesaler == null)
                {
                    _wholesalerFormQuestion.Answer = null;
                }
                else
                {
                    _wholesalerFormQuestion.Answer = wholesaler.BlCustomer;
                }
            });

            // Validation is refreshed only after the scheduled write has completed, so it sees the
            // new answer.
            await UpdateFailedAnswerValidationResult();
        }

        public async Task ClearAnswerAsync()
        {
            await SetAnswerAsync(null);
        }

        /// <summary>
        /// Goes through SetAnswerAsync, so unlike CopyAnswerFromLastAnswer it also refreshes
        /// validation. A null LastAnswer clears the current answer.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync()
        {
            await SetAnswerAsync(LastAnswer);
        }

        /// <summary>
        /// Runs synchronously and delegates straight to the business question. It does not refresh
        /// the validation result.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _wholesalerFormQuestion.CopyLastAnswer();
        }
    }
}
