/*
 * Presents one product of an editable monitoring answer to the UI layer. It writes answers of each
 * question type into the business-layer product, revalidates them, and keeps running tallies of
 * answered questions and of failed validations. Every answer setter follows the same path: reject
 * an additional product that is not added, lazily build the answered-id set and the failure
 * dictionary, write and re-read the answer inside CustomTaskScheduler.Schedule, then validate the
 * question. After that it updates the answered set, the error and warning totals and any dependent
 * calculated or mutual questions before raising events. Both caches are built on first use and
 * dropped by ClearCache, and the failure dictionary and its totals change only under _lockObject;
 * availability changes of conditional questions arrive through a business-layer event that the
 * constructor subscribes to and Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.BusinessLayer;
using CodelistItemCollection = Ixritec.BusinessLayer.Codelists.CodelistItemCollection;
using Customer = Ixritec.BusinessLayer.Customers.Customer;
using DateMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DateMonitoringQuestion;
using DecimalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DecimalMonitoringQuestion;
using DistributionMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DistributionMonitoringQuestion;
using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;
using Campaign = Ixritec.BusinessLayer.Campaigns.Campaign;
using ImageMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.ImageMonitoringQuestion;
using IntegerMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.IntegerMonitoringQuestion;
using LinearSpaceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LinearSpaceMonitoringQuestion;
using LogicalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LogicalMonitoringQuestion;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
using OneFromManyMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestion;
using OneFromManyMonitoringQuestionOption = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestionOption;
using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;
using PriceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.PriceMonitoringQuestion;
using SalesTeam = Ixritec.BusinessLayer.SalesTeams.SalesTeam;
using ShelfLevelComplianceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.ShelfLevelComplianceMonitoringQuestion;
using TextMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.TextMonitoringQuestion;
using ValidationStatus = Ixritec.ApplicationLayer.Monitorings.Data.ValidationStatus;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// Abstract base whose subclasses supply Type. Each SetAnswerInternalAsync overload and
    /// SetUserAction first checks whether the instance is an EditableAdditionalMonitoringProduct
    /// with IsAdded false and throws InvalidOperationException in that case, before any cache is
    /// built or any answer is written.
    /// </summary>
    public abstract class EditableMonitoringProduct : HistoricalMonitoringProduct, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Callback supplied by the owner and awaited with the newly derived ValidationStatus
        /// whenever a revalidation changes the error or warning total. It is not called when both
        /// totals end up as they were, even if the individual failures differ.
        /// </summary>
        protected readonly Func<ValidationStatus, Task> _updateAnswerValidationStatus;
        /// <summary>
        /// Guards _failedAnwerValidations together with _errorCount and _warningCount in
        /// CreateFailedAnswerValidationsIfNecessary, AddFailedValidation, RemoveFailedValidation
        /// and ClearCache, so the dictionary and its running totals change as one unit.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Business-layer product that holds the actual answers; every read and write of answers,
        /// validations, marked actions and last answers goes to it inside a
        /// CustomTaskScheduler.Schedule delegate.
        /// </summary>
        private readonly BusinessLayer.Monitorings.EditableMonitoringProduct _editableMonitoringProduct;
        /// <summary>
        /// Customer, campaign and sales team are used only to build each
        /// MonitoringQuestionProductValidationResult from a failed validation; nothing else here
        /// reads them.
        /// </summary>
        private readonly Customer _customer;
        private readonly Campaign _campaign;
        private readonly SalesTeam _salesTeam;
        /// <summary>
        /// Owning answer object. It is used to raise the answer-level count events, to revalidate
        /// the hierarchy after facings and linear-space answers, to check question availability for
        /// mutual questions, and to notify the product list when the check mark changes.
        /// </summary>
        private readonly EditableMonitoringAnswer _editableMonitoringAnswer;
        /// <summary>
        /// Used only when new photo data is turned into a BlobFile before its name is stored.
        /// </summary>
        private readonly BlobUploader _blobUploader;
        /// <summary>
        /// Internal ids of questions currently counted as answered. It is null until
        /// InitAnsweredQuestionIfNecessary builds it and again after ClearCache;
        /// UpdateAnsweredQuestionCount uses it without a null check, so it must be built first.
        /// </summary>
        private HashSet<int> _answeredQuestion;
        /// <summary>
        /// Maps an internal question id to its failed validations. Only questions with at least one
        /// failure get an entry, so a missing key means the question passed. It is null until
        /// CreateFailedAnswerValidationsIfNecessary fills it.
        /// </summary>
        private Dictionary<int, MonitoringQuestionValidationCollectionPresenter> _failedAnwerValidations;
        /// <summary>
        /// Running sums of ErrorCount and WarningCount over all entries of _failedAnwerValidations.
        /// AddFailedValidation and RemoveFailedValidation keep them in step instead of recounting,
        /// so every change to the dictionary has to go through those two methods.
        /// </summary>
        private int _errorCount;
        private int _warningCount;
        /// <summary>
        /// IsException of the facings target seen after the previous facings answer.
        /// ChangeTargetException compares against it so that the target-exception events fire only
        /// when the value changes.
        /// </summary>
        private bool? _lastFacingsTargetIsException;
        /// <summary>
        /// Cached result of IsActionMarked for the check-product action. Null means not read yet,
        /// so the next IsCheckedAsync asks the business product again.
        /// </summary>
        private bool? _isChecked;
        /// <summary>
        /// Questions whose business question is flagged IsCalculated. They are revalidated,
        /// recounted and announced after each decimal, integer, price, facings or linear-space
        /// answer, and after availability changes of those data types.
        /// </summary>
        private readonly List<DecimalMonitoringQuestion> _calculatedMonitoringQuestions;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Keeps the collaborators and subscribes to the business product's
        /// conditional-availability event. The subscription makes the business product hold a
        /// delegate to this instance until Dispose removes it.
        /// </summary>
        internal EditableMonitoringProduct(BlobUploader blobUploader, BusinessLayer.Monitorings.EditableMonitoringProduct editableMonitoringProduct, CollectionPresenter<MonitoringQuestion> monitoringQuestions, Func<ValidationStatus, Task> updateAnswerValidationStatus, Customer customer, Campaign campaign, SalesTeam salesTeam, EditableMonitoringAnswer editableMonitoringAnswer) : base(editableMonitoringProduct, editableMonitoringAnswer)
        {
            _editableMonitoringProduct = editableMonitoringProduct;
            _editableMonitoringProduct.ConditionalQuestionAvailabilityChanged += HandleOnEditableMonitoringProductOnConditionalQuestionAvailabilityChanged;
            this.MonitoringQuestions = monitoringQuestions;
            // MonitoringQuestions must be assigned before this line because the filter reads it.
            // The cast throws InvalidCastException if a question flagged IsCalculated is not a
            // DecimalMonitoringQuestion, so every calculated question has to be of that presenter
            // type.
            _calculatedMonitoringQuestions = this.MonitoringQuestions.Where(x => x.BlMonitoringQuestion.IsCalculated).Select(x => (DecimalMonitoringQuestion)x).ToList();
            _updateAnswerValidationStatus = updateAnswerValidationStatus;
            _customer = customer;
            _campaign = campaign;
            _salesTeam = salesTeam;
            _editableMonitoringAnswer = editableMonitoringAnswer;
            // The totals start at zero to match the failure dictionary, which does not exist yet;
            // they gain values only once CreateFailedAnswerValidationsIfNecessary fills it.
            _errorCount = 0;
            _warningCount = 0;
            _blobUploader = blobUploader;
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// ValidationStatusChanged, AnsweredQuestionChanged, AnsweredQuestionCountChanged and
        /// QuestionAvailabilityChanged are handed to
        /// ApplicationSessionContext.Instance.PostInUiContext. The three trend events,
        /// FacingsTargetExceptionChanged and IsCheckedChanged are invoked directly on whatever
        /// thread raises them.
        /// </summary>
        public event EventHandler ValidationStatusChanged;
        public event EventHandler<MonitoringQuestion> AnsweredQuestionChanged;
        public event EventHandler AnsweredQuestionCountChanged;
        public event EventHandler FacingsAnswerTrendChanged;
        public event EventHandler OutOfStockAnswerTrendChanged;
        public event EventHandler  DistributionAnswerTrendChanged;
        public event EventHandler<MonitoringFacingsTarget> FacingsTargetExceptionChanged;
        public event EventHandler<MonitoringQuestionAvailabilityChangedEventArgs> QuestionAvailabilityChanged;
        public event EventHandler IsCheckedChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Presenter questions of this product. The answered set and the failure dictionary are
        /// keyed by their MonitoringQuestionInternalId, so a presenter created elsewhere for the
        /// same business question still matches its entries.
        /// </summary>
        internal CollectionPresenter<MonitoringQuestion> MonitoringQuestions { get; private set; }

        internal BusinessLayer.Monitorings.EditableMonitoringProduct BlEditableMonitoringProduct => _editableMonitoringProduct;

        #endregion Properties

        #region Public methods

        /// <summary>
        /// On first call it builds the answered-id set by asking every question IsAnsweredAsync,
        /// then returns its size. Later calls reuse the set, which each setter and availability
        /// change keeps current.
        /// </summary>
        public async Task<int> GetAnsweredQuestionCountAsync()
        {
            await InitAnsweredQuestionIfNecessary();
            return _answeredQuestion.Count;

        }

        /// <summary>
        /// Builds the failure dictionary if needed, then maps the running totals to a status.
        /// Questions that are already cached are not revalidated here.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await CreateFailedAnswerValidationsIfNecessary();
            return GetValidationStatus();
        }

        /// <summary>
        /// Validates each given question afresh in one scheduled block and keys the results by
        /// UniqueIdentifier; the cached dictionary and totals are not touched. Two questions with
        /// the same UniqueIdentifier make Dictionary.Add throw ArgumentException.
        /// </summary>
        public async Task<Dictionary<string, IEnumerable<MonitoringQuestionValidationResult>>> GetFailedQuestionsValidationsAsync(IEnumerable<MonitoringQuestion> monitoringQuestions)
        {
            var result = new Dictionary<string, IEnumerable<MonitoringQuestionValidationResult>>();
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var monitoringQuestion in monitoringQuestions)
                {
                    result.Add(monitoringQuestion.UniqueIdentifier, GetFailedQuestionValidaitonsInternalAsync(monitoringQuestion));
                }
            });

            return result;
        }

        /// <summary>
        /// Runs a fresh validation of one question on the scheduler, and the caller reads the
        /// result from the captured local after the await. Every answer setter and every refresh of
        /// calculated or mutual questions uses this method to get the collection it both caches and
        /// returns.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> GetFailedQuestionValidationsAsync(MonitoringQuestion monitoringQuestion)
        {
            MonitoringQuestionValidationCollectionPresenter result = null;
            await CustomTaskScheduler.Schedule(() => { result = GetFailedQuestionValidaitonsInternalAsync(monitoringQuestion); });
            return result;
        }

        /// <summary>
        /// Each public SetAnswerAsync passes setAnswerToBl true, so the answer is written to the
        /// business product. The internal overloads can also be called with false, which skips the
        /// write and only re-reads the stored answer before refreshing caches and events.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(DateMonitoringQuestion question, DateTime? answer)
        {
            return await SetAnswerInternalAsync(question, answer, true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(DecimalMonitoringQuestion question, decimal? answer)
        {
            return await SetAnswerInternalAsync(question, answer, true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(IntegerMonitoringQuestion question, int? answer)
        {
            return await SetAnswerInternalAsync(question, answer, true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(LogicalMonitoringQuestion question, bool? answer)
        {
            return await SetAnswerInternalAsync(question, answer, setAnswerToBl:true);
        }

        /// <summary>
        /// Photo given as image data. isUploaded and lastModified are forwarded to the business
        /// product only when a new blob file is actually created.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(ImageMonitoringQuestion question, StandardizedPhoto answer, bool isUploaded = false, DateTime? lastModified = null)
        {
            return await SetAnswerInternalAsync(question, answer, true, isUploaded, lastModified);
        }

        /// <summary>
        /// Photo already available as a blob file. It is always recorded as not uploaded and
        /// without a modification time.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(ImageMonitoringQuestion question, BlobFile answer)
        {
            return await SetAnswerInternalAsync(question, answer, true, false, null);
        }

        /// <summary>
        /// Loads the existing file by name and then stores it through the BlobFile overload; unlike
        /// the direct BlobFile overload, this one passes the caller's isUploaded and lastModified
        /// through.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(ImageMonitoringQuestion question, string fileName, bool isUploaded = false, DateTime? lastModified = null)
        {
            var answer = await BlobFile.LoadExistingFileAsync(fileName, true);
            return await SetAnswerInternalAsync(question, answer, true, isUploaded, lastModified);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(OneFromManyMonitoringQuestion question, OneFromManyMonitoringQuestionOption answer)
        {
            return await SetAnswerInternalAsync(question, answer, setAnswerToBl: true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(TextMonitoringQuestion question, string answer)
        {
            return await SetAnswerInternalAsync(question, answer, setAnswerToBl: true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(DistributionMonitoringQuestion question, bool? answer)
        {
            return await SetAnswerInternalAsync(question, answer, setAnswerToBl:true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(ShelfLevelComplianceMonitoringQuestion question, bool? answer)
        {
            return await SetAnswerInternalAsync(question, answer, true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(PriceMonitoringQuestion question, decimal? answer)
        {
            return await SetAnswerInternalAsync(question, answer, true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(OutOfStockMonitoringQuestion question, bool? answer)
        {
            return await SetAnswerInternalAsync(question, answer, true);
        }

        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(FacingsMonitoringQuestion question, int? answer)
        {
            return await SetAnswerInternalAsync(question, answer, true);
        }

        /// <summary>
        /// Stores the value without orientations; null is passed to the business product for them.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(LinearSpaceMonitoringQuestion question, decimal? answer)
        {
            return await SetAnswerInternalAsync(question, answer, null, true);
        }

        /// <summary>
        /// Derives the value from the orientations through GetCalculatedLinearSpaceValueAsync, then
        /// stores both that value and a business-layer copy of the depth, height and width. The
        /// stored number is therefore whatever the business product calculates for the same
        /// dimensions, not a caller-supplied value.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(LinearSpaceMonitoringQuestion question, FacingOrientations orientations)
        {
            var answer = await GetCalculatedLinearSpaceValueAsync(orientations);
            var bl = new BusinessLayer.Monitorings.FacingOrientations() { Depth = orientations.Depth, Height = orientations.Height, Width = orientations.Width };
            return await SetAnswerInternalAsync(question, answer, bl, true);
        }

        /// <summary>
        /// Sets the check-product marked action and compares the checked state before and after.
        /// For example, setting an already checked product to true again leaves both states true,
        /// so neither the list presenter nor IsCheckedChanged is called.
        /// </summary>
        public async Task SetAnswerAsync(CheckProductActionColumn checkProductActionColumn, bool answer)
        {
            bool oldIsChecked = await IsCheckedAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                _editableMonitoringProduct.SetMarkedAction(checkProductActionColumn.BlActionColumn, answer);
                // Clearing the cache forces the following IsCheckedAsync to read the new marked
                // state instead of returning the value read before the change.
                _isChecked = null;
            });

            if (oldIsChecked != await IsCheckedAsync())
            {
                await _editableMonitoringAnswer.EditableMonitoringProductListPresenter.CheckedProductChangedAsync(this, answer, checkProductActionColumn);
                OnIsCheckedChanged();
            }
        }

        /// <summary>
        /// The ?? keeps an existing cached value, so the business product is asked only when
        /// _isChecked is null; GetValueOrDefault turns a null result into false.
        /// </summary>
        public async Task<bool> IsCheckedAsync()
        {
            await CustomTaskScheduler.Schedule(() => { _isChecked = _isChecked ?? _editableMonitoringProduct.IsActionMarked(BusinessLayer.Monitorings.ActionColumnType.CheckProduct); });
            return _isChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Pure calculation: builds a business-layer orientation copy and returns the business
        /// product's value for it without storing anything.
        /// </summary>
        public async Task<decimal?> GetCalculatedLinearSpaceValueAsync(FacingOrientations orientations)
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var bl = new BusinessLayer.Monitorings.FacingOrientations() { Depth = orientations.Depth, Height = orientations.Height, Width = orientations.Width };
                result = _editableMonitoringProduct.GetCalculatedLinearSpaceValue(bl);
            });
            return result;
        }

        /// <summary>
        /// Wraps the orientations saved for the given linear-space question in a new presenter
        /// object on each call.
        /// </summary>
        public async Task<FacingOrientations> GetSavedFacingsOrientationsAsync(LinearSpaceMonitoringQuestion question)
        {
            FacingOrientations result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var savedOrientations = _editableMonitoringProduct.GetSavedFacingOrientations(question.BlLinearSpaceMonitoringQuestion);
                result = new FacingOrientations(savedOrientations);
            });
            return result;
        }

        /// <summary>
        /// Loads the codelist of available user actions from FacingsMonitoringTargetException and
        /// wraps each item. A new presenter list is built on every call.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            List<CodelistItem> userActions = new List<CodelistItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                CodelistItemCollection autoUserActions = BusinessLayer.Monitorings.FacingsMonitoringTargetException.AvailableUserActions;
                autoUserActions.LoadItems();
                foreach (var autoUserAction in autoUserActions)
                {
                    userActions.Add(new CodelistItem(autoUserAction));
                }
            });

            return new CollectionPresenter<CodelistItem>(userActions);
        }

        /// <summary>
        /// Has the same IsAdded guard as the answer setters; a null userAction is passed on to the
        /// business product as a null codelist item.
        /// </summary>
        public async Task SetUserAction(MonitoringFacingsTargetException targetException, CodelistItem userAction)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Codelists.CodelistItem item = userAction == null ? null : userAction.BlCodelistItem;
                _editableMonitoringProduct.SetUserAction(targetException.BlFacingsMonitoringTargetException, item);
            });
        }

        /// <summary>
        /// The GetLastAnswerAsync overloads read a value through the business product's
        /// GetLastAnswer for the matching business question type. Nothing is cached, and no count,
        /// validation or event changes.
        /// </summary>
        public async Task<DateTime?> GetLastAnswerAsync(DateMonitoringQuestion question)
        {
            DateTime? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlDateMonitoringQuestion); });
            return result;
        }

        public async Task<decimal?> GetLastAnswerAsync(DecimalMonitoringQuestion question)
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlDecimalMonitoringQuestion); });
            return result;
        }

        public async Task<int?> GetLastAnswerAsync(IntegerMonitoringQuestion question)
        {
            int? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlIntegerMonitoringQuestion); });
            return result;
        }

        public async Task<bool?> GetLastAnswerAsync(LogicalMonitoringQuestion question)
        {
            bool? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlLogicalMonitoringQuestion); });
            return result;
        }

        /// <summary>
        /// A null business option stays null instead of being wrapped, so the caller gets null when
        /// there is no earlier option.
        /// </summary>
        public async Task<OneFromManyMonitoringQuestionOption> GetLastAnswerAsync(OneFromManyMonitoringQuestion question)
        {
            OneFromManyMonitoringQuestionOption result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption option = _editableMonitoringProduct.GetLastAnswer(question.BlOneFromManyMonitoringQuestion);
                if (option != null)
                {
                    result = new OneFromManyMonitoringQuestionOption(option);
                }
            });

            return result;
        }

        public async Task<string> GetLastAnswerAsync(TextMonitoringQuestion question)
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlTextMonitoringQuestion); });
            return result;
        }

        public async Task<bool?> GetLastAnswerAsync(DistributionMonitoringQuestion question)
        {
            bool? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlDistributionMonitoringQuestion); });
            return result;
        }

        public async Task<bool?> GetLastAnswerAsync(OutOfStockMonitoringQuestion question)
        {
            bool? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlOutOfStockMonitoringQuestion); });
            return result;
        }

        public async Task<int?> GetLastAnswerAsync(FacingsMonitoringQuestion question)
        {
            int? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlFacingsMonitoringQuestion); });
            return result;
        }

        public async Task<decimal?> GetLastAnswerAsync(LinearSpaceMonitoringQuestion question)
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _editableMonitoringProduct.GetLastAnswer(question.BlLinearSpaceMonitoringQuestion); });
            return result;
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Date answer, and the template for the other setters. Both caches must exist before
        /// UpdateAnsweredQuestionCount and UpdateFailedAnswerValidations, which use the fields
        /// without null checks, so they are built before the write.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(DateMonitoringQuestion question, DateTime? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlDateMonitoringQuestion, answer);
                }

                // The answered state is read back after the write, so it reflects what the
                // business product kept rather than the argument; with setAnswerToBl false it
                // reflects the answer already stored.
                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlDateMonitoringQuestion).HasValue;
            });

            // Validation runs after the write so it sees the new answer; the same collection is
            // cached in the failure dictionary and returned to the caller.
            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            // The answered set and the failure totals are updated before AnsweredQuestionChanged
            // is posted, so the state a handler reads through the getters already includes this
            // answer.
            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Decimal answer: follows the date path and then refreshes the calculated questions after
        /// the question's own failures are recorded.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(DecimalMonitoringQuestion question, decimal? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlDecimalMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlDecimalMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            // Calculated questions are re-read from the business product here, after this answer
            // is stored, so their validation and answered state reflect the new input.
            await UpdateCalculatedQuestionsAsync();

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Integer answer: follows the same path as the decimal setter, including the refresh of
        /// calculated questions.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(IntegerMonitoringQuestion question, int? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlIntegerMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlIntegerMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            await UpdateCalculatedQuestionsAsync();

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Logical answer: after its own caches are updated, it refreshes the mutual questions
        /// listed on the business question.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(LogicalMonitoringQuestion question, bool? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlLogicalMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlLogicalMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            await UpdateMutualQuestionsAsync(question.BlLogicalMonitoringQuestion.MutualQuestions);

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Photo-data overload with three outcomes. New data that differs from the current answer
        /// is saved as a new blob file and recorded as answered, and null or empty data clears the
        /// answer. Data equal to the current answer changes nothing, and the method then returns
        /// null instead of a validation collection.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(ImageMonitoringQuestion question, StandardizedPhoto answer, bool setAnswerToBl, bool isUploaded, DateTime? lastPhotoModification)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            MonitoringQuestionValidationCollectionPresenter monitoringValidationCollection = null;

            // The current answer's Data is wrapped in a StandardizedPhoto so that Equals compares
            // photo with photo.
            var oldAnswer = await GetAnswerAsync(question);
            var oldAnswerData = oldAnswer != null ? new StandardizedPhoto(oldAnswer.Data) : null;

            if (answer != null && answer.HasData() && !answer.Equals(oldAnswerData))
            {
                // nová obrázková odpoveď je načítaná
                BlobFile answerFile = null;
                // The delegate reads answerFile when it runs, and it runs only after
                // CreateNewPhotoAsync has assigned it, so the stored name is the name of the new
                // file.
                var setAnswerCache = new Action(() =>
                {
                    if (setAnswerToBl)
                    {
                        _editableMonitoringProduct.SetAnswer(question.BlImageMonitoringQuestion, answerFile.Name, isUploaded, lastPhotoModification);
                    }
                });

                await InitAnsweredQuestionIfNecessary();
                await CreateFailedAnswerValidationsIfNecessary();
                // The photo becomes a blob file before the business product is told its name.
                answerFile = await BlobFile.CreateNewPhotoAsync(_blobUploader, answer);

                await CustomTaskScheduler.Schedule(setAnswerCache);

                monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

                // A new photo always counts as answered, without reading the answer back from the
                // business product.
                UpdateAnsweredQuestionCount(question, true);
                await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
                RaiseAnsweredQuestionChanged(question);
            }
            else if (answer == null || !answer.HasData())
            {
                // obrázková odpoveď je zmazaná
                var unsetAnswerCache = new Action(() =>
                {
                    if (setAnswerToBl)
                    {
                        // Clearing stores a null name, not uploaded, and no modification time.
                        _editableMonitoringProduct.SetAnswer(question.BlImageMonitoringQuestion, null, false, null);
                    }
                });

                await InitAnsweredQuestionIfNecessary();
                await CreateFailedAnswerValidationsIfNecessary();

                await CustomTaskScheduler.Schedule(unsetAnswerCache);

                monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

                // A cleared photo always counts as unanswered.
                UpdateAnsweredQuestionCount(question, false);
                await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
                RaiseAnsweredQuestionChanged(question);
            }

            return monitoringValidationCollection;
        }

        /// <summary>
        /// BlobFile overload: a non-null file is recorded by its Name and counts as answered, and
        /// null clears the answer. There is no comparison with the current answer, so every call
        /// revalidates and raises AnsweredQuestionChanged.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(ImageMonitoringQuestion question, BlobFile answer, bool setAnswerToBl, bool isUploaded, DateTime? lastPhotoModification)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            MonitoringQuestionValidationCollectionPresenter monitoringValidationCollection = null;
            var oldAnswer = await GetAnswerAsync(question);

            if (answer != null)
            {
                // nová obrázková odpoveď je načítaná
                var setAnswerCache = new Action(() =>
                {
                    if (setAnswerToBl)
                    {
                        _editableMonitoringProduct.SetAnswer(question.BlImageMonitoringQuestion, answer.Name, isUploaded, lastPhotoModification);
                    }
                });

                await InitAnsweredQuestionIfNecessary();
                await CreateFailedAnswerValidationsIfNecessary();
                await CustomTaskScheduler.Schedule(setAnswerCache);
                monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

                UpdateAnsweredQuestionCount(question, true);
                await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
                RaiseAnsweredQuestionChanged(question);
            }
            else
            {
                // obrázková odpoveď je zmazaná
                var unsetAnswerCache = new Action(() =>
                {
                    if (setAnswerToBl)
                    {
                        _editableMonitoringProduct.SetAnswer(question.BlImageMonitoringQuestion, null, false, null);
                    }
                });

                await InitAnsweredQuestionIfNecessary();
                await CreateFailedAnswerValidationsIfNecessary();
                await CustomTaskScheduler.Schedule(unsetAnswerCache);
                monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

                UpdateAnsweredQuestionCount(question, false);
                await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
                RaiseAnsweredQuestionChanged(question);
            }

            return monitoringValidationCollection;
        }

        /// <summary>
        /// One-from-many answer: a null answer leaves the business option null, which clears the
        /// stored choice.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(OneFromManyMonitoringQuestion question, OneFromManyMonitoringQuestionOption answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption oneFromManyMonitoringQuestionOption = null;
            if (answer != null)
            {
                oneFromManyMonitoringQuestionOption = answer.BlOneFromManyMonitoringQuestionOption;
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlOneFromManyMonitoringQuestion, oneFromManyMonitoringQuestionOption);
                }

                // Answered means the business product now returns a non-null option.
                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlOneFromManyMonitoringQuestion) != null;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Text answer: follows the common path, with the answered test based on the stored text.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(TextMonitoringQuestion question, string answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlTextMonitoringQuestion, answer);
                }

                // Only text with a non-whitespace character counts. For example, "   " is stored
                // but leaves the question unanswered and, if it was counted before, removes it
                // from the answered set.
                isAnswered = !string.IsNullOrWhiteSpace(_editableMonitoringProduct.GetAnswer(question.BlTextMonitoringQuestion));
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Distribution answer: after its failures are updated it raises
        /// DistributionAnswerTrendChanged, then refreshes the mutual questions of the business
        /// question.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(DistributionMonitoringQuestion question, bool? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlDistributionMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlDistributionMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            OnDistributionAnswerTrendChanged();
            await UpdateMutualQuestionsAsync(question.BlDistributionMonitoringQuestion.MutualQuestions);

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Shelf-level compliance answer: refreshes its mutual questions after its own caches.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(ShelfLevelComplianceMonitoringQuestion question, bool? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlShelfLevelComplianceMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlShelfLevelComplianceMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            await UpdateMutualQuestionsAsync(question.BlShelfLevelComplianceMonitoringQuestion.MutualQuestions);

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Price answer: refreshes calculated questions like the decimal and integer setters.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(PriceMonitoringQuestion question, decimal? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlPriceMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlPriceMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            await UpdateCalculatedQuestionsAsync();

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Out-of-stock answer: raises OutOfStockAnswerTrendChanged and then refreshes its mutual
        /// questions.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(OutOfStockMonitoringQuestion question, bool? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlOutOfStockMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlOutOfStockMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            OnOutOfStockAnswerTrendChanged();
            await UpdateMutualQuestionsAsync(question.BlOutOfStockMonitoringQuestion.MutualQuestions);

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Facings answer, which has the most follow-up work: hierarchy revalidation, the
        /// linear-space answered state, calculated questions, the facings trend event and the
        /// target-exception check, in that order after its own validation.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(FacingsMonitoringQuestion question, int? answer, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlFacingsMonitoringQuestion, answer);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlFacingsMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            // The hierarchy from this product upward is revalidated only when the answer was
            // written; a re-read with setAnswerToBl false skips it.
            if (setAnswerToBl)
            {
                await _editableMonitoringAnswer.ValidateHierarchyFromProductUpward(this);
            }

            UpdateAnsweredQuestionCount(question, isAnswered);
            // The definition's linear-space question is recounted after the facings count. It is
            // returned so that AnsweredQuestionChanged can be raised for it as well.
            LinearSpaceMonitoringQuestion linearSpaceQuestion = await UpdateLinearSpaceQuestionAnsweredStatusAsync();
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            await UpdateCalculatedQuestionsAsync();

            OnFacingsAnswerTrendChanged();
            // The target is compared after the calculated questions are refreshed, so the
            // exception state reflects all updates from this answer.
            await ChangeTargetException(question);

            RaiseAnsweredQuestionChanged(question);
            // linearSpaceQuestion is null when the definition has no linear-space question, and
            // then only the facings question is announced.
            if (linearSpaceQuestion != null)
            {
                RaiseAnsweredQuestionChanged(linearSpaceQuestion);
            }

            return monitoringValidationCollection;
        }

        /// <summary>
        /// Linear-space answer: orientations are null when it comes from the value-only overload.
        /// Like facings, it revalidates the hierarchy only when written, and it then refreshes
        /// calculated questions, but it raises no trend event.
        /// </summary>
        internal async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerInternalAsync(LinearSpaceMonitoringQuestion question, decimal? answer, BusinessLayer.Monitorings.FacingOrientations orientations, bool setAnswerToBl)
        {
            if (this is EditableAdditionalMonitoringProduct additionalProduct && !additionalProduct.IsAdded)
            {
                throw new InvalidOperationException();
            }

            await InitAnsweredQuestionIfNecessary();
            await CreateFailedAnswerValidationsIfNecessary();

            bool isAnswered = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (setAnswerToBl)
                {
                    _editableMonitoringProduct.SetAnswer(question.BlLinearSpaceMonitoringQuestion, answer, orientations);
                }

                isAnswered = _editableMonitoringProduct.GetAnswer(question.BlLinearSpaceMonitoringQuestion).HasValue;
            });

            var monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);

            if (setAnswerToBl)
            {
                await _editableMonitoringAnswer.ValidateHierarchyFromProductUpward(this);
            }

            UpdateAnsweredQuestionCount(question, isAnswered);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);
            await UpdateCalculatedQuestionsAsync();

            RaiseAnsweredQuestionChanged(question);

            return monitoringValidationCollection;
        }

        #endregion Internal methods

        #region Protected methods

        /// <summary>
        /// Drops both caches and the check-state cache so the next getter or setter rebuilds them
        /// from the business product. Zeroing the totals is required because the rebuild adds every
        /// entry's counts again, so leftover values would be counted twice.
        /// </summary>
        protected void ClearCache()
        {
            if (_answeredQuestion != null)
            {
                _answeredQuestion.Clear();
                _answeredQuestion = null;
            }

            lock (_lockObject)
            {
                if (_failedAnwerValidations != null)
                {
                    _failedAnwerValidations.Clear();
                    _failedAnwerValidations = null;
                }
            }

            _warningCount = 0;
            _errorCount = 0;
            _isChecked = null;
        }

        /// <summary>
        /// Example: the last stored value is false and the new target has IsException true, so
        /// FacingsTargetExceptionChanged fires with the target and the answer raises its count
        /// event. A later answer with true again raises neither event.
        /// </summary>
        protected async Task ChangeTargetException(FacingsMonitoringQuestion question)
        {
            MonitoringFacingsTarget f = await GetTargetAsync(question);

            // With no earlier value stored, a non-null IsException differs from null, so the first
            // facings answer with a target raises both events.
            if (f != null && !f.IsException.Equals(_lastFacingsTargetIsException))
            {
                OnFacingsTargetExceptionChanged(f);
                _editableMonitoringAnswer.RaiseFacingsTargetExceptionCountChangedEvent();
            }
            // The value is stored even when the target is null, which resets the comparison for
            // the next answer.
            _lastFacingsTargetIsException = f?.IsException;
        }

        /// <summary>
        /// The protected virtual raisers invoke their event directly; overrides in subclasses
        /// replace or extend that call.
        /// </summary>
        protected virtual void OnFacingsAnswerTrendChanged()
        {
            FacingsAnswerTrendChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnOutOfStockAnswerTrendChanged()
        {
            OutOfStockAnswerTrendChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDistributionAnswerTrendChanged()
        {
            DistributionAnswerTrendChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnFacingsTargetExceptionChanged(MonitoringFacingsTarget monitoringFacingsTarget)
        {
            FacingsTargetExceptionChanged?.Invoke(this, monitoringFacingsTarget);
        }

        private void OnIsCheckedChanged()
        {
            IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Synchronous: it asks the business product to validate one question and counts failures
        /// by type. For example, failures [Error, Warning, Warning] give errorCount 1, warningCount
        /// 2 and three results. Types other than Error and Warning are listed but added to neither
        /// count. Every caller in this class runs it inside a CustomTaskScheduler.Schedule
        /// delegate.
        /// </summary>
        private MonitoringQuestionValidationCollectionPresenter GetFailedQuestionValidaitonsInternalAsync(MonitoringQuestion monitoringQuestion)
        {
            int errorCount = 0;
            int warningCount = 0;
            List<MonitoringQuestionValidationResult> monitoringQuestionValidationResults = new List<MonitoringQuestionValidationResult>();
            foreach (var failedValidation in _editableMonitoringProduct.Validate(monitoringQuestion.BlMonitoringQuestion).FailedValidations)
            {
                if (failedValidation.Type == BusinessLayer.Infrastructure.ValidationResultType.Error)
                {
                    errorCount++;
                }

                if (failedValidation.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning)
                {
                    warningCount++;
                }

                monitoringQuestionValidationResults.Add(new MonitoringQuestionProductValidationResult(failedValidation, monitoringQuestion.BlMonitoringQuestion, _editableMonitoringProduct, _customer, _campaign, _salesTeam));
            }

            return new MonitoringQuestionValidationCollectionPresenter(monitoringQuestionValidationResults, errorCount, warningCount);
        }

        /// <summary>
        /// The set is built in a local and assigned only after the loop, so the field stays null
        /// until every question has been checked.
        /// </summary>
        private async Task InitAnsweredQuestionIfNecessary()
        {
            if (_answeredQuestion == null)
            {
                HashSet<int> answeredQuestion = new HashSet<int>();

                foreach (var monitoringQuestion in MonitoringQuestions)
                {
                    if (await monitoringQuestion.IsAnsweredAsync(this))
                    {
                        answeredQuestion.Add(monitoringQuestion.MonitoringQuestionInternalId);
                    }
                }

                _answeredQuestion = answeredQuestion;
            }
        }

        /// <summary>
        /// Does nothing when the product has no questions. Otherwise it adds or removes the id and
        /// raises both count events only when membership actually changes; for example, answering
        /// an already answered question again finds the id present and raises nothing.
        /// </summary>
        private void UpdateAnsweredQuestionCount(MonitoringQuestion question, bool isAnswer)
        {
            int internalId = question.MonitoringQuestionInternalId;

            if (MonitoringQuestions.Any())
            {
                if (!isAnswer)
                {
                    if (_answeredQuestion.Contains(internalId))
                    {
                        _answeredQuestion.Remove(internalId);
                        RaiseAnsweredQuestionCountChanged();
                        _editableMonitoringAnswer.RaiseMonitoredProductsCountChangedEvent();
                    }
                }
                else
                {
                    if (!_answeredQuestion.Contains(internalId))
                    {
                        _answeredQuestion.Add(internalId);
                        RaiseAnsweredQuestionCountChanged();
                        _editableMonitoringAnswer.RaiseMonitoredProductsCountChangedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// When a question becomes available it is counted only if IsAnsweredAsync reports an
        /// answer. When it becomes unavailable it is removed whatever its answer, so hidden
        /// questions do not add to the count. Unlike UpdateAnsweredQuestionCount, this method
        /// builds the set itself.
        /// </summary>
        private async Task UpdateAnsweredConditionalQuestionCount(MonitoringQuestion question, bool isAvailable)
        {
            int internalId = question.MonitoringQuestionInternalId;

            await InitAnsweredQuestionIfNecessary();

            if (isAvailable)
            {
                if (await question.IsAnsweredAsync(this))
                {
                    if (!_answeredQuestion.Contains(internalId))
                    {
                        _answeredQuestion.Add(internalId);
                        RaiseAnsweredQuestionCountChanged();
                        _editableMonitoringAnswer.RaiseMonitoredProductsCountChangedEvent();
                    }
                }
            }
            else
            {
                if (_answeredQuestion.Contains(internalId))
                {
                    _answeredQuestion.Remove(internalId);
                    RaiseAnsweredQuestionCountChanged();
                    _editableMonitoringAnswer.RaiseMonitoredProductsCountChangedEvent();
                }
            }
        }

        /// <summary>
        /// The old entry is removed before the new one is added because Dictionary.Add throws on an
        /// existing key. Example: totals of 3 errors and 2 warnings with this question holding 1
        /// error and 2 warnings become 2 and 0 after removal, and a new result of 0 errors and 1
        /// warning gives 2 and 1.
        /// </summary>
        private async Task UpdateFailedAnswerValidations(MonitoringQuestion question, MonitoringQuestionValidationCollectionPresenter monitoringQuestionValidationCollectionPresenter)
        {
            int oldErrorCount = _errorCount;
            int oldWarningCount = _warningCount;

            RemoveFailedValidation(question);
            AddFailedValidation(question, monitoringQuestionValidationCollectionPresenter);

            // Notification depends only on the totals. For example, one warning replaced by a
            // different warning keeps both totals equal, so neither the callback nor
            // ValidationStatusChanged runs.
            if (oldErrorCount != _errorCount || oldWarningCount != _warningCount)
            {
                await _updateAnswerValidationStatus(GetValidationStatus());
                RaiseValidationStatusChanged();
            }
        }

        /// <summary>
        /// Validation totals are settled first, then answered counts, and only then are the change
        /// events posted for every calculated question.
        /// </summary>
        private async Task UpdateCalculatedQuestionsAsync()
        {
            await UpdateFailedAnswerValidationsForCalculatedQuestionsAsync();
            await UpdateAnsweredConditionalQuestionCountForCalculatedQuestionsAsync();
            RaiseAnsweredQuestionChangedForCalculatedQuestion();
        }

        /// <summary>
        /// The totals are compared once across the whole loop, so several calculated questions
        /// changing together produce a single callback and a single status event.
        /// </summary>
        private async Task UpdateFailedAnswerValidationsForCalculatedQuestionsAsync()
        {
            int oldErrorCount = _errorCount;
            int oldWarningCount = _warningCount;

            foreach (var calculatedMonitoringQuestion in _calculatedMonitoringQuestions)
            {
                var monitoringQuestionValidationCollectionPresenter = await GetFailedQuestionValidationsAsync(calculatedMonitoringQuestion);

                RemoveFailedValidation(calculatedMonitoringQuestion);
                AddFailedValidation(calculatedMonitoringQuestion, monitoringQuestionValidationCollectionPresenter);
            }

            if (oldErrorCount != _errorCount || oldWarningCount != _warningCount)
            {
                await _updateAnswerValidationStatus(GetValidationStatus());
                RaiseValidationStatusChanged();
            }
        }

        /// <summary>
        /// Each calculated question counts as answered when the business product holds a decimal
        /// value for it.
        /// </summary>
        private async Task UpdateAnsweredConditionalQuestionCountForCalculatedQuestionsAsync()
        {
            foreach (var calculatedMonitoringQuestion in _calculatedMonitoringQuestions)
            {
                bool isAnswered = false;
                await CustomTaskScheduler.Schedule(() => { isAnswered = _editableMonitoringProduct.GetAnswer(calculatedMonitoringQuestion.BlDecimalMonitoringQuestion).HasValue; });
                UpdateAnsweredQuestionCount(calculatedMonitoringQuestion, isAnswered);
            }
        }

        /// <summary>
        /// Announces every calculated question, whether or not its state changed.
        /// </summary>
        private void RaiseAnsweredQuestionChangedForCalculatedQuestion()
        {
            foreach (var calculatedMonitoringQuestion in _calculatedMonitoringQuestions)
            {
                RaiseAnsweredQuestionChanged(calculatedMonitoringQuestion);
            }
        }

        /// <summary>
        /// Collects the presenter questions that depend on the answered question, then revalidates,
        /// recounts and announces them in the same order as the calculated-question refresh.
        /// </summary>
        private async Task UpdateMutualQuestionsAsync(BusinessLayer.Monitorings.MonitoringQuestionDependencyCollection mutualQuestions)
        {
            var alMutualQuestions = new List<MonitoringQuestion>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The dependency collection is loaded only when it has not been loaded yet.
                if (!mutualQuestions.IsLoaded)
                {
                    mutualQuestions.LoadItems();
                }

                foreach (var mutualQuestion in mutualQuestions)
                {
                    MonitoringQuestion localMutualQuestion = MonitoringQuestions.FirstOrDefault(x => x.MonitoringQuestionInternalId == mutualQuestion.Question.MonitoringQuestionInternalId);
                    // A dependency is kept only when this product has a presenter with the same
                    // internal id and the owning answer reports the question as available for this
                    // product; unavailable ones are neither revalidated nor counted.
                    if (localMutualQuestion != null && _editableMonitoringAnswer.BlEditableMonitoringAnswer.GetQuestionIsAvailableForMonitoringProduct(mutualQuestion.Question, _editableMonitoringProduct))
                    {
                        alMutualQuestions.Add(localMutualQuestion);
                    }
                }
            });

            await UpdateFailedAnswerValidationsForMutualQuestionsAsync(alMutualQuestions);
            await UpdateAnsweredQuestionCountForMutualQuestionsAsync(alMutualQuestions);
            RaiseAnsweredQuestionChangedForMutualQuestion(alMutualQuestions);
        }

        /// <summary>
        /// Like the calculated-question version, it compares totals once across all mutual
        /// questions and notifies at most once.
        /// </summary>
        private async Task UpdateFailedAnswerValidationsForMutualQuestionsAsync(List<MonitoringQuestion> mutualQuestions)
        {
            int oldErrorCount = _errorCount;
            int oldWarningCount = _warningCount;

            foreach (var mutualQuestion in mutualQuestions)
            {
                var monitoringQuestionValidationCollectionPresenter = await GetFailedQuestionValidationsAsync(mutualQuestion);

                RemoveFailedValidation(mutualQuestion);
                AddFailedValidation(mutualQuestion, monitoringQuestionValidationCollectionPresenter);
            }

            if (oldErrorCount != _errorCount || oldWarningCount != _warningCount)
            {
                await _updateAnswerValidationStatus(GetValidationStatus());
                RaiseValidationStatusChanged();
            }
        }

        /// <summary>
        /// Only Logical, Distribution and OutOfStock mutual questions are recounted; questions of
        /// other data types are still revalidated and announced, but their answered count is left
        /// as it was.
        /// </summary>
        private async Task UpdateAnsweredQuestionCountForMutualQuestionsAsync(List<MonitoringQuestion> mutualQuestions)
        {
            foreach (var mutualQuestion in mutualQuestions)
            {
                bool isAnswered = false;
                await CustomTaskScheduler.Schedule(() =>
                {
                    switch (mutualQuestion.DataType)
                    {
                        case MonitoringQuestionDataType.Logical:
                            isAnswered = _editableMonitoringProduct.GetAnswer(((LogicalMonitoringQuestion)mutualQuestion).BlLogicalMonitoringQuestion).HasValue;
                            break;
                        case MonitoringQuestionDataType.Distribution:
                            isAnswered = _editableMonitoringProduct.GetAnswer(((DistributionMonitoringQuestion)mutualQuestion).BlDistributionMonitoringQuestion).HasValue;
                            break;
                        case MonitoringQuestionDataType.OutOfStock:
                            isAnswered = _editableMonitoringProduct.GetAnswer(((OutOfStockMonitoringQuestion)mutualQuestion).BlOutOfStockMonitoringQuestion).HasValue;
                            break;
                    }
                });

                // The casts match the DataType branches, so each presenter is passed as the type
                // whose business answer was just read.
                switch (mutualQuestion.DataType)
                {
                    case MonitoringQuestionDataType.Logical:
                        UpdateAnsweredQuestionCount((LogicalMonitoringQuestion)mutualQuestion, isAnswered);
                        break;
                    case MonitoringQuestionDataType.Distribution:
                        UpdateAnsweredQuestionCount((DistributionMonitoringQuestion)mutualQuestion, isAnswered);
                        break;
                    case MonitoringQuestionDataType.OutOfStock:
                        UpdateAnsweredQuestionCount((OutOfStockMonitoringQuestion)mutualQuestion, isAnswered);
                        break;
                }
            }
        }

        private void RaiseAnsweredQuestionChangedForMutualQuestion(List<MonitoringQuestion> mutualQuestions)
        {
            foreach (var mutualQuestion in mutualQuestions)
            {
                RaiseAnsweredQuestionChanged(mutualQuestion);
            }
        }

        /// <summary>
        /// The handler is copied to a local before the null check, and the posted lambda invokes
        /// that copy, so a later unsubscription cannot leave the posted call without a delegate.
        /// </summary>
        private void RaiseAnsweredQuestionCountChanged()
        {
            var handler = AnsweredQuestionCountChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Builds the failure dictionary once, validating every question. AddFailedValidation takes
        /// the same lock again on the same thread, which C# lock allows because it is re-entrant.
        /// </summary>
        private async Task CreateFailedAnswerValidationsIfNecessary()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                lock (_lockObject)
                {
                    if (_failedAnwerValidations == null)
                    {
                        _failedAnwerValidations = new Dictionary<int, MonitoringQuestionValidationCollectionPresenter>();

                        foreach (var monitoringQuestion in MonitoringQuestions)
                        {
                            var monitoringValidationCollection = GetFailedQuestionValidaitonsInternalAsync(monitoringQuestion);
                            AddFailedValidation(monitoringQuestion, monitoringValidationCollection);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Empty collections are not stored, and the totals grow by exactly the stored collection's
        /// counts, which RemoveFailedValidation later subtracts.
        /// </summary>
        private void AddFailedValidation(MonitoringQuestion question, MonitoringQuestionValidationCollectionPresenter monitoringQuestionValidationCollectionPresenter)
        {
            lock (_lockObject)
            {
                if (monitoringQuestionValidationCollectionPresenter.Count > 0)
                {
                    _failedAnwerValidations.Add(question.MonitoringQuestionInternalId, monitoringQuestionValidationCollectionPresenter);

                    _errorCount += monitoringQuestionValidationCollectionPresenter.ErrorCount;
                    _warningCount += monitoringQuestionValidationCollectionPresenter.WarningCount;
                }
            }
        }

        /// <summary>
        /// Subtracts the stored counts before removing the entry; an id without an entry is left
        /// alone, since it contributed nothing to the totals.
        /// </summary>
        private void RemoveFailedValidation(MonitoringQuestion question)
        {
            lock (_lockObject)
            {
                int questionInternalId = question.MonitoringQuestionInternalId;
                if (_failedAnwerValidations.ContainsKey(questionInternalId))
                {
                    var validation = _failedAnwerValidations[questionInternalId];
                    _errorCount -= validation.ErrorCount;
                    _warningCount -= validation.WarningCount;

                    _failedAnwerValidations.Remove(questionInternalId);
                }
            }
        }

        private void RaiseValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, EventArgs.Empty));
            }
        }

        private void RaiseAnsweredQuestionChanged(MonitoringQuestion monitoringQuestion)
        {
            var handler = AnsweredQuestionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, monitoringQuestion));
            }
        }

        /// <summary>
        /// Errors take priority over warnings. For example, 0 errors and 0 warnings give IsValid, 0
        /// errors and 2 warnings give FailedOnlyWarningValidations, and 1 error with 3 warnings
        /// gives OneOrMoreErrorValidationsFailed.
        /// </summary>
        private ValidationStatus GetValidationStatus()
        {
            var validationState = ValidationStatus.IsValid;

            if (_errorCount == 0 && _warningCount > 0)
            {
                validationState = ValidationStatus.FailedOnlyWarningValidations;
            }
            else if (_errorCount > 0)
            {
                validationState = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }

            return validationState;
        }

        /// <summary>
        /// Aktualizácia stavu lineárnej otázky
        /// </summary>
        private async Task<LinearSpaceMonitoringQuestion> UpdateLinearSpaceQuestionAnsweredStatusAsync()
        {
            LinearSpaceMonitoringQuestion linearSpaceQuestion = null;
            bool isAnswered = false;

            // The decimal-place setting is read before scheduling because
            // MonitoringQuestion.Create needs it to build the presenter.
            int numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringDefinition.MonitoringQuestions.LoadItems();
                // Only the first linear-space question of the definition is considered; a new
                // presenter is created for it, and it matches the answered set by its internal id.
                var monitoringQuestion = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringDefinition.MonitoringQuestions.FirstOrDefault(x => x.DataType == BusinessLayer.Monitorings.MonitoringQuestionDataType.LinearSpace);
                if (monitoringQuestion != null)
                {
                    linearSpaceQuestion = (LinearSpaceMonitoringQuestion)MonitoringQuestion.Create(monitoringQuestion, numberOfDecimalPlaces);
                    isAnswered = _editableMonitoringProduct.GetAnswer((BusinessLayer.Monitorings.LinearSpaceMonitoringQuestion)monitoringQuestion).HasValue;
                }
            });

            if (linearSpaceQuestion != null)
            {
                UpdateAnsweredQuestionCount(linearSpaceQuestion, isAnswered);
            }

            return linearSpaceQuestion;
        }

        /// <summary>
        /// Reacts to a conditional question becoming available or unavailable on the business
        /// product. It builds a presenter for the question, reloads the owner's cached bulk
        /// availability, updates the answered count, posts QuestionAvailabilityChanged, and then
        /// revalidates the question. Being async void, it returns to the business product at its
        /// first await, and the remaining steps finish later.
        /// </summary>
        private async void HandleOnEditableMonitoringProductOnConditionalQuestionAvailabilityChanged(object sender, BusinessLayer.Monitorings.MonitoringQuestionAvailabilityChangedEventArgs monitoringQuestionAvailabilityChangedEventArgs)
        {
            int numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();
            var question = MonitoringQuestion.Create(monitoringQuestionAvailabilityChangedEventArgs.Question, numberOfDecimalPlaces);

            await _editableMonitoringAnswer.ReloadCachedBulkAnswerQuestionsAvailability(question);

            await UpdateAnsweredConditionalQuestionCount(question, monitoringQuestionAvailabilityChangedEventArgs.IsAvailable);

            var handler = QuestionAvailabilityChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, new MonitoringQuestionAvailabilityChangedEventArgs(question, monitoringQuestionAvailabilityChangedEventArgs.IsAvailable)));
            }

            // The failure dictionary may not exist yet if no setter or getter has run, so it is
            // built before the question's failures are replaced.
            await CreateFailedAnswerValidationsIfNecessary();
            MonitoringQuestionValidationCollectionPresenter monitoringValidationCollection = await GetFailedQuestionValidationsAsync(question);
            await UpdateFailedAnswerValidations(question, monitoringValidationCollection);

            // Availability changes of Decimal, Integer, Facings and LinearSpace questions also
            // refresh the calculated questions; other data types skip that step.
            if (question.DataType == MonitoringQuestionDataType.Decimal || question.DataType == MonitoringQuestionDataType.Integer || question.DataType == MonitoringQuestionDataType.Facings || question.DataType == MonitoringQuestionDataType.LinearSpace)
            {
                await UpdateCalculatedQuestionsAsync();
            }
        }

        #endregion Private methods

        #region IDisposable

        /// <summary>
        /// Removes the availability handler added in the constructor, so later business-layer
        /// availability changes no longer reach this instance.
        /// </summary>
        public virtual void Dispose()
        {
            _editableMonitoringProduct.ConditionalQuestionAvailabilityChanged -= HandleOnEditableMonitoringProductOnConditionalQuestionAvailabilityChanged;
        }

        #endregion IDisposable

        #region Public abstract properties

        /// <summary>
        /// Kind of editable product, supplied by each subclass.
        /// </summary>
        public abstract EditableMonitoringProductType Type { get; }

        #endregion Public abstract properties
    }
}
