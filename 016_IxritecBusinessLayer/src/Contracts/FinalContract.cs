using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Contracts.Repository;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Class representing dokončená smlouva.
  /// </summary>
  public class FinalContract
  {
    /// <summary>
    /// The left join keeps a contract that has no form answer, with AnswerInternalId then null. If
    /// there are several answers the join yields several rows, and only the top one is read.
    /// </summary>
    private const string FinalContractStatement = @"
         select Contract.CNT_ID as FinalContractInternalId,
                Contract.CNT_MainCustomer as MainCustomerId,
                Contract.CNT_Creator as Creator,
                Contract.CT_ID as ContractTypeId,
                Contract.CTL_ID as ContractTypeLocalizationId,
                Contract.CNT_RealID as Id,
                Contract.CNT_Description as Description,
                Contract.CNT_Status as Status,
                Contract.CNT_ValidFrom as ValidFrom,
                Contract.CNT_ValidTill as ValidTill,
                Contract.CNT_Document_StorageFileName as Document,
                Contract.CNT_DocumentName as DocumentName,
                Contract.CNT_Note as Note,
                FormAnswer.FA_ID as AnswerInternalId
         from Contract
            left outer join FormAnswer
              on FormAnswer.CNT_ID = Contract.CNT_ID
         where Contract.CNT_ID = @cntId";

    private readonly Lazy<CopyContractRepository> _copyContractRepository;
    private readonly Lazy<ReadOnlyContractAttachmentCollection> _attachments;
    private readonly Lazy<ReadOnlyContractAdditionalParticipantCollection> _additionalParticipants;

    private Lazy<ContractType> _contractType;
    private Lazy<ContractTypeLanguage> _contractTypeLanguage;
    private Lazy<Customer> _customer;
    private Lazy<User> _creator;
    private Lazy<FormAnswer> _formAnswer;

    /// <summary>
    /// Reads the contract row right away and throws RecordNotFoundException if it does not exist;
    /// the related objects are only loaded when first accessed.
    /// </summary>
    internal FinalContract(int finalContractInternalId)
    {
      Database db = DatabaseContext.Current.Database;
      FinalContractInternalId = finalContractInternalId;

      using (DbDataReaderRow dataReaderRow = db.ExecuteQueryTopOne(FinalContractStatement,
        new DbParameter[]
        {
          new DbIntParameter("cntId", finalContractInternalId)
        }))
      {
        if (dataReaderRow == null)
        {
          throw new RecordNotFoundException();
        }

        FillFieldsFromDataReader(dataReaderRow);
      }

      // These are created after the row has been read, so the collections get the contract id from
      // the row.
      _copyContractRepository = new Lazy<CopyContractRepository>(() => new CopyContractRepository());
      _attachments = new Lazy<ReadOnlyContractAttachmentCollection>(() => new ReadOnlyContractAttachmentCollection(this));
      _additionalParticipants = new Lazy<ReadOnlyContractAdditionalParticipantCollection>(() => new ReadOnlyContractAdditionalParticipantCollection(this));
    }

    /// <summary>
    /// Gets a value indicating the internal identifier of final contract.
    /// </summary>
    public int FinalContractInternalId { get; private set; }

    /// <summary>
    /// Gets a value indicating identifier (název smlouvy).
    /// </summary>
    public string Id { get; private set; }

    /// <summary>
    /// Gets a value indicating description of the contract.
    /// </summary>
    public string Description { get; private set; }

    /// <summary>
    /// Gets a value indicating type of the contract.
    /// </summary>
    public ContractType Type => _contractType.Value;

    /// <summary>
    /// Gets a value indicating language of the contract.
    /// </summary>
    public ContractTypeLanguage Language => _contractTypeLanguage.Value;

    /// <summary>
    /// Gets a value indicating contract validity from.
    /// </summary>
    public DateTime? ValidFrom { get; private set; }

    /// <summary>
    /// Gets a value indicating contract validity till.
    /// </summary>
    public DateTime? ValidTill { get; private set; }

    /// <summary>
    /// Gets a value indicating note of the contract.
    /// </summary>
    public string Note { get; private set; }

    /// <summary>
    /// Gets a value indicating contract main participant.
    /// </summary>
    public Customer Customer => _customer.Value;

    /// <summary>
    /// Gets a value indicating user who created contract.
    /// </summary>
    public User User => _creator.Value;

    /// <summary>
    /// Gets a value indicating contract answer.
    /// </summary>
    public FormAnswer FormAnswer => _formAnswer.Value;

    /// <summary>
    /// Gets a value indicating contract document name.
    /// </summary>
    public string ContractDocumentName { get; private set; }

    /// <summary>
    /// Gets a value indicating contract document file name.
    /// </summary>
    public string ContractDocumentFileName { get; private set; }

    /// <summary>
    /// Gets a value indicating contract status.
    /// </summary>
    public ContractStatus Status { get; private set; }

    /// <summary>
    /// Gets a value indicating contract collection of attachments.
    /// </summary>
    public ReadOnlyContractAttachmentCollection Attachments => _attachments.Value;

    /// <summary>
    /// Gets a value indicating contract collection of additional participants.
    /// </summary>
    public ReadOnlyContractAdditionalParticipantCollection AdditionalParticipants => _additionalParticipants.Value;

    /// <summary>
    /// Creates and clears new copy of the contract.
    /// </summary>
    /// <param name="activity">The activity.</param>
    /// <returns>Clone of the contract.</returns>
    public ContractDraft Copy(CustomerActivity activity)
    {
      // The copy is tied to the activity and its user; this throws if activity is null.
      return _copyContractRepository.Value.Copy(activity.User, activity, Customer, FinalContractInternalId, FormAnswer);
    }

    /// <summary>
    /// Creates and clears new copy of the contract.
    /// </summary>
    /// <param name="user">The current user.</param>
    /// <returns>Clone of the contract.</returns>
    public ContractDraft Copy(User user)
    {
      // Copies without an activity, with null passed in its place.
      return _copyContractRepository.Value.Copy(user, null, Customer, FinalContractInternalId, FormAnswer);
    }

    private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
    {
      // A null id from the row would become 0 here.
      FinalContractInternalId = dataReaderRow.GetIntValue("FinalContractInternalId").GetValueOrDefault();
      Id = dataReaderRow.GetStringValue("Id");
      Description = dataReaderRow.GetStringValue("Description");

      // handling DateTimes
      ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
      ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");

      Note = dataReaderRow.GetStringValue("Note");

      ContractDocumentName = dataReaderRow.GetStringValue("DocumentName");
      ContractDocumentFileName = dataReaderRow.GetStringValue("Document");

      // handling status
      ContractStatusToDbValueConverter contractStatusToDbValueConverter = new ContractStatusToDbValueConverter();
      // The status is stored as a string and turned into ContractStatus by the converter.
      Status = contractStatusToDbValueConverter.Convert(dataReaderRow.GetStringValue("Status"));

      // Mapping properties to business objects
      int? customerId = dataReaderRow.GetIntValue("MainCustomerId");
      // If there is no main customer id, Customer is null and no query runs.
      _customer = new Lazy<Customer>(() => customerId == null ? null : new Customer(customerId.Value));

      int? userId = dataReaderRow.GetIntValue("Creator");
      // The creator is null when there is no user id or that user no longer exists, so a deleted
      // creator does not cause a load failure.
      _creator = new Lazy<User>(() => userId == null || !User.CheckIfExists(userId.Value) ? null : new User(userId.Value));

      int? typeId = dataReaderRow.GetIntValue("ContractTypeId");
      // The type is loaded with the customer and creator resolved first, and either of them may be
      // null.
      _contractType = new Lazy<ContractType>(() => typeId == null ? null : new ContractType(typeId.Value, _customer.Value, _creator.Value));

      int? languageId = dataReaderRow.GetIntValue("ContractTypeLocalizationId");
      // The language needs both the type id and the language id; if either is missing, Language is
      // null.
      _contractTypeLanguage = new Lazy<ContractTypeLanguage>(() => languageId == null || typeId == null ? null : new ContractTypeLanguage(typeId.Value, languageId.Value, _customer.Value, _creator.Value));

      // odpoved
      int? answerInternalId = dataReaderRow.GetIntValue("AnswerInternalId");
      // The answer is null when the join found no FormAnswer row.
      _formAnswer = new Lazy<FormAnswer>(() => answerInternalId == null ? null : new FormAnswer(answerInternalId.Value, null, null, false, false, true, null));
    }
  }
}
