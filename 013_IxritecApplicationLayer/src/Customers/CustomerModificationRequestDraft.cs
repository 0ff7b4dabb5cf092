/*
 * Wraps a business-layer customer modification request draft for editing. The form answer is
 * loaded once and cached, and ValidateAsync gathers every failed check. SaveAsync and
 * SaveAsFinalAsync validate first; then, in one piece of scheduled work, they push each changed
 * field and classification into the business-layer modifications before calling Save or
 * SaveAsFinal. Field properties and sales team data come from the CustomerModificationRequest
 * base; this class reads them and marks them saved through their Save calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SalesTeams = Ixritec.ApplicationLayer.SalesTeams;
using Forms = Ixritec.ApplicationLayer.Forms;
using Codelists = Ixritec.ApplicationLayer.Codelists;
using Bl = Ixritec.BusinessLayer;
using BlCustomers = Ixritec.BusinessLayer.Customers;
using CoreAttributes = Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// A customer modification request that is still being edited (the draft of a new or edited
    /// customer).
    /// </summary>
    public class CustomerModificationRequestDraft : CustomerModificationRequest
    {
        private readonly Customer _customer;
        private readonly Bl.Users.SecurityPermissionCollection _permissions;
        /// <summary>
        /// The cached answer; it stays null when the draft has neither a stored answer nor a form
        /// definition.
        /// </summary>
        private Forms.EditableFormAnswer _editableFormAnswer;
        /// <summary>
        /// Marks that the load has run, so a null answer is cached as well and not looked up again.
        /// </summary>
        private Boolean _isEditableAnswerLoaded;

        internal CustomerModificationRequestDraft(Customer customerForEdit, IEnumerable<SalesTeams.SalesTeam> initiallyAssignedSalesTeams, Bl.Users.SecurityPermissionCollection permissions, BlCustomers.CustomerModificationRequest customerModificationRequest, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification> customerModificationsFieldDictionary, Dictionary<Int32, Dictionary<BlCustomers.CustomerField, BlCustomers.CustomerModification>> salesTeamCustomerModificationsFieldDictionary, Dictionary<Int32, Dictionary<Int32, BlCustomers.CustomerModificationOfTypeClassificationNode>> salesTeamCustomerModificationsClassificationFieldDictionary)
            : base(customerForEdit, initiallyAssignedSalesTeams, permissions, customerModificationRequest, customerModificationsFieldDictionary, salesTeamCustomerModificationsFieldDictionary, salesTeamCustomerModificationsClassificationFieldDictionary)
        {
            // Kept for the request the draft becomes when it is sent.
            _customer = customerForEdit;
            _permissions = permissions;
        }

        /// <summary>
        /// Always the draft type, whatever request the base was built from.
        /// </summary>
        public override CustomerModificationRequestType RequestType
        {
            get { return CustomerModificationRequestType.CustomerModificationRequestDraft; }
        }

        /// <summary>
        /// The cast assumes that the business-layer request given to the constructor is a draft, as
        /// Create supplies.
        /// </summary>
        private BlCustomers.CustomerModificationRequestDraft BlCustomerModificationRequestDraft
        {
            get { return (BlCustomers.CustomerModificationRequestDraft)BlCustomerModificationRequest; }
        }

        /// <summary>
        /// The draft's answer is editable: the stored one, or a new answer of the business layer's
        /// system form for customer modification requests. Null when there is neither.
        /// </summary>
        public override async Task<Forms.FormAnswer> GetFormAnswerAsync()
        {
            if (!_isEditableAnswerLoaded)
            {
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    var draft = BlCustomerModificationRequestDraft;
                    // A stored answer wins over the form definition; only when there is no stored
                    // answer is a fresh one filled from the definition.
                    if (draft.FormAnswer != null)
                    {
                        // The stored answer is wrapped together with a definition built from that
                        // answer's own form definition.
                        _editableFormAnswer = new Forms.EditableFormAnswer(draft.FormAnswer, new Forms.FormDefinition(draft.FormAnswer.FormDefinition));
                    }
                    else if (draft.FormDefinition != null)
                    {
                        // Fill gives the answer the definition starts from, wrapped with a
                        // definition built from that same definition.
                        _editableFormAnswer = new Forms.EditableFormAnswer(draft.FormDefinition.Fill(), new Forms.FormDefinition(draft.FormDefinition));
                    }
                });
                // Set only once the scheduled load has been awaited.
                _isEditableAnswerLoaded = true;
            }
            return _editableFormAnswer;
        }

        /// <summary>
        /// Collects every failed check: a missing name, no assigned sales team and an answer with
        /// failed error validations.
        /// </summary>
        public async Task<Core.ValidationResult<CustomerModificationRequestDraftValidationError>> ValidateAsync()
        {
            // No check stops the others, so an empty name together with no sales team yields two
            // errors.
            var failedValidations = new List<CustomerModificationRequestDraftValidationError>();

            // A null or empty name fails, but a name made only of spaces passes this check.
            if (String.IsNullOrEmpty(Name.Value))
            {
                failedValidations.Add(CustomerModificationRequestDraftValidationError.NameIsMissing);
            }

            if (!CurrentlyAssignedSalesTeams.Any())
            {
                failedValidations.Add(CustomerModificationRequestDraftValidationError.NoSalesTeamAssigned);
            }

            // The cast keeps a null answer null. Only the OneOrMoreErrorValidationsFailed status
            // adds an error; any other status passes.
            var formAnswer = (Forms.EditableFormAnswer)await GetFormAnswerAsync();
            if (formAnswer != null && await formAnswer.GetValidationStatusAsync() == Forms.Data.EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
            {
                failedValidations.Add(CustomerModificationRequestDraftValidationError.FormAnswerContainsError);
            }

            return new Core.ValidationResult<CustomerModificationRequestDraftValidationError>(failedValidations);
        }

        /// <summary>
        /// Stores the changed fields as the draft (the business layer's Save). An invalid draft
        /// throws InvalidOperationException before anything is stored.
        /// </summary>
        public async Task SaveAsync()
        {
            // Validating loads and caches the form answer, so the next line gets that same cached
            // object.
            await ThrowExceptionIfNotValidAsync();
            var formAnswer = (Forms.EditableFormAnswer)await GetFormAnswerAsync();

            // AddModifications needs the scheduler, so it runs in the same scheduled work as Save.
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Fields are added before Save, so the business-layer call sees them.
                AddModifications();
                // With an answer, its business-layer answer is saved with the draft; without one,
                // the plain Save is used.
                if (formAnswer != null)
                {
                    BlCustomerModificationRequestDraft.Save(formAnswer.BlFormAnswer);
                }
                else
                {
                    BlCustomerModificationRequestDraft.Save();
                }
            });
        }

        /// <summary>
        /// Sends the changed fields as the final request (the business layer's SaveAsFinal) and
        /// returns it. An invalid draft throws InvalidOperationException before anything is stored.
        /// </summary>
        public async Task<CustomerModificationRequest> SaveAsFinalAsync()
        {
            // Same order as SaveAsync: validate, take the cached answer, then do all
            // business-layer work in one scheduled step.
            await ThrowExceptionIfNotValidAsync();
            var formAnswer = (Forms.EditableFormAnswer)await GetFormAnswerAsync();

            // Filled inside the scheduled work and read only after that work has been awaited.
            CustomerModificationRequest result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                AddModifications();
                // The business layer returns the final request, which is then wrapped with the
                // customer and permissions kept at construction.
                var request = formAnswer != null ? BlCustomerModificationRequestDraft.SaveAsFinal(formAnswer.BlFormAnswer) : BlCustomerModificationRequestDraft.SaveAsFinal();
                result = CustomerModificationRequest.Create(_customer, _permissions, request);
            });
            return result;
        }

        /// <summary>
        /// Shared guard of both save paths; it runs every check of ValidateAsync again on each
        /// save.
        /// </summary>
        private async Task ThrowExceptionIfNotValidAsync()
        {
            // Only the Result flag of the validation is read here; the list of errors is not
            // passed on in the exception.
            if (!(await ValidateAsync()).Result)
            {
                throw new InvalidOperationException("Customer modification request draft is not valid");
            }
        }

        /// <summary>
        /// Hands each changed field, of the customer and of each sales team's data, to the business
        /// layer's modifications; the field then counts its value as saved.
        /// </summary>
        [CoreAttributes.SchedulerInvocationRequired]
        private void AddModifications()
        {
            // The business layer's Save starts the request's modifications afresh and unloaded;
            // they are loaded, every item, as Create loads them, before fields are added to them.
            var modifications = BlCustomerModificationRequest.Modifications;
            // A second call finds the modifications already loaded and adds to the existing items
            // without reloading.
            if (!modifications.IsLoaded)
            {
                modifications.LoadItems();
                modifications.ToList();
            }

            // Each field goes to the overload that matches its property type. The names on the two
            // sides differ in places, such as Mobile to MobilePhone and TextField to TextiField1.
            AddModification(BlCustomers.CustomerField.Note, Note);
            AddModification(BlCustomers.CustomerField.Name, Name);
            AddModification(BlCustomers.CustomerField.Name2, Name2);
            AddModification(BlCustomers.CustomerField.Name3, Name3);
            AddModification(BlCustomers.CustomerField.Name4, Name4);
            AddModification(BlCustomers.CustomerField.Address, Address);
            AddModification(BlCustomers.CustomerField.Address2, Address2);
            AddModification(BlCustomers.CustomerField.City, City);
            AddModification(BlCustomers.CustomerField.Zip, Zip);
            AddModification(BlCustomers.CustomerField.District, District);
            AddModification(BlCustomers.CustomerField.Country, Country);
            AddModification(BlCustomers.CustomerField.State, State);
            AddModification(BlCustomers.CustomerField.Phone, Phone);
            AddModification(BlCustomers.CustomerField.MobilePhone, Mobile);
            AddModification(BlCustomers.CustomerField.Fax, Fax);
            AddModification(BlCustomers.CustomerField.Email, Email);
            AddModification(BlCustomers.CustomerField.WebPage, WebPage);
            AddModification(BlCustomers.CustomerField.EURegCode, EuRegistrationCode);
            AddModification(BlCustomers.CustomerField.RegCode, RegistrationCode);
            AddModification(BlCustomers.CustomerField.Id, Id);
            AddModification(BlCustomers.CustomerField.TextiField1, TextField);
            AddModification(BlCustomers.CustomerField.TextiField2, TextField2);
            AddModification(BlCustomers.CustomerField.IntegerField1, IntegerField);
            AddModification(BlCustomers.CustomerField.IntegerField2, IntegerField2);
            AddModification(BlCustomers.CustomerField.DecimalField1, DecimalField);
            AddModification(BlCustomers.CustomerField.DecimalField2, DecimalField2);
            AddModification(BlCustomers.CustomerField.VatCode, VatCode);
            // Relies on Codelist1 to Codelist12 being consecutive CustomerField values, so that i
            // = 3, that is Codelist1 + 3, is the field of Codelist4.
            var codelists = new[] { Codelist1, Codelist2, Codelist3, Codelist4, Codelist5, Codelist6, Codelist7, Codelist8, Codelist9, Codelist10, Codelist11, Codelist12 };
            for (Int32 i = 0; i < codelists.Length; i++)
            {
                AddModification(BlCustomers.CustomerField.Codelist1 + i, codelists[i]);
            }

            // Every sales team field passes the team's internal id, so the team overloads of
            // AddCustomerModification are used.
            foreach (CustomerModificationSTData stData in STDataDictionary.Values)
            {
                AddModification(BlCustomers.CustomerField.STNote, stData.Note, stData.SalesTeamInternalId);
                AddModification(BlCustomers.CustomerField.STVisitFrequency, stData.VisitFrequency, stData.SalesTeamInternalId);
                AddModification(BlCustomers.CustomerField.STTextField1, stData.TextField, stData.SalesTeamInternalId);
                AddModification(BlCustomers.CustomerField.STTextField2, stData.TextField2, stData.SalesTeamInternalId);
                AddModification(BlCustomers.CustomerField.STIntegerField1, stData.IntegerField, stData.SalesTeamInternalId);
                AddModification(BlCustomers.CustomerField.STIntegerField2, stData.IntegerField2, stData.SalesTeamInternalId);
                AddModification(BlCustomers.CustomerField.STDecimalField1, stData.DecimalField, stData.SalesTeamInternalId);
                AddModification(BlCustomers.CustomerField.STDecimalField2, stData.DecimalField2, stData.SalesTeamInternalId);
                // Same offset rule as above, running from STCodelist1 through the twelve team code
                // lists.
                var stCodelists = new[] { stData.Codelist1, stData.Codelist2, stData.Codelist3, stData.Codelist4, stData.Codelist5, stData.Codelist6, stData.Codelist7, stData.Codelist8, stData.Codelist9, stData.Codelist10, stData.Codelist11, stData.Codelist12 };
                for (Int32 i = 0; i < stCodelists.Length; i++)
                {
                    AddModification(BlCustomers.CustomerField.STCodelist1 + i, stCodelists[i], stData.SalesTeamInternalId);
                }

                // Classifications are only there once GetClassificationsAsync has run.
                foreach (CustomerModificationClassification classification in stData.Classifications ?? new List<CustomerModificationClassification>())
                {
                    var node = classification.ClassificationNode;
                    // Only changed nodes are added; a node without a value passes a null
                    // business-layer node.
                    if (node.IsChanged)
                    {
                        // The modification returned by the business layer is handed to the node's
                        // Save, just as the field properties do with theirs.
                        node.Save(BlCustomerModificationRequest.Modifications.AddCustomerClassificationNode(classification.Classification.BlClassification, node.Value?.BlClassificationNode, classification.SalesTeamInternalId));
                    }
                }
            }
        }

        /// <summary>
        /// A field left unchanged, or a codelist not read yet (null), adds nothing.
        /// </summary>
        private void AddModification(BlCustomers.CustomerField field, CustomerModificationProperty<String> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                // A team id chooses the per-team overload; without one, the change is recorded on
                // the customer itself.
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, property.Value, salesTeamId.Value) : modifications.AddCustomerModification(field, property.Value));
            }
        }

        /// <summary>
        /// Same as the text overload, for nullable integer fields; a null value is passed on as
        /// null.
        /// </summary>
        private void AddModification(BlCustomers.CustomerField field, CustomerModificationProperty<Int32?> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, property.Value, salesTeamId.Value) : modifications.AddCustomerModification(field, property.Value));
            }
        }

        /// <summary>
        /// Same again, for nullable decimal fields.
        /// </summary>
        private void AddModification(BlCustomers.CustomerField field, CustomerModificationProperty<Decimal?> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, property.Value, salesTeamId.Value) : modifications.AddCustomerModification(field, property.Value));
            }
        }

        private void AddModification(BlCustomers.CustomerField field, CustomerModificationProperty<Codelists.CodelistItem> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                // A cleared code list, meaning a null item, is passed on as a null business-layer
                // item, so removing the value still goes through as a change.
                var value = property.Value?.BlCodelistItem;
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, value, salesTeamId.Value) : modifications.AddCustomerModification(field, value));
            }
        }

        /// <summary>
        /// Must run on the scheduler, like AddModifications, since it builds the draft from
        /// business-layer objects.
        /// </summary>
        [CoreAttributes.SchedulerInvocationRequired]
        internal static CustomerModificationRequestDraft Create(Customer customer, Bl.Users.SecurityPermissionCollection permissions, BlCustomers.CustomerModificationRequestDraft customerModificationRequestDraft)
        {
            // Builds through the base factory and then casts; the cast throws InvalidCastException
            // if that factory returns another request type for the draft.
            return (CustomerModificationRequestDraft)CustomerModificationRequest.Create(customer, permissions, customerModificationRequestDraft);
        }
    }
}
