/*
 * Holds one editable contract in draft status, either loaded from the database by its internal id
 * or started empty for a customer and user, and saves it through the contract repository as a
 * draft or as a submitted final contract. Related objects (customer, creator, type, language, form
 * answer, attachments, participants) sit in Lazy wrappers, so their database reads happen only on
 * first access. The save methods check mandatory fields first, then a per-instance final flag.
 * Once SaveAsFinal succeeds, the same instance refuses further saves and deletion. Copying and
 * deletion go through repositories, and validation is delegated to the validation repository.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Contracts.Repository;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts
{
    /// <summary>
    /// Represents a contract draft, which is contract in the "Draft" status. Contract in this status is not final,
    /// it may be further edited. It may be deleted only by the user who created it - see <see cref="User"/>.
    /// </summary>
    public class ContractDraft
        {
            /// <summary>
            /// Reads one contract by CNT_ID. The left outer join keeps the contract row when no
            /// FormAnswer points at it; AnswerInternalId then comes back null and FormAnswer stays
            /// null. The column aliases must match the names read in FillFieldsFromDataReader.
            /// </summary>
            private const string ContractDraftStatement = @"
                select Contract.CNT_ID as ContractDraftInternalId,
                       Contract.CNT_MainCustomer as MainCustomerId,
                       Contract.CNT_Creator as Creator,
                       Contract.CT_ID as ContractTypeId,
                       Contract.CTL_ID as ContractTypeLocalizationId,
                       Contract.CNT_RealID as Id,
                       Contract.CNT_Description as Description,
                       Contract.CNT_ValidFrom as ValidFrom,
                       Contract.CNT_ValidTill as ValidTill,
                       Contract.CNT_Note as Note,
                       Contract.CNT_Document_StorageFileName as Document,
                       Contract.CNT_DocumentName as DocumentName,
                       FormAnswer.FA_ID as AnswerInternalId 
                from Contract
                   left outer join FormAnswer
                     on FormAnswer.CNT_ID = Contract.CNT_ID
                where Contract.CNT_ID = @cntId";

            /// <summary>
            /// Repositories and child collections are created on first use; the two collections
            /// receive this draft as their owner.
            /// </summary>
            private readonly Lazy<ContractRepository> _contractRepository;
            private readonly Lazy<CopyContractRepository> _copyContractRepository;
            private readonly Lazy<EditableContractAttachmentCollection> _attachments;
            private readonly Lazy<EditableContractAdditionalParticipantCollection> _additionalParticipants;
            private readonly Lazy<ValidationRepository> _validationRepository;
                        
            /// <summary>
            /// These wrappers are replaced after construction by the Language setter, the save
            /// methods and FillFieldsFromDataReader, so they cannot be readonly.
            /// </summary>
            private Lazy<ContractType> _contractType;
            private Lazy<ContractTypeLanguage> _contractTypeLanguage;
            private Lazy<Customer> _customer;
            private Lazy<User> _creator;
            private Lazy<FormAnswer> _formAnswer;

            /// <summary>
            /// Set only by a successful SaveAsFinal. It lives on this instance alone, so a draft
            /// loaded afresh from the database starts with it false.
            /// </summary>
            private bool _isSaveAsFinal;

            /// <summary>
            /// FillFieldsFromDataReader writes these fields directly, so loading a draft does not
            /// go through the upload permission check in the property setters.
            /// </summary>
            private string _contractDocumentName;
            private string _contractDocumentFileName;

            /// <summary>
            /// Loads an existing draft and throws RecordNotFoundException when no Contract row has
            /// the given CNT_ID; in that case the repositories and collections are never set up.
            /// </summary>
            internal ContractDraft(int contractDraftInternalId)
            {
                var database = DatabaseContext.Current.Database;
                ContractDraftInternalId = contractDraftInternalId;

                using (var dataReaderRow = database.ExecuteQueryTopOne(ContractDraftStatement, true,
                                                         new DbIntParameter("cntId", contractDraftInternalId)))
                {
                    if (dataReaderRow == null)
                    {
                        throw new RecordNotFoundException();
                    }

                    // Related objects are only wrapped in Lazy here; their own constructors run
                    // their queries when first read.
                    FillFieldsFromDataReader(dataReaderRow);
                }

                _contractRepository = new Lazy<ContractRepository>(() => new ContractRepository());
                _copyContractRepository = new Lazy<CopyContractRepository>(() => new CopyContractRepository());
                _attachments = new Lazy<EditableContractAttachmentCollection>(() => new EditableContractAttachmentCollection(this));
                _additionalParticipants = new Lazy<EditableContractAdditionalParticipantCollection>(() => new EditableContractAdditionalParticipantCollection(this));
                _validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());
            }

            /// <summary>
            /// Starts a new draft: ContractDraftInternalId stays null, type, language and form
            /// answer are null until set, and customer and creator are the passed objects.
            /// </summary>
            internal ContractDraft(Customer customer, User user)
            {
                _customer = new Lazy<Customer>(() => customer);
                _formAnswer = new Lazy<FormAnswer>(() => null);
                _contractType = new Lazy<ContractType>(() => null);
                _contractTypeLanguage = new Lazy<ContractTypeLanguage>(() => null);
                _creator = new Lazy<User>(() => user);
                _contractRepository = new Lazy<ContractRepository>(() => new ContractRepository());
                _copyContractRepository = new Lazy<CopyContractRepository>(() => new CopyContractRepository());
                _attachments = new Lazy<EditableContractAttachmentCollection>(() => new EditableContractAttachmentCollection(this));
                _additionalParticipants = new Lazy<EditableContractAdditionalParticipantCollection>(() => new EditableContractAdditionalParticipantCollection(this));
                _validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());
            }

            /// <summary>
            /// Null for a draft built by the customer/user constructor; Copy returns null while it
            /// has no value.
            /// </summary>
            public int? ContractDraftInternalId { get; internal set; }
            public string Id { get; set; }
            public string Description { get; set; }
            public ContractType Type { get { return _contractType.Value; } }

            /// <summary>
            /// Setting Language also replaces the contract type with value.ContractType. That read
            /// is deferred until Type is first accessed.
            /// </summary>
            [MandatoryField]
            public ContractTypeLanguage Language
            {
                get { return _contractTypeLanguage.Value; }
                set
                {
                    _contractTypeLanguage = new Lazy<ContractTypeLanguage>(() => value);
                    _contractType = new Lazy<ContractType>(() => value.ContractType);
                }
            }

            public DateTime? ValidFrom { get; set; }
            public DateTime? ValidTill { get; set; }
            public string Note { get; set; }
            public Customer Customer { get { return _customer.Value; } }
            public User User { get { return _creator.Value; } }
            public FormAnswer FormAnswer { get { return _formAnswer.Value; } }
            public EditableContractAttachmentCollection Attachments { get { return _attachments.Value; } }
            public EditableContractAdditionalParticipantCollection AdditionalParticipants { get { return _additionalParticipants.Value; } }

            /// <summary>
            /// Can be set only when the draft's Type allows contract document upload; otherwise it
            /// throws InvalidOperationException. Type comes from Language, so on a new draft
            /// Language must be set first.
            /// </summary>
            public string ContractDocumentName
            {
                get { return _contractDocumentName; }
                set
                {
                    if (!Type.AllowUploadContractDocument)
                    {
                        throw new InvalidOperationException();
                    }

                    _contractDocumentName = value;
                }
            }

            /// <summary>
            /// Follows the same upload rule as ContractDocumentName.
            /// </summary>
            public string ContractDocumentFileName
            {
                get { return _contractDocumentFileName; }
                set
                {
                    if (!Type.AllowUploadContractDocument)
                    {
                        throw new InvalidOperationException();
                    }

                    _contractDocumentFileName = value;
                }
            }

            /// <summary>
            /// Submits through a customer activity. It checks mandatory fields, refuses a draft
            /// already saved as final, saves with status Submitted under activity.User, then
            /// records formAnswer and marks this instance final. Unlike the User overload, it does
            /// not call ValidateForFinal itself.
            /// </summary>
            public FinalContract SaveAsFinal(CustomerActivity activity, FormAnswer formAnswer)
            {
                var checkFields = new CheckFields();
                if (!checkFields.AreMandatoryFieldsFilled(this))
                {
                    throw new System.InvalidOperationException("Mandatory field not filled !");
                }

                if (_isSaveAsFinal)
                {
                    throw new System.InvalidOperationException("Contract is save as final !");
                }

                var finalContract = _contractRepository.Value.Save(activity.User, activity, this, formAnswer, ContractStatus.Submitted);
                _formAnswer = new Lazy<FormAnswer>(() => formAnswer);
                // The creator is taken from the saving user only when no creator wrapper exists.
                if (_creator == null)
                {
                    _creator = new Lazy<User>(() => activity.User);
                }

                _isSaveAsFinal = true;

                return finalContract;
            }

            /// <summary>
            /// Returns a ContractValidation whose Result decides whether the save overloads that
            /// call these two methods go ahead.
            /// </summary>
            public ContractValidation ValidateForFinal(FormAnswer formAnswer)
            {
                return _validationRepository.Value.ValidateForFinal(this, formAnswer);
            }

            public ContractValidation ValidateForDraft(FormAnswer formAnswer)
            {
                return _validationRepository.Value.ValidateForDraft(this, formAnswer);
            }

            /// <summary>
            /// Runs the same sequence as the activity overload and passes no activity to the
            /// repository. It adds a ValidateForFinal check: a false Result throws
            /// InvalidOperationException before anything is saved.
            /// </summary>
            public FinalContract SaveAsFinal(User user, FormAnswer formAnswer)
            {
                var checkFields = new CheckFields();
                if (!checkFields.AreMandatoryFieldsFilled(this))
                {
                    throw new System.InvalidOperationException("Mandatory field not filled !");
                }

                if (_isSaveAsFinal)
                {
                    throw new System.InvalidOperationException("Contract is save as final !");
                }

                if (!ValidateForFinal(formAnswer).Result)
                {
                    throw new InvalidOperationException();
                }

                // All checks run before the repository save, so a failed check leaves
                // _isSaveAsFinal false and skips the save.
                var finalContract = _contractRepository.Value.Save(user, null, this, formAnswer, ContractStatus.Submitted);
                _formAnswer = new Lazy<FormAnswer>(() => formAnswer);
                if (_creator == null)
                {
                    _creator = new Lazy<User>(() => user);
                }

                _isSaveAsFinal = true;

                return finalContract;
            }

            /// <summary>
            /// Saves with status Draft and leaves _isSaveAsFinal false, so the draft can be saved
            /// again. This overload runs ValidateForDraft and throws when its Result is false.
            /// </summary>
            public void SaveAsDraft(CustomerActivity activity, FormAnswer formAnswer)
            {
                var checkFields = new CheckFields();
                if (!checkFields.AreMandatoryFieldsFilled(this))
                {
                    throw new System.InvalidOperationException("Mandatory field not filled !");
                }

                if (_isSaveAsFinal)
                {
                    throw new System.InvalidOperationException("Contract is save as final !");
                }

                if (!ValidateForDraft(formAnswer).Result)
                {
                    throw new InvalidOperationException();
                }

                _contractRepository.Value.Save(activity.User, activity, this, formAnswer, ContractStatus.Draft);
                _formAnswer = new Lazy<FormAnswer>(() => formAnswer);
                if (_creator == null)
                {
                    _creator = new Lazy<User>(() => activity.User);
                }
            }

            /// <summary>
            /// Saves as a draft without an activity. Unlike the activity overload, it skips
            /// ValidateForDraft and checks only mandatory fields and the final flag.
            /// </summary>
            public void SaveAsDraft(User user, FormAnswer formAnswer)
            {
                var checkFields = new CheckFields();
                if (!checkFields.AreMandatoryFieldsFilled(this))
                {
                    throw new System.InvalidOperationException("Mandatory field not filled !");
                }

                if (_isSaveAsFinal)
                {
                    throw new System.InvalidOperationException("Contract is save as final !");
                }

                _contractRepository.Value.Save(user, null, this, formAnswer, ContractStatus.Draft);
                _formAnswer = new Lazy<FormAnswer>(() => formAnswer);
                if (_creator == null)
                {
                    _creator = new Lazy<User>(() => user);
                }
            }

            /// <summary>
            /// Asks the copy repository to duplicate the stored contract with this draft's customer
            /// and form answer, and returns null when ContractDraftInternalId has no value. Reading
            /// Customer and FormAnswer here can trigger their lazy loads.
            /// </summary>
            public ContractDraft Copy(CustomerActivity activity)
            {
                ContractDraft copy = null;

                if (ContractDraftInternalId.HasValue)
                {
                    copy = _copyContractRepository.Value.Copy(activity.User, activity, Customer, ContractDraftInternalId.Value, FormAnswer);
                }

                return copy;
            }

            public ContractDraft Copy(User user)
            {
                ContractDraft copy = null;

                if (ContractDraftInternalId.HasValue)
                {
                    copy = _copyContractRepository.Value.Copy(user, null, Customer, ContractDraftInternalId.Value, FormAnswer);
                }

                return copy;
            }

            /// <summary>
            /// Only the creator may delete: a user with a different UserInternalId gets
            /// InvalidOperationException. When User is null, as happens after loading when the
            /// Creator column is null or CheckIfExists fails, the ownership check is skipped. A
            /// draft this instance saved as final cannot be deleted.
            /// </summary>
            public void Delete(User user)
            {
                if (User != null && User.UserInternalId != user.UserInternalId)
                {
                    throw new InvalidOperationException();
                }

                if (_isSaveAsFinal)
                {
                    throw new System.InvalidOperationException("Contract is save as final !");
                }

                _contractRepository.Value.Delete(this);
            }

            /// <summary>
            /// Maps one reader row onto the draft. Scalar columns are copied at once. Each
            /// referenced object goes into a Lazy that captures its id, so for example a null
            /// MainCustomerId gives a null Customer without any query.
            /// </summary>
            private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
            {
                ContractDraftInternalId = dataReaderRow.GetIntValue("ContractDraftInternalId");
                Id = dataReaderRow.GetStringValue("Id", true);
                Description = dataReaderRow.GetStringValue("Description", true);                
                ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
                ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
                Note = dataReaderRow.GetStringValue("Note", true);

                int? customerId = dataReaderRow.GetIntValue("MainCustomerId");
                _customer = new Lazy<Customer>(() => customerId.HasValue ? new Customer(customerId.Value) : null);

                int? userId = dataReaderRow.GetIntValue("Creator");
                // The creator is null both when the column is null and when User.CheckIfExists
                // reports the id missing.
                _creator = new Lazy<User>(() => userId.HasValue && User.CheckIfExists(userId.Value) ? new User(userId.Value) : null);

                int? typeId = dataReaderRow.GetIntValue("ContractTypeId");
                // Type and Language are built with the customer and creator, so the first access
                // to either also forces those two lazies.
                _contractType = new Lazy<ContractType>(() => typeId.HasValue ? new ContractType(typeId.Value, _customer.Value, _creator.Value) : null);

                int? languageId = dataReaderRow.GetIntValue("ContractTypeLocalizationId");
                // Language needs both the type id and the localization id; if either is null,
                // Language is null.
                _contractTypeLanguage = new Lazy<ContractTypeLanguage>(() => languageId.HasValue && typeId.HasValue
                                                                                ? new ContractTypeLanguage(typeId.Value,
                                                                                                           languageId.Value, _customer.Value, _creator.Value)
                                                                                : null);

                int? answerInternalId = dataReaderRow.GetIntValue("AnswerInternalId");
                // Passes the creator and fixed null/false arguments to the FormAnswer constructor;
                // when there is no answer row, FormAnswer is null.
                _formAnswer = new Lazy<FormAnswer>(() => answerInternalId.HasValue ? new FormAnswer(answerInternalId.Value, _creator.Value,
                                                                                                    null,false,false,false,null) : null);

                _contractDocumentName = dataReaderRow.GetStringValue("DocumentName", true);
                _contractDocumentFileName = dataReaderRow.GetStringValue("Document", true);
            }
        }
}
