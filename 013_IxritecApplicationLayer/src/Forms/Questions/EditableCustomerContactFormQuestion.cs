/*
 * Wraps a business-layer customer-contact question for the application layer. Reads of the current
 * and previous answers wrap the business contact in a new application-layer contact.
 * SetAnswerAsync writes the business contact on the custom task scheduler and then asks the owning
 * form answer to revalidate. GetAvailableCustomerContactsAsync builds the list of contacts to
 * choose from on the same scheduler. That list comes from the form answer's customer relations
 * when the answer has a customer, and otherwise from all contacts of the current user.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class EditableCustomerContactFormQuestion : EditableFormQuestion
    {
        private readonly CustomerContactFormQuestion _customerContactFormQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;

        internal EditableCustomerContactFormQuestion(CustomerContactFormQuestion customerContactFormQuestion, EditableFormAnswer editableFormAnswer) : base(customerContactFormQuestion, editableFormAnswer)
        {
            _customerContactFormQuestion = customerContactFormQuestion;
            _editableFormAnswer = editableFormAnswer;
        }

        public override bool IsFilled { get => _customerContactFormQuestion.Answer != null; }
        /// <summary>
        /// Both conditions must hold. LastAnswer itself ignores the form flag, so a caller that
        /// copies without checking this property can still copy a stored answer.
        /// </summary>
        public override bool IsLastAnswerAvailable { get => _editableFormAnswer.FormDefinition.AllowUseHistoricalAnswer && _customerContactFormQuestion.LastAnswer != null; }
        public ApplicationLayer.Customers.CustomerContact Answer
        {
            get
            {
                // Each read creates a new wrapper, so two reads of the same answer return
                // different instances.
                ApplicationLayer.Customers.CustomerContact customerContact = null;
                if (_customerContactFormQuestion.Answer != null)
                {
                    customerContact = new ApplicationLayer.Customers.CustomerContact(_customerContactFormQuestion.Answer);
                }
                return customerContact;
            }
        }
        public ApplicationLayer.Customers.CustomerContact LastAnswer
        {
            get
            {
                ApplicationLayer.Customers.CustomerContact customerContact = null;
                // Null when the business question has no previous answer, which
                // CopyAnswerFromLastAnsweAsync turns into clearing the answer.
                if (_customerContactFormQuestion.LastAnswer != null)
                {
                    customerContact = new ApplicationLayer.Customers.CustomerContact(_customerContactFormQuestion.LastAnswer);
                }
                return customerContact;
            }
        }

        /// <summary>
        /// A null contact clears the answer; otherwise the wrapped business contact is stored. The
        /// assignment runs on the custom task scheduler.
        /// </summary>
        public async Task SetAnswerAsync(ApplicationLayer.Customers.CustomerContact customerContact)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (customerContact == null)
                {
                    _customerContactFormQuestion.Answer = null;
                }
                else
                {
                    _customerContactFormQuestion.Answer = customerContact.BlCustomerContact;
                }
            });

            // Runs only after the scheduled assignment has finished, so revalidation sees the new
            // value.
            await this.UpdateFailedAnswerValidationResult();
        }

        /// <summary>
        /// The list is filled inside the scheduled work and wrapped in a presenter only after that
        /// work completes.
        /// </summary>
        public async Task<CollectionPresenter<ApplicationLayer.Customers.CustomerContact>> GetAvailableCustomerContactsAsync(string searchText)
        {            
            List<ApplicationLayer.Customers.CustomerContact> customerContacts = new List<ApplicationLayer.Customers.CustomerContact>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // When the form answer is tied to a customer, only that customer's relations are
                // searched.
                if (_editableFormAnswer.BlFormAnswer.Customer != null)
                {
                    var relations = _editableFormAnswer.BlFormAnswer.Customer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, true);
                    var filter = new RelationFromCustomerCollectionFilterBuilder();
                    // The loop below casts every relation to CustomerToContactRelation, so this
                    // filter must leave only contact relationships in the collection.
                    filter.FilterRelationshipsToContact();

                    // Null, empty or whitespace search text adds no fulltext filter, so every
                    // related contact is returned.
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }
                    relations.LoadItems(filter);

                    foreach (CustomerToContactRelation relation in relations)
                    {
                        customerContacts.Add(new ApplicationLayer.Customers.CustomerContact(relation.Contact));
                    }
                }
                else
                {
                    // Without a customer, all contacts of the current session user are searched.
                    // They are sorted by surname, then name, then telephone.
                    var contacts = ApplicationSessionContext.Instance.CurrentUser.BlUser.GetAllContacts(true);
                    var filter = new CustomerContactCollectionFilterBuilder();

                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }

                    contacts.LoadItems(filter, CustomerContactSorting.SurnameAscending,
                     CustomerContactSorting.NameAscending,
                     CustomerContactSorting.TelephoneAscending);

                    foreach (var contact in contacts)
                    {
                        customerContacts.Add(new ApplicationLayer.Customers.CustomerContact(contact));
                    }
                }
            });
            return new CollectionPresenter<ApplicationLayer.Customers.CustomerContact>(customerContacts);
        }
        /// <summary>
        /// Goes through SetAnswerAsync with null, so clearing also triggers revalidation.
        /// </summary>
        public async Task ClearAnswerAsync() => await this.SetAnswerAsync(null);
        /// <summary>
        /// Copies whatever LastAnswer returns. When there is no previous answer this clears the
        /// current one, and IsLastAnswerAvailable is not consulted.
        /// </summary>
        public async Task CopyAnswerFromLastAnsweAsync() => await this.SetAnswerAsync(LastAnswer);
        /// <summary>
        /// Synchronous variant that leaves the copy to the business question. It does not use the
        /// scheduler and does not request revalidation itself.
        /// </summary>
        internal void CopyAnswerFromLastAnswer()
        {
            _customerContactFormQuestion.CopyLastAnswer();
        }
    }
}
