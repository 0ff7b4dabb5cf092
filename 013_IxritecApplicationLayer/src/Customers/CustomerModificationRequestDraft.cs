using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using VAS = Ixritec.ApplicationLayer.SalesTeams;
using VAF = Ixritec.ApplicationLayer.Forms;
using VAC = Ixritec.ApplicationLayer.Codelists;
using VABL = Ixritec.BusinessLayer;
using VABLC = Ixritec.BusinessLayer.Customers;
using VACR = Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// A customer modification request that is still being edited (the draft of a new or edited
    /// customer).
    /// </summary>
    public class CustomerModificationRequestDraft : CustomerModificationRequest
    {
        private readonly Customer _customer;
        private readonly VABL.Users.SecurityPermissionCollection _permissions;
        private VAF.EditableFormAnswer _editableFormAnswer;
        private Boolean _isEditableAnswerLoaded;

        internal CustomerModificationRequestDraft(Customer customerForEdit, IEnumerable<VAS.SalesTeam> initiallyAssignedSalesTeams, VABL.Users.SecurityPermissionCollection permissions, VABLC.CustomerModificationRequest customerModificationRequest, Dictionary<VABLC.CustomerField, VABLC.CustomerModification> customerModificationsFieldDictionary, Dictionary<Int32, Dictionary<VABLC.CustomerField, VABLC.CustomerModification>> salesTeamCustomerModificationsFieldDictionary, Dictionary<Int32, Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>> salesTeamCustomerModificationsClassificationFieldDictionary)
            : base(customerForEdit, initiallyAssignedSalesTeams, permissions, customerModificationRequest, customerModificationsFieldDictionary, salesTeamCustomerModificationsFieldDictionary, salesTeamCustomerModificationsClassificationFieldDictionary)
        {
            // Kept for the request the draft becomes when it is sent.
            _customer = customerForEdit;
            _permissions = permissions;
        }

        public override CustomerModificationRequestType RequestType
        {
            get { return CustomerModificationRequestType.CustomerModificationRequestDraft; }
        }

        private VABLC.CustomerModificationRequestDraft BlCustomerModificationRequestDraft
        {
            get { return (VABLC.CustomerModificationRequestDraft)BlCustomerModificationRequest; }
        }

        /// <summary>
        /// The draft's answer is editable: the stored one, or a new answer of the business layer's
        /// system form for customer modification requests. Null when there is neither.
        /// </summary>
        public override async Task<VAF.FormAnswer> GetFormAnswerAsync()
        {
            if (!_isEditableAnswerLoaded)
            {
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    var draft = BlCustomerModificationRequestDraft;
                    if (draft.FormAnswer != null)
                    {
                        _editableFormAnswer = new VAF.EditableFormAnswer(draft.FormAnswer, new VAF.FormDefinition(draft.FormAnswer.FormDefinition));
                    }
                    else if (draft.FormDefinition != null)
                    {
                        _editableFormAnswer = new VAF.EditableFormAnswer(draft.FormDefinition.Fill(), new VAF.FormDefinition(draft.FormDefinition));
                    }
                });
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
            var failedValidations = new List<CustomerModificationRequestDraftValidationError>();

            if (String.IsNullOrEmpty(Name.Value))
            {
                failedValidations.Add(CustomerModificationRequestDraftValidationError.NameIsMissing);
            }

            if (!CurrentlyAssignedSalesTeams.Any())
            {
                failedValidations.Add(CustomerModificationRequestDraftValidationError.NoSalesTeamAssigned);
            }

            var formAnswer = (VAF.EditableFormAnswer)await GetFormAnswerAsync();
            if (formAnswer != null && await formAnswer.GetValidationStatusAsync() == VAF.Data.EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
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
            await ThrowExceptionIfNotValidAsync();
            var formAnswer = (VAF.EditableFormAnswer)await GetFormAnswerAsync();

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                AddModifications();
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
            await ThrowExceptionIfNotValidAsync();
            var formAnswer = (VAF.EditableFormAnswer)await GetFormAnswerAsync();

            CustomerModificationRequest result = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                AddModifications();
                var request = formAnswer != null ? BlCustomerModificationRequestDraft.SaveAsFinal(formAnswer.BlFormAnswer) : BlCustomerModificationRequestDraft.SaveAsFinal();
                result = CustomerModificationRequest.Create(_customer, _permissions, request);
            });
            return result;
        }

        private async Task ThrowExceptionIfNotValidAsync()
        {
            if (!(await ValidateAsync()).Result)
            {
                throw new InvalidOperationException("Customer modification request draft is not valid");
            }
        }

        /// <summary>
        /// Hands each changed field, of the customer and of each sales team's data, to the business
        /// layer's modifications; the field then counts its value as saved.
        /// </summary>
        [VACR.SchedulerInvocationRequired]
        private void AddModifications()
        {
            // The business layer's Save starts the request's modifications afresh and unloaded;
            // they are loaded, every item, as Create loads them, before fields are added to them.
            var modifications = BlCustomerModificationRequest.Modifications;
            if (!modifications.IsLoaded)
            {
                modifications.LoadItems();
                modifications.ToList();
            }

            AddModification(VABLC.CustomerField.Note, Note);
            AddModification(VABLC.CustomerField.Name, Name);
            AddModification(VABLC.CustomerField.Name2, Name2);
            AddModification(VABLC.CustomerField.Name3, Name3);
            AddModification(VABLC.CustomerField.Name4, Name4);
            AddModification(VABLC.CustomerField.Address, Address);
            AddModification(VABLC.CustomerField.Address2, Address2);
            AddModification(VABLC.CustomerField.City, City);
            AddModification(VABLC.CustomerField.Zip, Zip);
            AddModification(VABLC.CustomerField.District, District);
            AddModification(VABLC.CustomerField.Country, Country);
            AddModification(VABLC.CustomerField.State, State);
            AddModification(VABLC.CustomerField.Phone, Phone);
            AddModification(VABLC.CustomerField.MobilePhone, Mobile);
            AddModification(VABLC.CustomerField.Fax, Fax);
            AddModification(VABLC.CustomerField.Email, Email);
            AddModification(VABLC.CustomerField.WebPage, WebPage);
            AddModification(VABLC.CustomerField.EURegCode, EuRegistrationCode);
            AddModification(VABLC.CustomerField.RegCode, RegistrationCode);
            AddModification(VABLC.CustomerField.Id, Id);
            AddModification(VABLC.CustomerField.TextiField1, TextField);
            AddModification(VABLC.CustomerField.TextiField2, TextField2);
            AddModification(VABLC.CustomerField.IntegerField1, IntegerField);
            AddModification(VABLC.CustomerField.IntegerField2, IntegerField2);
            AddModification(VABLC.CustomerField.DecimalField1, DecimalField);
            AddModification(VABLC.CustomerField.DecimalField2, DecimalField2);
            AddModification(VABLC.CustomerField.VatCode, VatCode);
            var codelists = new[] { Codelist1, Codelist2, Codelist3, Codelist4, Codelist5, Codelist6, Codelist7, Codelist8, Codelist9, Codelist10, Codelist11, Codelist12 };
            for (Int32 i = 0; i < codelists.Length; i++)
            {
                AddModification(VABLC.CustomerField.Codelist1 + i, codelists[i]);
            }

            foreach (CustomerModificationSTData stData in STDataDictionary.Values)
            {
                AddModification(VABLC.CustomerField.STNote, stData.Note, stData.SalesTeamInternalId);
                AddModification(VABLC.CustomerField.STVisitFrequency, stData.VisitFrequency, stData.SalesTeamInternalId);
                AddModification(VABLC.CustomerField.STTextField1, stData.TextField, stData.SalesTeamInternalId);
                AddModification(VABLC.CustomerField.STTextField2, stData.TextField2, stData.SalesTeamInternalId);
                AddModification(VABLC.CustomerField.STIntegerField1, stData.IntegerField, stData.SalesTeamInternalId);
                AddModification(VABLC.CustomerField.STIntegerField2, stData.IntegerField2, stData.SalesTeamInternalId);
                AddModification(VABLC.CustomerField.STDecimalField1, stData.DecimalField, stData.SalesTeamInternalId);
                AddModification(VABLC.CustomerField.STDecimalField2, stData.DecimalField2, stData.SalesTeamInternalId);
                var stCodelists = new[] { stData.Codelist1, stData.Codelist2, stData.Codelist3, stData.Codelist4, stData.Codelist5, stData.Codelist6, stData.Codelist7, stData.Codelist8, stData.Codelist9, stData.Codelist10, stData.Codelist11, stData.Codelist12 };
                for (Int32 i = 0; i < stCodelists.Length; i++)
                {
                    AddModification(VABLC.CustomerField.STCodelist1 + i, stCodelists[i], stData.SalesTeamInternalId);
                }

                // Classifications are only there once GetClassificationsAsync has run.
                foreach (CustomerModificationClassification classification in stData.Classifications ?? new List<CustomerModificationClassification>())
                {
                    var node = classification.ClassificationNode;
                    if (node.IsChanged)
                    {
                        node.Save(BlCustomerModificationRequest.Modifications.AddCustomerClassificationNode(classification.Classification.BlClassification, node.Value?.BlClassificationNode, classification.SalesTeamInternalId));
                    }
                }
            }
        }

        /// <summary>
        /// A field left unchanged, or a codelist not read yet (null), adds nothing.
        /// </summary>
        private void AddModification(VABLC.CustomerField field, CustomerModificationProperty<String> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, property.Value, salesTeamId.Value) : modifications.AddCustomerModification(field, property.Value));
            }
        }

        private void AddModification(VABLC.CustomerField field, CustomerModificationProperty<Int32?> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, property.Value, salesTeamId.Value) : modifications.AddCustomerModification(field, property.Value));
            }
        }

        private void AddModification(VABLC.CustomerField field, CustomerModificationProperty<Decimal?> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, property.Value, salesTeamId.Value) : modifications.AddCustomerModification(field, property.Value));
            }
        }

        private void AddModification(VABLC.CustomerField field, CustomerModificationProperty<VAC.CodelistItem> property, Int32? salesTeamId = null)
        {
            if (property != null && property.IsChanged)
            {
                var modifications = BlCustomerModificationRequest.Modifications;
                var value = property.Value?.BlCodelistItem;
                property.Save(salesTeamId.HasValue ? modifications.AddCustomerModification(field, value, salesTeamId.Value) : modifications.AddCustomerModification(field, value));
            }
        }

        [VACR.SchedulerInvocationRequired]
        internal static CustomerModificationRequestDraft Create(Customer customer, VABL.Users.SecurityPermissionCollection permissions, VABLC.CustomerModificationRequestDraft customerModificationRequestDraft)
        {
            return (CustomerModificationRequestDraft)CustomerModificationRequest.Create(customer, permissions, customerModificationRequestDraft);
        }
    }
}
