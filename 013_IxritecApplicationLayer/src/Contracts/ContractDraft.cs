/*
 * Wraps a business-layer contract draft for editing, and keeps a name-sorted participant list, a
 * lazily loaded attachment cache and an editable form answer in step with it. The constructor is
 * private, so instances come from Create, which loads participants, attachments and the form
 * answer and applies contract-type defaults to brand-new drafts. InitContractDraft reloads the
 * same state when changes are reverted. Business-layer calls run inside
 * CustomTaskScheduler.Schedule callbacks. Each save validates first, then saves either against the
 * running customer activity or against the session's current user. Changes are reported through
 * events, and the participant-removal flag decides which created and deleted events fire.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Contracts.Data;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Contracts;
using Ixritec.NetworkStorageHashing;
using BlContractAttachment = Ixritec.BusinessLayer.Contracts.ContractAttachment;
using BlContractDraft = Ixritec.BusinessLayer.Contracts.ContractDraft;
using BlFinalContract = Ixritec.BusinessLayer.Contracts.FinalContract;
using BlFormAnswer = Ixritec.BusinessLayer.Forms.FormAnswer;

namespace Ixritec.ApplicationLayer.Contracts
{
    public class ContractDraft
    {
        /// <summary>
        /// Customer the draft is being edited for. It is passed in by the caller and can differ
        /// from the Customer property, which Create builds from the draft itself. Participant
        /// changes compare against this customer's internal id to maintain the removal flag.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Optional activity context. When it is set, saves and copies use the activity-based
        /// business-layer overloads and require the activity to be InProgress. When it is null,
        /// they use the session's current user.
        /// </summary>
        private readonly CustomerActivity _activity;
        private readonly BlobUploader _blobUploader;
        /// <summary>
        /// True for a draft produced by CopyAsync. While it is true, RevertChangesAsync deletes the
        /// stored draft instead of reloading it. Every successful save clears it, so from then on a
        /// revert reloads the draft.
        /// </summary>
        private bool _isCopy;

        private BlContractDraft _contractDraft;
        private EditableFormAnswer _editableFormAnswer;
        private List<Customer> _additionalParticipants;
        /// <summary>
        /// Internal ids of the entries in _additionalParticipants, used for the Can-add and
        /// Can-remove checks. Create and InitContractDraft rebuild it together with the list, so
        /// both must be updated together.
        /// </summary>
        private HashSet<int> _participantsId;
        /// <summary>
        /// Set when the edited customer is removed from the participants and cleared when that
        /// customer is added back. The save methods read it to decide whether to announce the draft
        /// as created or deleted.
        /// </summary>
        private bool _wasCurrentCustomerRemovedFromParticipants;
        /// <summary>
        /// Attachment wrappers, loaded on first request. InitContractDraft resets it to null so the
        /// next access reloads from the new draft.
        /// </summary>
        private List<ContractAttachment> _attachments;

        private ContractDraft(
            BlContractDraft contractDraft,
            bool isCopy,
            Customer customer,
            CustomerActivity activity = null)
        {
            _contractDraft = contractDraft;
            _isCopy = isCopy;
            _customer = customer;
            _activity = activity;
            _wasCurrentCustomerRemovedFromParticipants = false;
            _blobUploader = new BlobUploader();
        }

        public event EventHandler<CollectionItemAddEventArgs<Customer>> ParticipantAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<Customer>> ParticipantRemoved;
        public event EventHandler EditableFormAnswerChanged;
        internal event EventHandler<FinalContractCreatedEventArgs> FinalContractCreated;
        internal event EventHandler<ContractDraftCreatedEventArgs> ContractDraftCreated;
        internal event EventHandler ContractDraftDeleted;

        /// <summary>
        /// Id, Description, ValidFrom, ValidTill and Note write straight through to the wrapped
        /// business-layer draft, so changes reach it without a separate save step.
        /// </summary>
        public string Id
        {
            get => _contractDraft.Id;
            set => _contractDraft.Id = value;
        }

        [StringLength(255)]
        public string Description
        {
            get => _contractDraft.Description;
            set => _contractDraft.Description = value;
        }

        public DateTime? ValidFrom
        {
            get => _contractDraft.ValidFrom;
            set => _contractDraft.ValidFrom = value;
        }

        public DateTime? ValidTill
        {
            get => _contractDraft.ValidTill;
            set => _contractDraft.ValidTill = value;
        }

        public string Note
        {
            get => _contractDraft.Note;
            set => _contractDraft.Note = value;
        }

        public ContractType Type { get; private set; }
        public ContractTypeLanguage Language { get; private set; }
        public Customer Customer { get; private set; }
        public User User { get; private set; }
        public EditableFormAnswer EditableFormAnswer => _editableFormAnswer;

        /// <summary>
        /// A new presenter is built on each access, but it wraps the same list instance that later
        /// participant edits change.
        /// </summary>
        public CollectionPresenter<Customer> AdditionalParticipants =>
            new CollectionPresenter<Customer>(_additionalParticipants);

        internal BlContractDraft BlContractDraft => _contractDraft;

        /// <summary>
        /// Replaces the form answer whenever the language changes, so any answers entered under the
        /// previous language are discarded. The changed event is raised both when a language is set
        /// and when it is cleared.
        /// </summary>
        public async Task SetLanguageAsync(ContractTypeLanguage language)
        {
            Language = language;

            if (language != null)
            {
                // A new answer is built by calling Fill on the language's form definition. It is
                // wrapped together with a FormDefinition made from that definition.
                _contractDraft.Language = Language.BlContractTypeLanguage;

                await CustomTaskScheduler.Schedule(() =>
                {
                    var formDefinition = Language.BlContractTypeLanguage.FormDefinition;
                    var formAnswer = formDefinition.Fill();
                    _editableFormAnswer =
                        new EditableFormAnswer(formAnswer, new FormDefinition(formDefinition));
                });
            }
            else
            {
                _contractDraft.Language = null;
                _editableFormAnswer = null;
            }

            RaiseEditableFormAnswerChangedEvent();
        }

        public bool CanAddAdditionalParticipants(Customer customer)
        {
            // Membership is checked by internal id, so a different Customer object with the same
            // id counts as already present.
            return !_participantsId.Contains(customer.CustomerInternalId);
        }


        public void AddAdditionalParticipants(Customer customer)
        {
            if (!CanAddAdditionalParticipants(customer))
            {
                throw new InvalidOperationException("Participant can not be added");
            }

            // Adding the edited customer back cancels an earlier removal, so the save methods
            // treat the draft as still belonging to that customer.
            if (customer.CustomerInternalId == _customer.CustomerInternalId)
            {
                _wasCurrentCustomerRemovedFromParticipants = false;
            }

            _participantsId.Add(customer.BlCustomer.CustomerInternalId);

            // Finds the sorted insert position: the index of the first name that compares greater.
            // For example, with Anna, Carl and Eva, adding Dora stops at Eva, so i is 2. An equal
            // name goes after the existing entries, because CompareTo returns 0 for it and does
            // not stop the loop.
            var i = 0;

            foreach (var part in _additionalParticipants)
            {
                if (part.Name.CompareTo(customer.Name) > 0)
                {
                    break;
                }

                i++;
            }

            _participantsId.Add(customer.BlCustomer.CustomerInternalId);
            _additionalParticipants.Insert(i, customer);

            _contractDraft.AdditionalParticipants.AddContractAdditionalParticipant(customer.BlCustomer);

            // The index passed with the event is the position the customer was inserted at, so a
            // bound view can insert at the same place.
            RaiseParticipantAddedEvent(customer, i);
        }

        public bool CanRemoveAdditionalParticipants(Customer customer)
        {
            return _participantsId.Contains(customer.CustomerInternalId);
        }

        public void RemoveParticipant(Customer customer)
        {
            if (!CanRemoveAdditionalParticipants(customer))
            {
                throw new InvalidOperationException("Participant can not be removed");
            }

            // Removing the edited customer sets the flag. After the next save the draft is
            // announced as deleted, or it is not announced as created.
            if (customer.CustomerInternalId == _customer.CustomerInternalId)
            {
                _wasCurrentCustomerRemovedFromParticipants = true;
            }

            // Finds the list position by internal id. The id set confirmed the customer is
            // present, so the loop finds a match before the end.
            var i = 0;

            foreach (var part in _additionalParticipants)
            {
                if (part.BlCustomer.CustomerInternalId == customer.BlCustomer.CustomerInternalId)
                {
                    break;
                }

                i++;
            }

            _participantsId.Remove(customer.BlCustomer.CustomerInternalId);
            _additionalParticipants.RemoveAt(i);

            _contractDraft.AdditionalParticipants.RemoveContractAdditionalParticipant(
                customer.BlCustomer);

            // The event carries the index the customer had before it was removed.
            RaiseParticipantRemovedEvent(customer, i);
        }

        /// <summary>
        /// Collects every failing check rather than stopping at the first one. SaveValidationResult
        /// receives the whole list, and SaveAsDraftAsync throws when its Result is false.
        /// </summary>
        public async Task<SaveValidationResult> ValidateForDraftAsync()
        {
            var failedValidations = new List<ValidationResult>();

            if (Language == null)
            {
                failedValidations.Add(ValidationResult.MissingLanguage);
            }

            // Both dates must be set before they are compared, and equal dates pass. Whether dates
            // are required at all is decided by the type's ValidityRequired check that follows.
            if (ValidFrom.HasValue && ValidTill.HasValue && ValidFrom > ValidTill)
            {
                failedValidations.Add(ValidationResult.ValidFromAndTillAreNotValid);
            }

            // Type is read without a null check. Create always sets it from its contractType
            // argument.
            if (Type.BlContractType.ValidityRequired && (!ValidFrom.HasValue || !ValidTill.HasValue))
            {
                failedValidations.Add(ValidationResult.MissingValidity);
            }

            if (_editableFormAnswer != null &&
                await _editableFormAnswer.GetValidationStatusAsync() ==
                EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
            {
                failedValidations.Add(ValidationResult.FormAnswerContainsError);
            }

            // Both form checks are skipped when no form answer exists, which happens when the
            // draft has no language. In that case MissingLanguage is reported instead.
            if (_editableFormAnswer != null && await _editableFormAnswer.GetSaveValidationStatusAsync() ==
                EditableFormAnswerSaveValidationStatus.IsEmpty)
            {
                failedValidations.Add(ValidationResult.FormAnswerIsEmpty);
            }

            return new SaveValidationResult(failedValidations);
        }

        /// <summary>
        /// Runs the same checks as draft validation, then adds the business layer's own validation
        /// of the form answer.
        /// </summary>
        public async Task<SaveValidationResult> ValidateForFinalAsync()
        {
            var failedValidations = new List<ValidationResult>();

            if (Language == null)
            {
                failedValidations.Add(ValidationResult.MissingLanguage);
            }

            if (ValidFrom.HasValue && ValidTill.HasValue && ValidFrom > ValidTill)
            {
                failedValidations.Add(ValidationResult.ValidFromAndTillAreNotValid);
            }

            if (Type.BlContractType.ValidityRequired && (!ValidFrom.HasValue || !ValidTill.HasValue))
            {
                failedValidations.Add(ValidationResult.MissingValidity);
            }

            if (_editableFormAnswer != null &&
                await _editableFormAnswer.GetValidationStatusAsync() ==
                EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed)
            {
                failedValidations.Add(ValidationResult.FormAnswerContainsError);
            }

            if (_editableFormAnswer != null && await _editableFormAnswer.GetSaveValidationStatusAsync() ==
                EditableFormAnswerSaveValidationStatus.IsEmpty)
            {
                failedValidations.Add(ValidationResult.FormAnswerIsEmpty);
            }

            // The business-layer check runs only when a form answer exists. Only a
            // OneOrMoreFormQuestionValidationsFailed failure is mapped, and it is added as
            // FormAnswerIsEmpty. Other business-layer failures add nothing here.
            if (_editableFormAnswer != null)
            {
                ContractValidation contractValidation = null;

                await CustomTaskScheduler.Schedule(() =>
                {
                    contractValidation = _contractDraft.ValidateForDraft(_editableFormAnswer.BlFormAnswer);
                });

                foreach (var failedValidation in contractValidation.FailedValidations)
                {
                    if (failedValidation.Identification ==
                        Ixritec.BusinessLayer.Contracts.ContractValidationFailure.OneOrMoreFormQuestionValidationsFailed)
                    {
                        failedValidations.Add(ValidationResult.FormAnswerIsEmpty);
                    }
                }
            }


            return new SaveValidationResult(failedValidations);
        }

        /// <summary>
        /// Only a draft that has been stored, and so has an internal id, can be copied or deleted.
        /// </summary>
        public bool CanCopy()
        {
            return _contractDraft.ContractDraftInternalId.HasValue;
        }

        /// <summary>
        /// Validation runs first, so an invalid draft throws before the activity state is checked.
        /// </summary>
        public async Task<FinalContract> SaveAsFinalAsync()
        {
            await ThrowExceptionIfContractDraftNotValidAsFinalAsync();

            BlFormAnswer formAnswer = null;

            if (_editableFormAnswer != null)
            {
                formAnswer = _editableFormAnswer.BlFormAnswer;
            }

            BlFinalContract blContract = null;

            // Inside an activity the final contract is saved against the activity, which must be
            // running. Otherwise it is saved against the session's current user.
            if (_activity != null)
            {
                ThrowExceptionIfActivityNotRunning();

                await CustomTaskScheduler.Schedule(() =>
                {
                    blContract = _contractDraft.SaveAsFinal(_activity.CustomerActivityBl, formAnswer);
                });

                _isCopy = false;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    blContract = _contractDraft.SaveAsFinal(
                        ApplicationSessionContext.Instance.CurrentUser.BlUser,
                        formAnswer);
                });

                _isCopy = false;
            }

            FinalContract result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = FinalContract.Create(blContract, true, _customer, _activity);
            });

            // When the edited customer was removed from the participants, no FinalContractCreated
            // event is raised.
            if (!_wasCurrentCustomerRemovedFromParticipants)
            {
                RaiseFinalContractCreatedEvent(result);
            }

            // Announces the draft as deleted if it still reports an internal id after the final
            // save, meaning it had been stored as a draft.
            if (_contractDraft.ContractDraftInternalId.HasValue)
            {
                RaiseContractDraftDeletedEvent();
            }

            return result;
        }

        public async Task SaveAsDraftAsync()
        {
            await ThrowExceptionIfContractDraftNotValidAsDraftAsync();

            // Captured before the save, so the events below reflect whether the draft existed
            // before this call.
            var isNew = !_contractDraft.ContractDraftInternalId.HasValue;
            BlFormAnswer formAnswer = null;

            if (_editableFormAnswer != null)
            {
                formAnswer = _editableFormAnswer.BlFormAnswer;
            }

            if (_activity != null)
            {
                ThrowExceptionIfActivityNotRunning();

                await CustomTaskScheduler.Schedule(() =>
                {
                    _contractDraft.SaveAsDraft(_activity.CustomerActivityBl, formAnswer);
                });

                _isCopy = false;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _contractDraft.SaveAsDraft(ApplicationSessionContext.Instance.CurrentUser.BlUser, formAnswer);
                });

                _isCopy = false;
            }

            // A first save raises ContractDraftCreated unless the edited customer was removed. A
            // later save after that customer's removal raises ContractDraftDeleted instead. Any
            // other combination raises nothing.
            if (isNew && !_wasCurrentCustomerRemovedFromParticipants)
            {
                RaiseContractDraftCreatedEvent(this);
            }

            if (!isNew && _wasCurrentCustomerRemovedFromParticipants)
            {
                RaiseContractDraftDeletedEvent();
            }
        }

        /// <summary>
        /// Runs entirely inside one scheduled callback. That includes the activity check and the
        /// ContractDraftCreated event, so listeners are invoked from within that callback.
        /// </summary>
        public async Task<ContractDraft> CopyAsync()
        {
            if (!CanCopy())
            {
                throw new InvalidOperationException("Contract draft can not be copy");
            }

            ContractDraft result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                BlContractDraft blContractDraft;

                if (_activity != null)
                {
                    ThrowExceptionIfActivityNotRunning();

                    blContractDraft = _contractDraft.Copy(_activity.CustomerActivityBl);
                }
                else
                {
                    var currentUser = ApplicationSessionContext.Instance.CurrentUser;
                    blContractDraft = _contractDraft.Copy(currentUser.BlUser);
                }

                // The copy is wrapped with isCopy set to true. Create therefore skips the type
                // defaults, and a later revert of the copy deletes it. Its type comes from the
                // copied business-layer draft.
                result = Create(blContractDraft, true, new ContractType(blContractDraft.Type), _customer, _activity);

                RaiseContractDraftCreatedEvent(result);
            });

            return result;
        }

        /// <summary>
        /// A draft that was never stored has nothing to reload, so the call does nothing for it.
        /// </summary>
        public async Task RevertChangesAsync()
        {
            if (_contractDraft.ContractDraftInternalId.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // An unsaved copy is deleted and announced as deleted instead of being
                    // reloaded.
                    if (_isCopy)
                    {
                        _contractDraft.Delete(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        RaiseContractDraftDeletedEvent();
                        return;
                    }

                    // Loads the customer's drafts as seen by the current user, picks this draft by
                    // its internal id, and rebuilds all state from that fresh instance.
                    var blCustomerContractDrafts =
                        _customer.BlCustomer.GetContractDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    blCustomerContractDrafts.LoadItems();

                    var blContractDraft =
                        blCustomerContractDrafts.GetContractDraft(_contractDraft.ContractDraftInternalId.Value);

                    InitContractDraft(blContractDraft);
                });
            }
        }

        public bool CanDelete()
        {
            return _contractDraft.ContractDraftInternalId.HasValue;
        }


        public async Task DeleteAsync()
        {
            if (!CanDelete())
            {
                throw new InvalidOperationException("Contract draft can not be deleted");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                _contractDraft.Delete(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });

            RaiseContractDraftDeletedEvent();
        }

        /// <summary>
        /// Fills the cache on first call. Later calls wrap the same list, so additions and removals
        /// made through this class appear in presenters already handed out.
        /// </summary>
        public async Task<CollectionPresenter<ContractAttachment>> GetAttachmentCollectionAsync()
        {
            if (_attachments == null)
            {
                _attachments = await GetAttachments();
            }

            return new CollectionPresenter<ContractAttachment>(_attachments);
        }

        /// <summary>
        /// Checks the contract-type permission first, then uploads the content. The extension is
        /// the text after the last dot of the file name. For example, report.final.pdf gives pdf,
        /// and a name without a dot gives an empty extension.
        /// </summary>
        public async Task<ContractAttachment> AddAttachmentAsync(string fileName, byte[] content)
        {
            if (!Type.CanEditContractAttachment)
            {
                throw new InvalidOperationException(
                    "Adding attachments is not allowed for this contract type");
            }

            var nameParts = fileName.Split('.');

            var extension = nameParts.Length > 1 ? nameParts[nameParts.Length - 1] : "";
            var file = await BlobFile.CreateNewFileAsync(
                _blobUploader,
                content,
                extension,
                NetworkStorageHash.ObjectType.GeneralBin,
                true);

            EditableContractAttachmentCollection attachmentCollection = null;

            // The business-layer attachment collection is loaded before the new item is added to
            // it.
            await CustomTaskScheduler.Schedule(() =>
            {
                attachmentCollection = _contractDraft.Attachments;

                if (!attachmentCollection.IsLoaded)
                {
                    attachmentCollection.LoadItems();
                }
            });

            // GetAttachments reads _contractDraft.Attachments. Filling the cache before
            // AddContractAttachment stops the new item being picked up there as well as by the Add
            // below.
            if (_attachments == null)
            {
                _attachments = await GetAttachments();
            }

            BlContractAttachment blAttachment = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The attachment is recorded with the caller's file name and the uploaded blob's
                // name.
                blAttachment = attachmentCollection.AddContractAttachment(fileName, file.Name);
            });

            var attachment = new ContractAttachment(blAttachment);
            _attachments.Add(attachment);

            return attachment;
        }

        /// <summary>
        /// Checks the contract-type permission, then removes the attachment from both the cache and
        /// the business-layer collection. This runs synchronously, not through the scheduler.
        /// </summary>
        public void RemoveAttachment(ContractAttachment attachment)
        {
            if (!Type.CanEditContractAttachment)
            {
                throw new InvalidOperationException(
                    "Removing attachments is not allowed for this contract type");
            }

            _attachments.Remove(attachment);

            _contractDraft.Attachments.RemoveContractAttachment(attachment.ContractAttachmentBl);
        }

        /// <summary>
        /// Returns null when no document file name is stored, including when the stored name is
        /// empty or only whitespace.
        /// </summary>
        public ContractDocument GetContractDocument()
        {
            ContractDocument document = null;

            if (!string.IsNullOrWhiteSpace(_contractDraft.ContractDocumentFileName))
            {
                document = new ContractDocument(_contractDraft.ContractDocumentName,
                    _contractDraft.ContractDocumentFileName);
            }

            return document;
        }

        /// <summary>
        /// Null content clears both stored names and returns null, and fileName is not used in that
        /// case. Otherwise the content is uploaded and its extension is derived the same way as for
        /// attachments. The draft then keeps the caller's file name as the document name and the
        /// blob name as the file name.
        /// </summary>
        public async Task<ContractDocument> SetContractDocumentAsync(string fileName, byte[] content)
        {
            if (!Type.CanEditContractDocument)
            {
                throw new InvalidOperationException(
                    "Changing contract document is not allowed for this contract type");
            }

            ContractDocument document = null;

            if (content == null)
            {
                _contractDraft.ContractDocumentFileName = null;
                _contractDraft.ContractDocumentName = null;
            }
            else
            {
                var nameParts = fileName.Split('.');
                var extension = nameParts.Length > 1 ? nameParts[nameParts.Length - 1] : "";
                var file = await BlobFile.CreateNewFileAsync(
                    _blobUploader,
                    content,
                    extension,
                    NetworkStorageHash.ObjectType.GeneralBin,
                    true);

                await CustomTaskScheduler.Schedule(() =>
                {
                    _contractDraft.ContractDocumentFileName = file.Name;
                    _contractDraft.ContractDocumentName = fileName;
                    document = new ContractDocument(fileName, file.Name);
                });
            }

            return document;
        }

        /// <summary>
        /// Callers invoke this inside a CustomTaskScheduler.Schedule callback, as CopyAsync does,
        /// because it loads business-layer collections directly.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static ContractDraft Create(
            BlContractDraft contractDraft,
            bool isCopy,
            ContractType contractType,
            Customer customer,
            CustomerActivity activity = null)
        {
            var additionalParticipants = contractDraft.AdditionalParticipants;
            additionalParticipants.LoadItems();

            // Participants are sorted by name, matching the insert position used by
            // AddAdditionalParticipants.
            var participants = additionalParticipants
                .Select(x => new Customer(x))
                .OrderBy(x => x.Name)
                .ToList();

            contractDraft.Attachments.LoadItems();

            EditableFormAnswer editableFormAnswer = null;

            // A stored form answer takes precedence. If there is none, a new answer is built from
            // the language's form definition. A draft with neither gets no form answer.
            if (contractDraft.FormAnswer != null)
            {
                editableFormAnswer = new EditableFormAnswer(
                    contractDraft.FormAnswer,
                    new FormDefinition(contractDraft.FormAnswer.FormDefinition));
            }
            else if (contractDraft.Language != null)
            {
                var formDefinition = contractDraft.Language.FormDefinition;
                var formAnswer = formDefinition.Fill();

                editableFormAnswer =
                    new EditableFormAnswer(formAnswer, new FormDefinition(formDefinition));
            }

            var result = new ContractDraft(contractDraft, isCopy, customer, activity)
            {
                _participantsId = new HashSet<int>(participants.Select(x => x.CustomerInternalId)),
                Type = contractType,
                Customer = new Customer(contractDraft.Customer),
                User = new User(contractDraft.User),
                Language =
                    contractDraft.Language == null ? null : new ContractTypeLanguage(contractDraft.Language),
                _editableFormAnswer = editableFormAnswer,
                _additionalParticipants = participants
            };

            // Only a brand-new draft that is not a copy receives the type's default validity
            // dates. It also takes the type's description when its own description is null or
            // empty. Stored drafts and copies keep their values.
            if (!contractDraft.ContractDraftInternalId.HasValue && !isCopy)
            {
                result.ValidFrom = contractType.BlContractType.DefaultValidFrom;
                result.ValidTill = contractType.BlContractType.DefaultValidTill;
                result.Description = string.IsNullOrEmpty(contractDraft.Description)
                    ? contractType.Description
                    : contractDraft.Description;
            }

            return result;
        }

        /// <summary>
        /// Reloads all state from a freshly fetched business-layer draft. It keeps Type and _isCopy,
        /// and clears the removal flag.
        /// </summary>
        [SchedulerInvocationRequired]
        private void InitContractDraft(BlContractDraft contractDraft)
        {
            // Unlike Create, this method leaves Type unchanged. The id set built here is replaced
            // below, once the participants are loaded.
            _participantsId = new HashSet<int>();

            var additionalParticipants = contractDraft.AdditionalParticipants;
            additionalParticipants.LoadItems();

            var participants = additionalParticipants
                .Select(x => new Customer(x))
                .OrderBy(x => x.Name)
                .ToList();

            contractDraft.Attachments.LoadItems();

            EditableFormAnswer editableFormAnswer = null;

            if (contractDraft.FormAnswer != null)
            {
                editableFormAnswer = new EditableFormAnswer(
                    contractDraft.FormAnswer,
                    new FormDefinition(contractDraft.FormAnswer.FormDefinition));
            }
            else if (contractDraft.Language != null)
            {
                var formDefinition = contractDraft.Language.FormDefinition;
                var formAnswer = formDefinition.Fill();

                editableFormAnswer =
                    new EditableFormAnswer(formAnswer, new FormDefinition(formDefinition));
            }

            _participantsId = new HashSet<int>(participants.Select(x => x.CustomerInternalId));
            // The wrapped draft is swapped for the reloaded one, so the write-through properties
            // now read and write the fresh instance.
            _contractDraft = contractDraft;
            Customer = new Customer(contractDraft.Customer);
            User = new User(contractDraft.User);
            Language =
                contractDraft.Language == null ? null : new ContractTypeLanguage(contractDraft.Language);
            _editableFormAnswer = editableFormAnswer;
            _additionalParticipants = participants;
            _attachments = null;
            _wasCurrentCustomerRemovedFromParticipants = false;
        }

        private void RaiseEditableFormAnswerChangedEvent()
        {
            // The handler is copied before it is posted, so a later unsubscribe does not affect
            // the posted call. It runs through the session's UI context, unlike the other events,
            // which are invoked directly on the calling thread.
            EventHandler handler = EditableFormAnswerChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => { handler(this, EventArgs.Empty); });
            }
        }

        private void RaiseContractDraftDeletedEvent()
        {
            if (ContractDraftDeleted != null)
            {
                ContractDraftDeleted.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseContractDraftCreatedEvent(ContractDraft contractDraft)
        {
            if (ContractDraftCreated != null)
            {
                ContractDraftCreated.Invoke(this, new ContractDraftCreatedEventArgs(contractDraft));
            }
        }

        /// <summary>
        /// Used only on the activity path. Any status other than InProgress throws.
        /// </summary>
        private void ThrowExceptionIfActivityNotRunning()
        {
            if (_activity.Status != ActivityStatus.InProgress)
            {
                throw new InvalidOperationException("Activity is not currently running");
            }
        }

        private async Task ThrowExceptionIfContractDraftNotValidAsFinalAsync()
        {
            var validation = await ValidateForFinalAsync();

            if (!validation.Result)
            {
                throw new InvalidOperationException("Not valid contract draft");
            }
        }

        private async Task ThrowExceptionIfContractDraftNotValidAsDraftAsync()
        {
            var validation = await ValidateForDraftAsync();

            if (!validation.Result)
            {
                throw new InvalidOperationException("Not valid contract draft");
            }
        }

        private void RaiseFinalContractCreatedEvent(FinalContract result)
        {
            if (FinalContractCreated != null)
            {
                FinalContractCreated.Invoke(this, new FinalContractCreatedEventArgs(result));
            }
        }

        private void RaiseParticipantRemovedEvent(Customer customer, int index)
        {
            if (ParticipantRemoved != null)
            {
                ParticipantRemoved.Invoke(this, new CollectionItemRemoveEventArgs<Customer>(customer, index));
            }
        }

        private void RaiseParticipantAddedEvent(Customer customer, int index)
        {
            if (ParticipantAdded != null)
            {
                ParticipantAdded.Invoke(this, new CollectionItemAddEventArgs<Customer>(customer, index));
            }
        }

        /// <summary>
        /// Runs on the scheduler and loads the business-layer attachment collection before wrapping
        /// each item. The list is returned to the caller to cache in _attachments.
        /// </summary>
        private async Task<List<ContractAttachment>> GetAttachments()
        {
            var attachments = new List<ContractAttachment>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blCollection = _contractDraft.Attachments;
                blCollection.LoadItems();

                attachments.AddRange(blCollection.Select(attachment => new ContractAttachment(attachment)));
            });

            return attachments;
        }
    }
}
