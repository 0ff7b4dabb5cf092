/*
 * Models requests to change customer data: a request row is loaded by id or built in memory for a
 * user and customer, with related users, customer, form answer and child collections resolved only
 * when first read. CustomerModificationRequestCollection lists the requests issued by one user,
 * newest first, and loads each item by first reading just its approval status to decide whether to
 * build a plain request or a CustomerModificationRequestDraft.
 * CustomerModificationRequestCollectionFilterBuilder narrows that list by status, full-text search
 * or an empty modified-customer column. A draft adds checks before handing itself to
 * CustomerModificationRepository to be saved, finalised or deleted, and exposes a lazily built
 * read-only system form definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
   public class CustomerModificationRequest
   {
      private const string CustomerModificationRequestStatement = @"
         select CustomerModificationRequest.CMR_ID as CustomerModificationRequestInternalId,
                CustomerModificationRequest.CMR_IssuedBy as IssuedBy,
                CustomerModificationRequest.CMR_IssuedAt as IssuedDateTime,
                CustomerModificationRequest.CMR_ApprovedBy as ApprovedBy,
                CustomerModificationRequest.CMR_ApprovedAt as ApprovedDateTime,
                CustomerModificationRequest.CMR_ApprovalStatus as ApprovalStatus,
                CustomerModificationRequest.CMR_ProcessingStatus as ApprovaProcessinglStatus,
                CustomerModificationRequest.CMR_ProcessedAt as ProcessedDate,
                CustomerModificationRequest.CMR_ModifiedCustomer as Customer,
                CustomerModificationRequest.FA_ID as AnswerInternalId
         from CustomerModificationRequest 
         where CustomerModificationRequest.CMR_ID = @cmrId";


      /// <summary>
      /// Every related object sits behind a Lazy so that loading or creating a request does not
      /// build users, customer, answer or collections until the matching property is read.
      /// </summary>
      private Lazy<CustomerModificationCollection> _modifications;
      private Lazy<CustomerToSalesTeamAssignmentCollection> _customerToSalesTeamAssignments;
      private Lazy<User> _issuedBy;
      private Lazy<User> _approvedBy;
      private Lazy<Customer> _customer;
      private Lazy<FormAnswer> _formAnswer;

      /// <summary>
      /// Loads an existing request; a missing row raises RecordNotFoundException before any field
      /// is set.
      /// </summary>
      internal CustomerModificationRequest(int customerModificationRequestInternalId)
      {
         using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CustomerModificationRequestStatement,
            true,
            new DbIntParameter("cmrId", customerModificationRequestInternalId)))
         {
            if (dataReader == null)
            {
               throw new RecordNotFoundException();
            }

            this.FillFieldsFromDataReader(dataReader);
         }
         // The collections are created after the fields are filled, since their factories read
         // IssuedBy from this instance when first evaluated.
         this.InitCollection();
      }

      /// <summary>
      /// Builds an unsaved request: the id is null until persisted, and the approval status starts
      /// at Draft with processing status Created.
      /// </summary>
      internal CustomerModificationRequest(User user, Customer customer)
      {
         this.CustomerModificationRequestInternalId = null;
         this.IssuedDateTime = null;
         this._issuedBy = new Lazy<User>(() => user);
         this.ApprovedDateTime = null;
         this._approvedBy = new Lazy<User>(() => null);
         this.ApprovalStatus = CustomerApprovalStatus.Draft;
         this.ApprovaProcessinglStatus = CustomerApprovalProcessingStatus.Created;
         this._customer = new Lazy<Customer>(() => customer);
         this.InitCollection();
         this._formAnswer = new Lazy<FormAnswer>(() => null);
         this.ProcessedDate = null;
      }

      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         // A missing id becomes 0 and a missing issue time becomes DateTime.MinValue rather than
         // null, while approval and processing dates stay nullable.
         this.CustomerModificationRequestInternalId = dataReaderRow.GetIntValue("CustomerModificationRequestInternalId") ?? default(int);
         this.IssuedDateTime = dataReaderRow.GetDateTimeValue("IssuedDateTime") ?? default(DateTime);
         var issuedBy = dataReaderRow.GetIntValue("IssuedBy");
         // Only the id is captured here; the User is constructed on first access to IssuedBy, or
         // the result is null when the column was empty.
         this._issuedBy = new Lazy<User>(() => issuedBy.HasValue ? new User(issuedBy.Value) : null);
         this.ApprovedDateTime = dataReaderRow.GetDateTimeValue("ApprovedDateTime");
         var approvedBy = dataReaderRow.GetIntValue("ApprovedBy");
         this._approvedBy = new Lazy<User>(() => approvedBy.HasValue ? new User(approvedBy.Value) : null);
         var customerApprovalStatusToDbValueConverter = new CustomerApprovalStatusToDbValueConverter();
         this.ApprovalStatus = customerApprovalStatusToDbValueConverter.Convert(dataReaderRow.GetStringValue("ApprovalStatus"));
         var customerApprovalProcessingStatusToDbValueConverter = new CustomerApprovalProcessingStatusToDbValueConverter();
         this.ApprovaProcessinglStatus = customerApprovalProcessingStatusToDbValueConverter.Convert(dataReaderRow.GetStringValue("ApprovaProcessinglStatus"));
         this.ProcessedDate = dataReaderRow.GetDateTimeValue("ProcessedDate");
         var customerId = dataReaderRow.GetIntValue("Customer");
         this._customer = new Lazy<Customer>(() => customerId.HasValue ? new Customer(customerId.Value) : null);
         var answerInternalId = dataReaderRow.GetIntValue("AnswerInternalId");
         // RequestType is virtual, so when a CustomerModificationRequestDraft is being constructed
         // this call already returns the draft type and the first branch is taken.
         if (this.RequestType.Equals(CustomerModificationRequestType.CustomerModificationRequestDraft))
         {
            // The draft branch passes the issuing user, read from _issuedBy at the time the answer
            // is first requested, whereas the other branch passes null and a true flag in its
            // sixth argument.
            this._formAnswer = new Lazy<Forms.FormAnswer>(() => answerInternalId.HasValue ? new FormAnswer(answerInternalId.Value, this._issuedBy.Value, null, false, false, false, null) : null);
         }
         else
         {
            this._formAnswer = new Lazy<Forms.FormAnswer>(() => answerInternalId.HasValue ? new FormAnswer(answerInternalId.Value, null, null, false, false, true, null) : null);
         }
      }

      public int? CustomerModificationRequestInternalId
      {
         get;
         internal set;
      }

      public DateTime? IssuedDateTime
      {
         get;
         internal set;
      }

      /// <summary>
      /// Returns the plain request type; CustomerModificationRequestDraft overrides it, which also
      /// changes how FillFieldsFromDataReader builds the form answer.
      /// </summary>
      public virtual CustomerModificationRequestType RequestType
      {
         get
         {
            return CustomerModificationRequestType.CustomerModificationRequest;
         }
      }

      public User IssuedBy
      {
         get
         {
            return this._issuedBy.Value;
         }
      }

      public User ApprovedBy
      {
         get
         {
            return this._approvedBy.Value;
         }
      }

      public DateTime? ApprovedDateTime
      {
         get;
         internal set;
      }

      public CustomerApprovalStatus ApprovalStatus
      {
         get;
         internal set;
      }

      public CustomerApprovalProcessingStatus ApprovaProcessinglStatus
      {
         get;
         internal set;
      }

      public DateTime? ProcessedDate
      {
         get;
         internal set;
      }

      public CustomerModificationCollection Modifications
      {
         get
         {
            return this._modifications.Value;
         }
      }

      public CustomerToSalesTeamAssignmentCollection CustomerToSalesTeamAssignments
      {
         get
         {
            return this._customerToSalesTeamAssignments.Value;
         }
      }

      public Customer Customer
      {
         get
         {
            return this._customer.Value;
         }
      }

      /// <summary>
      /// Both collections receive this request and its issuing user; each is built only on the
      /// first read of Modifications or CustomerToSalesTeamAssignments.
      /// </summary>
      internal void InitCollection()
      {
         this._modifications = new Lazy<CustomerModificationCollection>(() => new CustomerModificationCollection(this, this.IssuedBy));
         this._customerToSalesTeamAssignments = new Lazy<CustomerToSalesTeamAssignmentCollection>(() => new CustomerToSalesTeamAssignmentCollection(this, this.IssuedBy));
      }

      public virtual FormAnswer FormAnswer
      {
         get
         {
            return this._formAnswer.Value;
         }
         internal set
         {
            // Setting the answer replaces any pending lazy load with an already known value, so a
            // later read returns exactly the assigned object, including null.
            this._formAnswer = new Lazy<FormAnswer>(() => value);
         }
      }
   }

   
   /// <summary>
   /// Lists the requests issued by one user, with each item loaded through Load when fetched by id
   /// or index.
   /// </summary>
   public class CustomerModificationRequestCollection : BusinessObjectCollection<int, CustomerModificationRequest>
   {
      /// <summary>
      /// Reads only the approval status, which is all Load needs to choose which class to
      /// construct.
      /// </summary>
      private const string CustomerModificationRequestApprovalStatusStatement = @"
         select CustomerModificationRequest.CMR_ApprovalStatus as ApprovalStatus
         from CustomerModificationRequest
         where CustomerModificationRequest.CMR_ID = @cmr_id";


      private readonly CustomerApprovalStatusToDbValueConverter _customerApprovalStatusToDbValueConverter;
      private readonly User _userOwner;


      internal CustomerModificationRequestCollection(User user)
         : base("CMR_ID", "CustomerModificationRequest")
      {
         this._customerApprovalStatusToDbValueConverter = new CustomerApprovalStatusToDbValueConverter();
         this._userOwner = user;
         // Every query made through this collection is limited to requests whose CMR_IssuedBy
         // equals the owner's id.
         AddDefaultCondition(" AND CMR_IssuedBy = @userID", new DbIntParameter("userID", user.UserInternalId));
         // Orders by the issue time converted to local time, descending, so the newest request
         // comes first.
         SetItemsOrder(new SortingDescription("datetime(CustomerModificationRequest.CMR_IssuedAt,'localtime')", SortingDirection.Descending));
      }

      protected override CustomerModificationRequest Load(int customerModificationRequestInternalId)
      {
         using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CustomerModificationRequestApprovalStatusStatement,
            true,
            new DbIntParameter("cmr_id", customerModificationRequestInternalId)))
         {
            // A Draft status yields a CustomerModificationRequestDraft bound to the collection
            // owner; any other status yields a plain request, whose constructor then queries the
            // full row again.
            var status = this._customerApprovalStatusToDbValueConverter.Convert(dataReader.GetStringValue("ApprovalStatus"));
            if (status == CustomerApprovalStatus.Draft)
            {
               return new CustomerModificationRequestDraft(customerModificationRequestInternalId, this._userOwner);
            }
            else
            {
               return new CustomerModificationRequest(customerModificationRequestInternalId);
            }
         }
      }

      public CustomerModificationRequest GetCustomerModificationRequest(int customerModificationRequestInternalId)
      {
         return this.GetObjectByInternalId(customerModificationRequestInternalId);
      }

      public CustomerModificationRequest GetContactAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      /// <summary>
      /// Hides the base method so callers pass this specific filter builder type.
      /// </summary>
      public new IEnumerable<int> LoadItems(CustomerModificationRequestCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }
   }

   public class CustomerModificationRequestCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      private const string CustomerApprovalStatusesMacro = "%CustomerApprovalStatuses%";
      /// <summary>
      /// The macro in this fragment is replaced with a quoted, comma-separated list of database
      /// status values.
      /// </summary>
      private const string OnlyModificationWithApprovalStatesStatement = @"
         and CustomerModificationRequest.CMR_ApprovalStatus in (%CustomerApprovalStatuses%)";

      public void FilterCustomerModificationRequestsWithStatuses(params CustomerApprovalStatus[] statuses)
      {
         var customerApprovalStatusConverter = new CustomerApprovalStatusToDbValueConverter();
         // Each status is converted to its database string and wrapped in single quotes; for
         // example, two statuses converting to A and B produce "in ('A','B')". No parameters are
         // added because the values are written into the SQL text.
         this.AddFilter(new Filter(OnlyModificationWithApprovalStatesStatement.Replace(CustomerApprovalStatusesMacro, string.Join(",", statuses.Select(x => "'" + customerApprovalStatusConverter.Convert(x) + "'"))),
            new DbParameter[] { }));
      }

      public void FilterCustomerModificationRequestsUsingFulltext(string searchText)
      {
         var fullTestSearchCustomerModificationRequest = new Infrastructure.Database.AdditionalObjects.Tables.FullTextSearchCustomerModificationRequest();

         // The search filter is matched against the request id column, so hits from the full-text
         // table are tied back to CustomerModificationRequest rows.
         this.AddFilter(fullTestSearchCustomerModificationRequest.GetFilter(searchText, "CustomerModificationRequest.CMR_ID"));
      }

      public void FilterNewCustomerModificationRequests()
      {
         // Keeps only requests whose CMR_ModifiedCustomer column is null, that is, requests not
         // tied to an existing customer record.
         this.AddFilter(new Filter(@" AND CMR_ModifiedCustomer is null", new DbParameter[] { }));
      }
   }

   /// <summary>
   /// A request still in Draft status that can be edited, saved again, finalised or deleted through
   /// the repository.
   /// </summary>
   public class CustomerModificationRequestDraft : CustomerModificationRequest
   {
      private readonly Lazy<Repository.CustomerModificationRepository> _customerModificationRepository;
      private readonly User _userOwner;
      private Lazy<FormDefinition> _formDefinition;
      /// <summary>
      /// Set from the constructor argument for new drafts and always false for drafts loaded from
      /// the database; RequiresApproval combines it with the approval flags of the children.
      /// </summary>
      private readonly bool _requiresApproval;

      internal CustomerModificationRequestDraft(int customerModificationRequestInternalId, User user)
         : base(customerModificationRequestInternalId)
      {
         this._customerModificationRepository = new Lazy<Repository.CustomerModificationRepository>(() => new Repository.CustomerModificationRepository());
         this._userOwner = user;
         this._requiresApproval = false;
         // Only prepares the lazy form definition; no form is fetched until FormDefinition is
         // read.
         this.InitData();
      }

      internal CustomerModificationRequestDraft(User user, Customer customer, bool requiresApproval)
         : base(user, customer)
      {
         this._customerModificationRepository = new Lazy<Repository.CustomerModificationRepository>(() => new Repository.CustomerModificationRepository());
         this._userOwner = user;
         this._requiresApproval = requiresApproval;
         this.InitData();
      }

      public override CustomerModificationRequestType RequestType
      {
         get
         {
            return CustomerModificationRequestType.CustomerModificationRequestDraft;
         }
      }

      public FormDefinition FormDefinition
      {
         get
         {
            return this._formDefinition.Value;
         }
      }

      public void Save()
      {
         // Throws unless the modifications are loaded and non-empty and no customer is attached;
         // for example, a draft with two loaded modifications and a null Customer passes.
         if (((!this.Modifications.IsDataLoaded || !this.Modifications.Any())) || (this.Customer != null))
         {
            throw new InvalidOperationException();
         }

         this._customerModificationRepository.Value.Save(this, null);
      }

      /// <summary>
      /// Unlike the parameterless overload, this one does not reject a draft that has a customer,
      /// but it requires the answer to belong to a form available at CusModificationRequest.
      /// </summary>
      public void Save(Forms.FormAnswer formAnswer)
      {
         if (((!this.Modifications.IsDataLoaded || !this.Modifications.Any())))
         {
            throw new InvalidOperationException();
         }

         if (!formAnswer.FormDefinition.AvailableAt.Equals(FormAvailableAt.CusModificationRequest))
         {
            throw new InvalidOperationException();
         }

         this._customerModificationRepository.Value.Save(this, formAnswer);
      }

      public CustomerModificationRequest SaveAsFinal()
      {
         // Proceeds when modifications are loaded and either at least one exists or a customer is
         // set; a loaded but empty draft for an existing customer is allowed, while an empty draft
         // with no customer throws.
         if (!this.Modifications.IsDataLoaded || (!this.Modifications.Any() && (this.Customer == null)))
         {
            throw new InvalidOperationException();
         }

         return this._customerModificationRepository.Value.SaveAsFinal(this, null);
      }

      /// <summary>
      /// Applies the same checks as the parameterless overload, then requires the answer's form to
      /// be available at CusModificationRequest and its Validate result to be true, in that order,
      /// before the repository finalises it.
      /// </summary>
      public CustomerModificationRequest SaveAsFinal(Forms.FormAnswer formAnswer)
      {
         if (!this.Modifications.IsDataLoaded || (!this.Modifications.Any() && (this.Customer == null)))
         {
            throw new InvalidOperationException();
         }

         if (!formAnswer.FormDefinition.AvailableAt.Equals(FormAvailableAt.CusModificationRequest))
         {
            throw new InvalidOperationException();
         }

         if (!formAnswer.Validate().Result)
         {
            throw new InvalidOperationException();
         }

         return this._customerModificationRepository.Value.SaveAsFinal(this, formAnswer);
      }      

      public void Delete()
      {
         // Only a draft that has been persisted, and so has an id, can be deleted.
         if (!this.CustomerModificationRequestInternalId.HasValue)
         {
            throw new InvalidOperationException();
         }

         this._customerModificationRepository.Value.Delete(this);
      }     

      /// <summary>
      /// True if the draft was created as needing approval or any modification needs it; sales-team
      /// assignments count only when IsLoaded is already true, so they are not enumerated
      /// otherwise.
      /// </summary>
      internal bool RequiresApproval()
      {
         return this._requiresApproval
            || this.Modifications.Any(x => x.RequiresApproval)
            || (this.CustomerToSalesTeamAssignments.IsLoaded ? this.CustomerToSalesTeamAssignments.Any(x => x.RequiresApproval) : false);
      }

      private void InitData()
      {
         // Fetches the system form for the owner only on first access and, when one exists,
         // forbids saving and deleting its answers and marks them all read-only; a missing form is
         // returned as null.
         this._formDefinition = new Lazy<FormDefinition>(() =>
         {
            var formRepository = new Forms.Repository.SystemFormRepository();
            var formDefinition = formRepository.GetSystemCusModificationRequestForm(_userOwner);
            if (formDefinition != null)
            {
               formDefinition.AllowedAnswersSave = false;
               formDefinition.AllowedAnswersDelete = false;
               formDefinition.ReadOnlyAllAnswers = true;
            }
            return formDefinition;
         });
      }
   }
}
