/*
 * Loads one answer to a form from the database, either by its string temporary id
 * (TemporaryFormAnswer joined to FormAnswer and ApprovalItem) or by its integer answer id, or
 * builds a new unsaved answer from objects supplied by the caller. Related objects such as users,
 * customer, activity, trip, recommendation and form definition sit behind Lazy wrappers, so each
 * is read only on first access. The question collection and the repositories are lazy too and
 * receive this instance. Edit must run before changes to an answer not opened from a temporary id,
 * because it assigns the temporary id and initializes temporary tables. The save and delete
 * methods check read-only state, validation, permissions and preview mode before calling
 * FormAnswerRepository.
 */
namespace Ixritec.BusinessLayer.Forms
{
    using System;
    using System.Linq;
    using Codelists;
    using Users;
    using WorkingDay;
    using Activities;
    using Customers;
    using Recommendations;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using Repository;

    /// <summary>
    /// Represents form answer.
    /// </summary>
    public class FormAnswer
    {
        /// <summary>
        /// Reads a single posted answer by its integer id. EditableFormAnswers yields
        /// TemporaryAnswerId only when an editable row exists for the answer, and
        /// FillFieldsFromDataReader uses that to decide read-only mode. The outer join to
        /// ApprovalItem leaves ApprovalStatus null when there is no approval row.
        /// </summary>
        private const string FormAnswerStatement = @"
         select FormAnswer.FA_ID as AnswerInternalId,
                FormAnswer.FRM_ID as FormDefinitionId,
                FormAnswer.FA_Posted as Posted,
                FormAnswer.CUS_ID as CustomerId,
                FormAnswer.USR_ID as UserId,
                FormAnswer.APP_ID as ActivityId,
                FormAnswer.FA_Status as Status,
                FormAnswer.FA_Signature as Signature,
                EditableFormAnswers.ANS_ID as TemporaryAnswerId,
                FormAnswer.TRIP_ID as TripId,
                ApprovalItem.AI_ApprovalStatus as ApprovalStatus,
                FormAnswer.REC_ID as RecommendationId,
                FormAnswer.AD_ID as ActiveDeploymentInternalId,
                FormAnswer.FA_LastChanged as LastChanged
           from FormAnswer
               left join EditableFormAnswers
                      on EditableFormAnswers.ANS_ID = FormAnswer.FA_ID
               left outer join ApprovalItem
                      on ApprovalItem.FA_ID = FormAnswer.FA_ID
          where FormAnswer.FA_ID = @answerId";

        /// <summary>
        /// Starts from TemporaryFormAnswer, so a row is returned even before any FormAnswer exists.
        /// In that case every FormAnswer column, including AnswerInternalId, Posted, UserId,
        /// ActivityId and TripId, comes back null. The owner user and owner activity come from the
        /// temporary row, while the posting user and activity come from FormAnswer.
        /// ActiveDeploymentInternalId is not selected, so the temporary path takes it from the form
        /// definition instead.
        /// </summary>
        private const string FormTemporaryAnswerStatement = @"
         select TemporaryFormAnswer.AnswerInternalId as TemporaryAnswerInternalId,
                TemporaryFormAnswer.FormInternalId as FormDefinitionId,
                TemporaryFormAnswer.CustomerInternalId as CustomerId,
                TemporaryFormAnswer.UserInternalId as UserOwnerId,
                TemporaryFormAnswer.ActivityInternalId as ActivityOwnerId,
                TemporaryFormAnswer.Signature as Signature,
                FormAnswer.FA_ID as AnswerInternalId,
                FormAnswer.FA_Posted as Posted,
                FormAnswer.USR_ID as UserId,
                FormAnswer.APP_ID as ActivityId,
                FormAnswer.TRIP_ID as TripId,
                ApprovalItem.AI_ApprovalStatus as ApprovalStatus,
                FormAnswer.REC_ID as RecommendationId,
                FormAnswer.FA_LastChanged as LastChanged
           from TemporaryFormAnswer
               left outer join FormAnswer
                 on FormAnswer.FA_ID = TemporaryFormAnswer.AnswerInternalId
               left outer join ApprovalItem
                 on ApprovalItem.FA_ID = FormAnswer.FA_ID
          where TemporaryFormAnswer.AnswerInternalId = @temporaryAnswerId";
        
        /// <summary>
        /// Used only by CheckIfExists; it returns a row exactly when a temporary answer with that
        /// id exists, whether or not a FormAnswer row exists for it.
        /// </summary>
        private const string CheckFormAnswerStatement = @"
         select 1
           from TemporaryFormAnswer
          where TemporaryFormAnswer.AnswerInternalId = @temporaryAnswerId";

        /// <summary>
        /// The repositories and question collection are built on first access, not in the
        /// constructors, so they see the fields the constructors have already filled.
        /// </summary>
        private readonly Lazy<CopyFormAnswerRepository> _copyFormAnswerRepository;
        private readonly Lazy<FormQuestionCollection> _formQuestionCollection;
        private readonly Lazy<FormAnswerRepository> _formAnswerRepository;
        /// <summary>
        /// True only for the constructor taking a temporary id. Edit then skips creating a
        /// temporary id and temporary tables, because the record already lives in
        /// TemporaryFormAnswer.
        /// </summary>
        private readonly bool _isCreatedFromTemporary;
        /// <summary>
        /// The owner user and owner activity are the context in which the answer is opened, kept
        /// apart from _user and _activity, which record who and what posted it. They feed
        /// FormDefinition creation, read-only evaluation, cost center tracking and Save.
        /// </summary>
        private Lazy<User> _userOwner;
        private Lazy<CustomerActivity> _activityOwner;
        /// <summary>
        /// Not readonly because the fill methods assign these wrappers after construction has
        /// begun.
        /// </summary>
        private Lazy<FormDefinition> _formDefinition;
        private Lazy<User> _user;
        private Lazy<Customer> _customer;
        private Lazy<CustomerActivity> _activity;
        private Lazy<Trip> _trip;
        private Lazy<Recommendation> _recommendation;
        /// <summary>
        /// Backing store for Signature; the fill methods write it directly, so loading a row does
        /// not call UpdateAnswerSignature the way the Signature setter does.
        /// </summary>
        private byte[] _signature;
        
        /// <summary>
        /// Creates form answer for specific temporary identification.
        /// </summary>
        /// <param name="temporaryAnswerInternalId">Temporary answer identification.</param>
        /// <param name="parentCostCenter">Parent cost center of form cost center</param>
        /// <exception cref="RecordNotFoundException">
        /// Form answer could not be found for specified temporary identification.
        /// </exception>
        public FormAnswer(string temporaryAnswerInternalId, CodelistItem parentCostCenter = null)
        {
            // Every query in this class goes through the database of the current DatabaseContext.
            var database = DatabaseContext.Current.Database;
            
            // An answer opened by temporary id is already open for edit and may be both saved and
            // deleted. AllowedSave and AllowedDelete are set before the fill, because the fill
            // creates the FormDefinition, which copies them.
            this._isCreatedFromTemporary = true;
            this.IsOpenForEdit = true;
            this.TemporaryAnswerInternalId = temporaryAnswerInternalId;
            this.AllowedSave = true;
            this.AllowedDelete = true;
            
            // ExecuteQueryTopOne gives null when no row matches, and the using block disposes the
            // row after the fill. The lazy wrappers capture only ids extracted from it, never the
            // reader itself.
            using (var dataReaderRow = database.ExecuteQueryTopOne(
                FormAnswer.FormTemporaryAnswerStatement,
                true,
                new DbStringParameter("temporaryAnswerId", temporaryAnswerInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                
                // Besides setting fields, this creates the FormDefinition at once, and with it the
                // owner user, owner activity and customer. This happens because
                // ActiveDeploymentInternalId is read from the definition.
                this.FillFieldsFromTemporaryDataReader(dataReaderRow, parentCostCenter);
            }
            
            // Answers opened from a temporary id are always editable, whatever the stored status.
            this.IsReadOnly = false;
            // FormQuestionRepository is given this.Questions when first used, so touching it, for
            // example through Validate, also creates the question collection.
            this._formQuestionCollection = new Lazy<FormQuestionCollection>(() => new FormQuestionCollection(this));
            this._formAnswerRepository = new Lazy<FormAnswerRepository>(() => new FormAnswerRepository());
            this.FormQuestionRepository = new Lazy<FormQuestionRepository>(() => new FormQuestionRepository(this, this.Questions));
            this._copyFormAnswerRepository = new Lazy<CopyFormAnswerRepository>(() => new CopyFormAnswerRepository());
            this.FormTemporaryRepository = new Lazy<FormTemporaryRepository>(() => new FormTemporaryRepository(this));
        }
        
        /// <summary>
        /// Creates read only instance of form answer for specific answer identification.
        /// </summary>
        internal FormAnswer(
            int answerInternalId,
            User userOwner,
            CustomerActivity activityOwner,
            bool alowedSave,
            bool alowedDelete,
            bool? readOnly,
            CodelistItem parentCostCenter = null)
        {
            // Read-only state defaults to false when the field is not assigned.
            // FillFieldsFromDataReader computes it or copies the explicit flag.
            var database = DatabaseContext.Current.Database;
            
            this._isCreatedFromTemporary = false;
            // Set before the fill so the FormDefinition later built by the lazy wrapper copies
            // these permissions.
            this.AllowedSave = alowedSave;
            this.AllowedDelete = alowedDelete;
            
            // Must precede the fill: when readOnly is null, FillFieldsFromDataReader reads
            // _userOwner.Value and _activityOwner.Value, and an unassigned field would throw
            // there.
            this._userOwner = new Lazy<User>(() => userOwner);
            this._activityOwner = new Lazy<CustomerActivity>(() => activityOwner);

            using (var dataReaderRow = database.ExecuteQueryTopOne(
                FormAnswer.FormAnswerStatement,
                true,
                new DbIntParameter("answerId", answerInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                
                // A null readOnly asks the fill to derive read-only mode from owners, status and
                // editable rows; a value forces it.
                this.FillFieldsFromDataReader(dataReaderRow, readOnly, parentCostCenter);
            }

            this._formQuestionCollection = new Lazy<FormQuestionCollection>(() => new FormQuestionCollection(this));
            this._formAnswerRepository = new Lazy<FormAnswerRepository>(() => new FormAnswerRepository());
            this.FormQuestionRepository = new Lazy<FormQuestionRepository>(() => new FormQuestionRepository(this, this.Questions));
            this._copyFormAnswerRepository = new Lazy<CopyFormAnswerRepository>(() => new CopyFormAnswerRepository());
            this.FormTemporaryRepository = new Lazy<FormTemporaryRepository>(() => new FormTemporaryRepository(this));
        }
        
        /// <summary>
        /// Builds a new answer without reading the database. AnswerInternalId, Posted and
        /// TemporaryAnswerInternalId stay null, and IsOpenForEdit stays false, so the first Edit
        /// assigns a new GUID temporary id.
        /// </summary>
        internal FormAnswer(
            FormDefinition formDefinition,
            User user,
            Customer customer,
            CustomerActivity activity,
            Recommendation recommendation,
            bool alowedSave,
            bool alowedDelete)
        {
            this._isCreatedFromTemporary = false;
            this.AllowedSave = alowedSave;
            this.AllowedDelete = alowedDelete;
            
            // formDefinition is dereferenced here at once, so a null argument throws immediately
            // rather than on first access.
            this.ActiveDeploymentInternalId = formDefinition.ActiveDeploymentInternalId;
            this._formDefinition = new Lazy<FormDefinition>(() => formDefinition);
            this._user = new Lazy<User>(() => user);
            // For a new answer the posting user and activity are also the owners, so the
            // user-mismatch rules never apply to it.
            this._userOwner = new Lazy<User>(() => user);
            this._customer = new Lazy<Customer>(() => customer);
            this._activity = new Lazy<CustomerActivity>(() => activity);
            this._activityOwner = new Lazy<CustomerActivity>(() => activity);
      
            // The trip is the user's currently running trip, looked up only when Trip is first
            // read, not when the answer is created.
            var tripPresenter = new TripPresenter();
            this._trip = new Lazy<Trip>(() => tripPresenter.GetActualRunningTrip(user));
            this._recommendation = new Lazy<Recommendation>(() => recommendation);
            
            // New answers start editable. FormAnswerStatus and ApprovalStatus keep their enum
            // defaults.
            this.IsReadOnly = false;
            this._formQuestionCollection = new Lazy<FormQuestionCollection>(() => new FormQuestionCollection(this));
            this._formAnswerRepository = new Lazy<FormAnswerRepository>(() => new FormAnswerRepository());
            this.FormQuestionRepository = new Lazy<FormQuestionRepository>(() => new FormQuestionRepository(this, this.Questions));
            this._copyFormAnswerRepository = new Lazy<CopyFormAnswerRepository>(() => new CopyFormAnswerRepository());
            this.FormTemporaryRepository = new Lazy<FormTemporaryRepository>(() => new FormTemporaryRepository(this));
        }
        
        /// <summary>
        /// Raised after successful save operation of form answer.
        /// </summary>
        internal event EventHandler AfterSaved;
        
        /// <summary>
        /// Represents temporary answer internal identification.
        /// </summary>
        public string TemporaryAnswerInternalId { get; internal set; }
        
        /// <summary>
        /// Gets internal identification of corresponding active deployment.
        /// </summary>
        internal int? ActiveDeploymentInternalId { get; private set; }
        
        /// <summary>
        /// Represents form answer internal identification. This value is in database initialized for the first
        /// save operation; so in initial state, this property has default value.
        /// </summary>
        public int? AnswerInternalId { get; internal set; }
        
        /// <summary>
        /// Represents post time of record. Value is null in case that record was not stored in to database.
        /// </summary>
        public DateTime? Posted { get; internal set; }
        
        /// <summary>
        /// Represents last change date.
        /// </summary>
        public DateTime? LastChanged { get; internal set; }
        
        /// <summary>
        /// Represents a form definition for current form answer.
        /// </summary>
        public FormDefinition FormDefinition
        {
            // The first read creates the definition. For loaded answers that creation also creates
            // the owners and the customer it is built with.
            get { return this._formDefinition.Value; }
        }
        
        /// <summary>
        /// Represents a user application of post processing for current answer.
        /// </summary>
        public User User
        {
            // For answers loaded by id this is null when the stored user id is missing or the user
            // no longer exists. For temporary answers with no posting user it falls back to the
            // owner.
            get { return this._user.Value; }
        }
        
        /// <summary>
        /// Represents a customer reference on which current answer is related.
        /// </summary>
        public Customer Customer
        {
            get { return this._customer.Value; }
        }
        
        /// <summary>
        /// Represents a activity reference on which current answer is related.
        /// </summary>
        public CustomerActivity Activity
        {
            get
            {
                // For temporary answers with no stored activity this is the owner activity; for
                // answers loaded by id it is then null.
                return this._activity.Value;
            }
        }

        /// <summary>
        /// Represents a trip reference on which current answer is related.
        /// </summary>
        public Trip Trip
        {
            get
            {
                // The null check lets Trip return null rather than throw if no trip wrapper has
                // been assigned.
                if (this._trip == null)
                {
                    return null;
                }

                return this._trip.Value;
            }
        }
        
        /// <summary>
        /// Represents a collection of question related to current answer.
        /// </summary>
        public FormQuestionCollection Questions
        {
            // The collection is created with this instance on first access, so Edit can tell from
            // IsValueCreated whether questions are already in memory.
            get { return this._formQuestionCollection.Value; }
        }
        
        /// <summary>
        /// Gets or sets whether current form answer is in read only mode.
        /// </summary>
        public bool IsReadOnly { get; internal set; }

        /// <summary>
        /// Signature storage property than modify internal temporary form answer
        /// </summary>
        public byte[] Signature
        {
            get
            {
                return _signature;
            }

            // Every assignment, even of the same bytes, stores the value and then asks the
            // temporary repository, which was given this instance, to persist the signature.
            set
            {
                _signature = value;
                FormTemporaryRepository.Value.UpdateAnswerSignature();
            }
        }

        /// <summary>
        /// Represents approval status of the answer.
        /// </summary>
        public FormAnswerApprovalStatus ApprovalStatus { get; internal set; }
        
        /// <summary>
        /// Set by the constructors; Save checks AllowedSave and Delete checks AllowedDelete, and
        /// FormDefinition instances copy both when created.
        /// </summary>
        internal bool AllowedSave { get; set; }
        
        internal bool AllowedDelete { get; set; }
        
        /// <summary>
        /// True from the start only for temporary-id answers; for others it becomes true on the
        /// first Edit and is never reset.
        /// </summary>
        internal bool IsOpenForEdit { get; private set; }

        /// <summary>
        /// Set only when loading by answer id; for other instances it keeps the enum default.
        /// </summary>
        internal FormAnswerStatus FormAnswerStatus { get; private set; }

        internal Lazy<FormQuestionRepository> FormQuestionRepository { get; private set; }

        internal Lazy<FormTemporaryRepository> FormTemporaryRepository { get; private set;}
        
        /// <summary>
        /// Opens form answer for specific edit operations. After those operations, form should be stored
        /// with <see cref="Save"/> method. Temporary identification is initialized or created.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Form answer is in read only mode, therefore edit operation is restricted.
        /// </exception>
        public void Edit()
        {
            // Editing a read-only answer is refused before any state changes.
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException();
            }
            
            // Only the first call does work; later calls return without touching tracking,
            // temporary tables or questions.
            if (!this.IsOpenForEdit)
            {
                this.IsOpenForEdit = true;

                // Cost center tracking switches only when the definition allows it, an owner
                // activity exists and the form is not a preview. It uses the definition's own cost
                // center, falling back to the parent one.
                if (this.FormDefinition.AllowedCostCenterTracking && this._activityOwner.Value != null && !this.FormDefinition.PreviewMode)
                {
                    CostCentersContext.Current.CostCenterTracking.ChangeTracking(this.FormDefinition.CostCenter ?? this.FormDefinition.ParentCostCenter, this._activityOwner.Value);
                }

                // For a stored answer the temporary id is its numeric id as text, so answer 42
                // gets "42". An unsaved answer gets a fresh GUID string. The temporary tables are
                // then initialized for the customer, owner activity and owner user.
                if (!this._isCreatedFromTemporary)
                {
                    this.TemporaryAnswerInternalId = this.AnswerInternalId != null ? this.AnswerInternalId.ToString() : Guid.NewGuid().ToString();
                    this.FormTemporaryRepository.Value.InitTemporaryTables(this.Customer, this._activityOwner.Value, this._userOwner.Value);
                }

                // Only questions already loaded hear about the new temporary id; if the collection
                // has not been created, nothing is notified. Photo-typed questions that are not
                // PhotoFormQuestion are skipped by the null-conditional call.
                if (_formQuestionCollection.IsValueCreated)
                {
                    foreach (FormQuestion question in this.Questions.Questions.Where(question => question.Type == FormQuestionType.Photo))
                    {
                        (question as PhotoFormQuestion)?.AnswerTemporaryIdWasChanged();
                    }
                }
            }
        }
        
        /// <summary>
        /// Saves form answer instance. Validation is also perform before save operation.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Form answer is in not read only mode, or form answer is invalid.
        /// </exception>
        public void Save()
        {
            // Checks run in this order: read-only, full validation, save permission, preview mode.
            // Validation therefore runs, creating questions, even when saving will then be
            // refused.
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException();
            }
            
            if (!this.Validate().Result)
            {
                throw new InvalidOperationException();
            }
            
            if (!this.AllowedSave)
            {
                throw new InvalidOperationException();
            }
            
            if (this.FormDefinition.PreviewMode)
            {
                throw new InvalidOperationException();
            }

            // Saves as a final answer, not a draft, with no contract. The owners rather than the
            // posting user and activity are passed, along with the recommendation.
            this._formAnswerRepository.Value.Save(this, this._userOwner.Value, this._activityOwner.Value, this.Customer, false, null, this._recommendation.Value);

            // Reached only when the repository save returns without throwing.
            if (this.AfterSaved != null)
            {
                this.AfterSaved.Invoke(this, null);
            }
        }
        
        /// <summary>
        /// Deletes current form answer.
        /// </summary>
        /// <exception cref="InvalidOperationException">Form answer is in read only mode.</exception>
        public void Delete()
        {
            // Delete checks read-only mode, delete permission and preview mode in turn; it runs no
            // validation.
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException();
            }
            
            if (!this.AllowedDelete)
            {
                throw new InvalidOperationException();
            }
            
            if (this.FormDefinition.PreviewMode)
            {
                throw new InvalidOperationException();
            }
            
            // An answer never stored, with a null AnswerInternalId, is left alone and the call
            // returns without error.
            if (this.AnswerInternalId != null)
            {
                this._formAnswerRepository.Value.Delete(this, this._activityOwner.Value, this._recommendation.Value);
            }
        }
        
        /// <summary>
        /// Validates form answer.
        /// </summary>
        /// <returns>Validation result of form answer.</returns>
        public FormAnswerValidation Validate()
        {
            // Always validates as a final answer, so the draft flag is false.
            return this.FormQuestionRepository.Value.ValidationRepository.GetFormAnswerValidation(this, false);
        }

        /// <summary>
        /// Validates form answer when is in contract answer context.
        /// </summary>
        /// <param name="isDraft">Determine whether answer of fee change is final save or draft.</param>
        internal FormAnswerValidation ValidateForContractAnswer(bool isDraft)
        {
            // The isDraft flag is passed through so drafts can be validated under the rules the
            // validation repository applies to drafts.
            return FormQuestionRepository.Value.ValidationRepository.GetFormAnswerValidation(this, isDraft);
        }

        /// <summary>
        /// Saving changes in contract answer part context.
        /// </summary>
        /// <param name="user">User of application that post the form.</param>
        /// <param name="activity">Activity owner of application that post the form.</param>
        /// <param name="customer">Customer of application that post the form.</param>
        /// <param name="isDraft">Determine whether answer of fee change is final save or draft.</param>
        /// <param name="contractInternalId">Contract for which is form answer valid.</param>
        internal void SaveAsContractAnswer(User user, CustomerActivity activity, Customer customer, bool isDraft, int contractInternalId)
        {
            // Unlike Save, this does not check AllowedSave. It saves with the caller's user,
            // activity and customer rather than the owners, and raises no AfterSaved.
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (!this.ValidateForContractAnswer(isDraft).Result)
            {
                throw new InvalidOperationException();
            }

            if (this.FormDefinition.PreviewMode)
            {
                throw new InvalidOperationException();
            }

            // No recommendation is passed here, and the contract id ties the stored answer to that
            // contract.
            this._formAnswerRepository.Value.Save(this, user, activity, customer, isDraft, contractInternalId);
        }

        /// <summary>
        /// Validates form answer when is in final customer request answer context.
        /// </summary>
        internal FormAnswerValidation ValidateForFinalCusRequestAnswer()
        {
            // Validates with the draft flag false, the same as Validate.
            return FormQuestionRepository.Value.ValidationRepository.GetFormAnswerValidation(this, false);
        }

        /// <summary>
        /// Saving changes in customer request answer context.
        /// </summary>
        /// <param name="user">User of application that post the form.</param>
        /// <param name="isDraft">Determine whether answer of fee change is final save or draft.</param>
        internal void SaveAsCusRequestAnswer(User user, bool isDraft)
        {
            // Only read-only and preview mode are checked; AllowedSave is not consulted.
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            // A draft skips validation entirely; only a final save must pass it.
            if (!isDraft && !this.ValidateForFinalCusRequestAnswer().Result)
            {
                throw new InvalidOperationException();
            }

            if (this.FormDefinition.PreviewMode)
            {
                throw new InvalidOperationException();
            }

            // Activity and customer are passed as null, so the answer is stored with the given
            // user only.
            this._formAnswerRepository.Value.Save(this, user, null, null, isDraft);
        }
        
        /// <summary>
        /// Checks whether exists form answer for specific temporary identification.
        /// </summary>
        /// <param name="temporaryAnswerInternalId">Temporary answer identification.</param>
        /// <returns>Represents a value indicating whether exists form answer.</returns>
        public static bool CheckIfExists(string temporaryAnswerInternalId)
        {
            // True when a temporary answer with this id exists; a FormAnswer row alone does not
            // count.
            bool result;
            
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                FormAnswer.CheckFormAnswerStatement,
                true,
                new DbStringParameter("temporaryAnswerId", temporaryAnswerInternalId)))
            {
                result = dataReaderRow != null;
            }
            
            return result;
        } 

        /// <summary>
        /// Deletes current form answer.
        /// </summary>
        public void DeleteFormForCusRequest()
        {
            // Checks neither read-only mode, permissions nor preview mode. An unsaved answer is
            // ignored, and no activity or recommendation is passed to the repository.
            if (this.AnswerInternalId != null)
            {
                _formAnswerRepository.Value.Delete(this, null, null);
            } 
        } 
        
        internal void CopyAsDraftDb(User user, CustomerActivity activity, Customer customer, int? contractInternalId)
        {
            // Delegates to the copy repository with the caller's context; contractInternalId may
            // be null.
            this._copyFormAnswerRepository.Value.CopyAsDraft(this, user, activity, customer, contractInternalId);
        }

        private void FillFieldsFromTemporaryDataReader(DbDataReaderRow dataReaderRow, CodelistItem parentCostCenter)
        {
            // Stays null when the temporary answer has no FormAnswer row yet, since the outer join
            // leaves the column empty.
            this.AnswerInternalId = dataReaderRow.GetIntValue("AnswerInternalId");
            
            // A missing owner id becomes 0, so User(0) is what would be constructed on first
            // access.
            var userOwnerId = dataReaderRow.GetIntValue("UserOwnerId").GetValueOrDefault();
            this._userOwner = new Lazy<User>(() => new User(userOwnerId));
            
            int? userId = dataReaderRow.GetIntValue("UserId");
            // With no posting user, meaning not yet posted, the owner stands in. With a stored id
            // whose user no longer exists, the result is null.
            this._user = new Lazy<User>(() =>
                {
                    User user = null;
                    if (userId != null)
                    {
                        if (User.CheckIfExists(userId.Value))
                        {
                            user = new User(userId.Value);
                        }
                    }
                    else
                    {
                        user = this._userOwner.Value;
                    }

                    return user;
                });
            
            int? customerId = dataReaderRow.GetIntValue("CustomerId");
            // Null customer id gives a null customer; no existence check is made, unlike for users
            // and trips.
            this._customer = new Lazy<Customer>(() => customerId != null ? new Customer(customerId.Value) : null);
            
            int? activityOwnerId = dataReaderRow.GetIntValue("ActivityOwnerId");
            this._activityOwner = new Lazy<CustomerActivity>(() => activityOwnerId != null ? new CustomerActivity(activityOwnerId.Value) : null);
            
            int? activityId = dataReaderRow.GetIntValue("ActivityId");
            // An answer without its own activity takes the owner activity, so Activity is never
            // null while an owner activity exists.
            this._activity = new Lazy<CustomerActivity>(() => activityId != null ? new CustomerActivity(activityId.Value) : this._activityOwner.Value);

            int? tripId = dataReaderRow.GetIntValue("TripId");
            // Null when the answer has no trip or the trip has since been removed.
            this._trip = new Lazy<Trip>(() => tripId != null && Trip.CheckIfExists(tripId.Value) ? new Trip(tripId.Value) : null);

            long? recommendationId = dataReaderRow.GetBigIntValue("RecommendationId");
            // Building the recommendation forces the customer and user wrappers, since both are
            // passed to its constructor.
            this._recommendation = new Lazy<Recommendation>(() => recommendationId != null ? new Recommendation(recommendationId.Value, this._customer.Value, this._user.Value) : null);
            
            // A missing form id becomes 0 and is passed to FormDefinition as is.
            var formDefinitionId = dataReaderRow.GetIntValue("FormDefinitionId").GetValueOrDefault();
            // Answers from a temporary id never mark all answers read-only in their definition.
            // The definition copies the save and delete permissions current when it is first
            // created.
            this._formDefinition = new Lazy<FormDefinition>(() =>
                {
                    var formDefinition = new FormDefinition(
                        formDefinitionId,
                        this._userOwner.Value,
                        this._activityOwner.Value,
                        this.Customer,
                        false,
                        parentCostCenter)
                    {
                        ReadOnlyAllAnswers = false,
                        AllowedAnswersSave = this.AllowedSave,
                        AllowedAnswersDelete = this.AllowedDelete
                    };

                    return formDefinition;
                });
            
            // No ApprovalItem row gives null, which maps to the default FormAnswerApprovalStatus
            // rather than a converted value.
            var approvalStatus = dataReaderRow.GetStringValue("ApprovalStatus", true);
            this.ApprovalStatus = approvalStatus != null
                ? new FormAnswerApprovalStatusToDbValueConverter().Convert(approvalStatus)
                : default(FormAnswerApprovalStatus);

            // Both dates are null while no FormAnswer row exists.
            this.Posted = dataReaderRow.GetDateTimeValue("Posted");
            this.LastChanged = dataReaderRow.GetDateTimeValue("LastChanged");
            this._signature = dataReaderRow.GetBlobValue("Signature", true);

            // Reading Value here creates the form definition during construction, so the owner
            // user, owner activity and customer are loaded at this point too.
            this.ActiveDeploymentInternalId = this._formDefinition.Value.ActiveDeploymentInternalId;
        }
        
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow, bool? readOnly, CodelistItem parentCostCenter)
        {
            // The query matched on FA_ID, so the value is present; GetValueOrDefault just unwraps
            // it.
            this.AnswerInternalId = dataReaderRow.GetIntValue("AnswerInternalId").GetValueOrDefault();
            
            int? userId = dataReaderRow.GetIntValue("UserId");
            // Unlike the temporary path, there is no fallback to the owner: a missing or deleted
            // user gives null.
            this._user = new Lazy<User>(() =>
                {
                    if (userId == null || !User.CheckIfExists(userId.Value))
                    {
                        return null;
                    }
                    
                    return new User(userId.Value);
                });
            
            int? customerId = dataReaderRow.GetIntValue("CustomerId");
            this._customer = new Lazy<Customer>(() => customerId != null ? new Customer(customerId.Value) : null);
            
            int? activityId = dataReaderRow.GetIntValue("ActivityId");
            // No fallback to the owner activity here, so an answer without an activity has a null
            // Activity.
            this._activity = new Lazy<CustomerActivity>(() => activityId != null ? new CustomerActivity(activityId.Value) : null);

            int? tripId = dataReaderRow.GetIntValue("TripId");
            this._trip = new Lazy<Trip>(() => tripId != null && Trip.CheckIfExists(tripId.Value) ? new Trip(tripId.Value) : null);

            long? recommendationId = dataReaderRow.GetBigIntValue("RecommendationId");
            this._recommendation = new Lazy<Recommendation>(() => recommendationId != null ? new Recommendation(recommendationId.Value, this._customer.Value, this._user.Value) : null);

            var formDefinitionId = dataReaderRow.GetIntValue("FormDefinitionId").GetValueOrDefault();
            // The explicit readOnly argument, possibly null, is handed to the definition as
            // ReadOnlyAllAnswers.
            this._formDefinition = new Lazy<FormDefinition>(() =>
                {
                    var formDefinition = new FormDefinition(
                        formDefinitionId,
                        this._userOwner.Value,
                        this._activityOwner.Value,
                        this.Customer,
                        false,
                        parentCostCenter)
                    {
                        ReadOnlyAllAnswers = readOnly,
                        AllowedAnswersSave = this.AllowedSave,
                        AllowedAnswersDelete = this.AllowedDelete
                    };

                    return formDefinition;
                });
            
            // No ApprovalItem row gives null, which maps to the default FormAnswerApprovalStatus.
            var approvalStatus = dataReaderRow.GetStringValue("ApprovalStatus", true);
            this.ApprovalStatus = approvalStatus != null
                ? new FormAnswerApprovalStatusToDbValueConverter().Convert(approvalStatus)
                : default(FormAnswerApprovalStatus);

            // A null status column becomes 0 before the cast to FormAnswerStatus.
            this.FormAnswerStatus = (FormAnswerStatus) dataReaderRow.GetIntValue("Status").GetValueOrDefault();
            this.Posted = dataReaderRow.GetDateTimeValue("Posted");
            this.LastChanged = dataReaderRow.GetDateTimeValue("LastChanged");
            
            // Only when no explicit mode is given are the three rules below evaluated. Example:
            // the owner user and posting user are the same, there is an owner activity with id 12,
            // the status is FinalizedEditable, and there is no editable row. Then an answer with
            // activity 12 stays editable, but one with activity 13 becomes read-only.
            if (readOnly == null)
            {
                // Owner user 5 opening an answer posted by user 7 is always read-only. If either
                // user is null, the activity-based rules below decide instead.
                if (this._userOwner.Value != null && this._user.Value != null && this._userOwner.Value.UserInternalId != this._user.Value.UserInternalId)
                {
                    // Read only mode governs on form answer based on user and user owner
                    this.IsReadOnly = true;
                }
                else if (this._activityOwner.Value == null)
                {
                    // Read only mode governs on form answer based on answer user context
                    this.IsReadOnly = 
                        activityId != null ||
                        this._userOwner.Value == null ||
                        (this.FormAnswerStatus != FormAnswerStatus.Delayed && dataReaderRow.GetIntValue("TemporaryAnswerId") == null);
                }
                else
                {
                    // Read only mode governs on form answer based on answer activity context
                    this.IsReadOnly =
                        activityId == null ||
                        this._userOwner.Value == null ||
                        (this.FormAnswerStatus != FormAnswerStatus.Delayed &&
                         ((dataReaderRow.GetIntValue("TemporaryAnswerId") == null && this.FormAnswerStatus != FormAnswerStatus.FinalizedEditable) ||
                          this._activityOwner.Value.GetActivityInternalId() != activityId));
                }
            }
            else
            {
                // An explicit flag overrides every rule above.
                this.IsReadOnly = readOnly.Value;
            }
            
            // Written to the backing field so loading does not call the temporary repository
            // through the Signature setter.
            this._signature = dataReaderRow.GetBlobValue("Signature", true);
            // Unlike the temporary path, the deployment id comes straight from the FormAnswer
            // column, so the form definition is not created here.
            this.ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
        }
    }
}
