/*
 * Wraps a business-layer form answer for editing. It builds editable question objects from the
 * answer's business questions on first use, tracks validation error and warning counts, and saves,
 * deletes or reverts the answer through CustomTaskScheduler. GetQuestionCollectionAsync loads the
 * questions once under a semaphore, and ValidateQuestions reads that list, validates each business
 * question on the scheduler and raises ValidationStatusChanged only when the totals change.
 * Business collection changes are posted to the UI context, where they update _questions in place
 * and raise EditableFormQuestionCollectionChanged with indexes counted among visible rows. Group
 * expand and collapse events do the same for their child rows. RevertChangesAsync swaps in a
 * freshly loaded business answer and clears every cache so later calls rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.ApplicationLayer.Forms.Questions;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using FormAnswerValidationResult = Ixritec.ApplicationLayer.Forms.Data.FormAnswerValidationResult;
using FormQuestion = Ixritec.BusinessLayer.Forms.FormQuestion;
using GroupFormQuestion = Ixritec.ApplicationLayer.Forms.Questions.GroupFormQuestion;
using Task = System.Threading.Tasks.Task;

namespace Ixritec.ApplicationLayer.Forms
{
    /// <summary>
    /// Holds a handler on the business question collection and owns the loaded question objects, so
    /// Dispose must be called to detach the handler and dispose the questions.
    /// </summary>
    public class EditableFormAnswer : FormAnswer, IDisposable
    {
        /// <summary>
        /// Used to raise answer collection events on the definition and, in RevertChangesAsync, to
        /// reload the stored answers; EditableFormAnswerChanged skips raising when it is null.
        /// </summary>
        private readonly FormDefinition _formDefinition;
        /// <summary>
        /// Set only by the three-argument constructor; when present, both GetSourceTaskAsync
        /// overloads return it without asking the base class.
        /// </summary>
        private readonly TaskLinkedToForm _taskLinkedToForm;

        /// <summary>
        /// True until the first completed SaveAsync; it chooses Add or Change when saving and
        /// decides whether DeleteAsync notifies anyone at all.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Null means validation has not run since construction or the last revert;
        /// CreateFailedAnswerValidationsIfNecessary uses null as its trigger.
        /// </summary>
        private List<FormAnswerValidationResult> _failedAnwerValidations;
        /// <summary>
        /// Null until the first GetQuestionCollectionAsync call. It holds every question in
        /// business order, including children of collapsed groups, so its indexes differ from
        /// visible-row indexes.
        /// </summary>
        private List<EditableFormQuestion> _questions;
        /// <summary>
        /// Initial count of 1 lets only one caller at a time run the check-and-build in
        /// GetQuestionCollectionAsync, so the list is built and the business handler subscribed
        /// once.
        /// </summary>
        private SemaphoreSlim _questionsLock = new SemaphoreSlim(1);

        /// <summary>
        /// Totals from the last ValidateQuestions run; new totals are compared against these to
        /// decide whether ValidationStatusChanged is raised.
        /// </summary>
        private int _errorCount;
        private int _warningCount;
        /// <summary>
        /// Keeps BlFormAnswer.Edit from being called more than once until RevertChangesAsync resets
        /// it.
        /// </summary>
        private bool _isPreparedForEdit;
        /// <summary>
        /// Set once the business questions have run LoadItems, so GetIsLeastOneQuestionFilled does
        /// not load them a second time.
        /// </summary>
        private bool _isQuestionLoaded;

        public event EventHandler<EditableFormQuestionCollectionChangedEventArgs> EditableFormQuestionCollectionChanged;
        public event EventHandler<ValidationStatusChangedEventArgs> ValidationStatusChanged;

        internal EditableFormAnswer(BusinessLayer.Forms.FormAnswer formAnswer, FormDefinition formDefinition, TaskLinkedToForm taskLinkedToForm)
            : this(formAnswer, formDefinition)
        {
            // Runs after the chained constructor has set every other field.
            _taskLinkedToForm = taskLinkedToForm;
        }

        internal EditableFormAnswer(BusinessLayer.Forms.FormAnswer formAnswer, FormDefinition formDefinition)
            : base(formAnswer, formDefinition)
        {
            _isQuestionLoaded = false;
            _formDefinition = formDefinition;
            // An answer without an internal id has never been persisted.
            _isNew = !formAnswer.AnswerInternalId.HasValue;
            _errorCount = 0;
            _warningCount = 0;
            // Each answer has its own uploader, which SaveAsync flushes after the business save.
            BlobUploader = new BlobUploader();
        }

        public bool IsSignatureMandatory => FormDefinition.SignatureIsMandatory;

        /// <summary>
        /// Reads the id from the business object directly, whereas _isNew only changes when
        /// SaveAsync completes here.
        /// </summary>
        public bool WasSavedAlready => BlFormAnswer.AnswerInternalId.HasValue;

        public bool PreviewMode => FormDefinition.PreviewMode;

        internal BlobUploader BlobUploader { get; }

        /// <summary>
        /// The order matters. The business save runs first so the answer has an AnswerInternalId
        /// for the gamification recalculation. Blobs are synchronized next, and only then are
        /// listeners told.
        /// </summary>
        public async Task SaveAsync()
        {
            if (PreviewMode) throw new InvalidOperationException("Cannot save form answer in preview mode.");
            await CustomTaskScheduler.Schedule(BlFormAnswer.Save);
            await BlobUploader.BackgroundSynchronizationAsync();
            // Chosen before _isNew is cleared; a new answer reports Add on its first save and
            // Change on every later save.
            EditableFormAnswerCollectionAction action = _isNew ? EditableFormAnswerCollectionAction.Add : EditableFormAnswerCollectionAction.Change;
            await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Forms, this.BlFormAnswer.AnswerInternalId);
            EditableFormAnswerChanged(action);
            // Cleared last, so a save that throws earlier leaves the answer still treated as new.
            _isNew = false;
        }

        public async Task DeleteAsync()
        {
            if (PreviewMode) throw new InvalidOperationException("Cannot delete form answer in preview mode.");
            await CustomTaskScheduler.Schedule(BlFormAnswer.Delete);

            // An answer that was never saved has no id to recalculate and was never announced, so
            // no Remove event is raised for it.
            if (!_isNew)
            {
                await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Forms, this.BlFormAnswer.AnswerInternalId);
                EditableFormAnswerChanged(EditableFormAnswerCollectionAction.Remove);
            }
        }

        public async Task<bool> CanCopyHistoricalAnswerAsync()
        {
            // Both definition flags must be set before the questions are examined; checking them
            // loads the question collection as a side effect.
            bool result = FormDefinition.AllowUseHistoricalAnswer && FormDefinition.AllowCopyHistoricalAnswer;

            if (result)
                result = await GetIsLeastOneLastAnswerAvailableAsync();

            return result;
        }

        public async Task SetSignatureAsync(byte[] signature)
        {
            // The assignment runs on the custom scheduler, as other business-object access in this
            // class does.
            await CustomTaskScheduler.Schedule(() => BlFormAnswer.Signature = signature);
        }

        public override async Task<TaskLinkedToForm> GetSourceTaskAsync(Customer customer)
        {
            // An injected task wins. Otherwise only a saved answer, one with an id, asks the base
            // class; an unsaved answer without an injected task yields null.
            TaskLinkedToForm linkedTask = null;
            if (_taskLinkedToForm != null)
            {
                linkedTask = _taskLinkedToForm;
            }
            else if (BlFormAnswer.AnswerInternalId.HasValue)
            {
                linkedTask = await base.GetSourceTaskAsync(customer);
            }

            return linkedTask;
        }

        public override async Task<TaskLinkedToForm> GetSourceTaskAsync()
        {
            // Same lookup order as the overload that takes a customer.
            TaskLinkedToForm linkedTask = null;
            if (_taskLinkedToForm != null)
            {
                linkedTask = _taskLinkedToForm;
            }
            else if (BlFormAnswer.AnswerInternalId.HasValue)
            {
                linkedTask = await base.GetSourceTaskAsync();
            }

            return linkedTask;
        }

        public async Task<CollectionPresenter<FormAnswerValidationResult>> GetFailedAnswerValidationsAsync()
        {
            // Validation runs only on the first call; the presenter wraps the list current now,
            // and a later validation replaces that list rather than changing it.
            await CreateFailedAnswerValidationsIfNecessary();
            return new CollectionPresenter<FormAnswerValidationResult>(_failedAnwerValidations);
        }

        public async Task<EditableFormAnswerValidationStatus> GetValidationStatusAsync()
        {
            return await GetValidationStatusAsync(false);
        }

        /// <summary>
        /// When the flag is true and the questions were never loaded, validation is skipped and the
        /// status comes from the current counts. Those are 0 and 0 after construction or revert,
        /// which gives IsValid.
        /// </summary>
        internal async Task<EditableFormAnswerValidationStatus> GetValidationStatusAsync(bool initializeValidationIfQuestionWasLoaded)
        {
            EditableFormAnswerValidationStatus result = EditableFormAnswerValidationStatus.IsValid;

            if (!initializeValidationIfQuestionWasLoaded || _questions != null)
            {
                await CreateFailedAnswerValidationsIfNecessary();
            }

            // Errors take precedence: 2 errors and 3 warnings gives
            // OneOrMoreErrorValidationsFailed, while 0 errors and 3 warnings gives
            // FailedOnlyWarningValidations.
            if (_errorCount == 0 && _warningCount > 0)
            {
                result = EditableFormAnswerValidationStatus.FailedOnlyWarningValidations;
            }
            else if (_errorCount > 0)
            {
                result = EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed;
            }

            return result;
        }

        public async Task<EditableFormAnswerSaveValidationStatus> GetSaveValidationStatusAsync()
        {
            EditableFormAnswerSaveValidationStatus result = EditableFormAnswerSaveValidationStatus.IsValid;

            // Emptiness is checked first, so an answer with nothing filled reports IsEmpty even
            // when a mandatory signature is also missing.
            if (!(await GetIsLeastOneQuestionFilled()))
            {
                result = EditableFormAnswerSaveValidationStatus.IsEmpty;
            }
            else if (FormDefinition.SignatureIsMandatory)
            {
                // A null signature and a zero-length array both count as missing.
                if (Signature == null || Signature.Length == 0)
                {
                    result = EditableFormAnswerSaveValidationStatus.SignatureIsRequired;
                }
            }

            return result;
        }

        public bool GetThatLeastOneQuestionIsFilled()
        {
            bool result = false;
            // Looks only at editable questions that are already loaded and returns false before
            // GetQuestionCollectionAsync has run, unlike GetIsLeastOneQuestionFilled, which loads
            // the business questions itself.
            if (_questions!=null)
                result = _questions.Any(x => x.IsFilled);
        
            return result;
        }

        public async Task<CollectionPresenter<EditableFormQuestion>> GetQuestionCollectionAsync(bool allExpanded = false)
        {
            await _questionsLock.WaitAsync();
            try
            {
                if (_questions == null)
                {
                    // Built into a local list and assigned only after the scheduler work finishes,
                    // so _questions never holds a half-filled list.
                    var questions = new List<EditableFormQuestion>();
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        var blQuestions = BlFormAnswer.Questions;
                        // This block runs only while _questions is null, so the handler is added
                        // once per build; RevertChangesAsync and Dispose remove it.
                        blQuestions.BusinessCollectionChanged += HandleQuestionBusinessCollectionChanged;
                        blQuestions.LoadItems();
                        _isQuestionLoaded = true;
                        foreach (var blQuestion in blQuestions)
                        {
                            // Questions for which Create returns null are left out of the list.
                            var question = EditableFormQuestion.Create(blQuestion, this);
                            if (question != null)
                            {
                                var groupQuestion = question as GroupFormQuestion;
                                if (groupQuestion != null)
                                {
                                    // Expand and collapse of a group drive
                                    // HandleGroupFormQuestionOnExpandStateChanged, which reports
                                    // the group's child rows.
                                    groupQuestion.ExpandStateChanged +=
                                        HandleGroupFormQuestionOnExpandStateChanged;
                                }
                                questions.Add(question);
                            }
                        }
                    });
                    _questions = questions;
                }

                // Each call returns a new list. With allExpanded, every question is returned;
                // without it, IsVisible hides the children of collapsed groups.
                return allExpanded
                    ? new CollectionPresenter<EditableFormQuestion>(_questions.ToList())
                    : new CollectionPresenter<EditableFormQuestion>(
                        _questions.Where(q => IsVisible(q, _questions)).ToList());
            }
            finally
            {
                _questionsLock.Release();
            }
        }

        /// <summary>
        /// Requires a saved answer: AnswerInternalId.Value throws InvalidOperationException when
        /// the id is null. The definition's answers are reloaded, and the stored answer with the
        /// same id replaces the edited one.
        /// </summary>
        public async Task RevertChangesAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                var formDefinitionBl = _formDefinition.FormDefinitionBl;
                
                formDefinitionBl.Answers.LoadItems();
                
                var formAnswerBl = formDefinitionBl.Answers.GetFormAnswer(BlFormAnswer.AnswerInternalId.Value);
                
                // Detached from the old question collection before the swap, otherwise that
                // collection would keep calling into this instance.
                BlFormAnswer.Questions.BusinessCollectionChanged -= HandleQuestionBusinessCollectionChanged;
                SetBlFormAnswer(formAnswerBl);
            });
            
            // Handlers are removed and questions disposed, then the field is nulled so the next
            // GetQuestionCollectionAsync rebuilds from the new business answer and subscribes
            // again.
            ReleaseQuestions();
            _questions = null;

            // Counts and the cached failures are reset so the next status query runs validation
            // again; no ValidationStatusChanged event is raised here.
            _errorCount = 0;
            _warningCount = 0;
            _failedAnwerValidations = null;
            _isPreparedForEdit = false;
        }

        public async Task PrepareForEditAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Edit is called at most once and never for a read-only answer.
                if (!_isPreparedForEdit && !BlFormAnswer.IsReadOnly)
                {
                    BlFormAnswer.Edit();
                    _isPreparedForEdit = true;
                }

                // The signature is cleared on every call, read-only or not, so the answer must be
                // signed again after editing starts.
                BlFormAnswer.Signature = null;
            });
        }

        internal async Task<bool> GetIsLeastOneLastAnswerAvailableAsync()
        {
            bool result = false;

            // Uses the full list, so questions hidden inside collapsed groups count too.
            var questions = await GetQuestionCollectionAsync(true);

            foreach (var q in questions)
            {
                if (q.IsLastAnswerAvailable)
                {
                    // Only the listed types count; a last answer available on any other type is
                    // ignored.
                    switch (q.Type)
                    {
                        case FormQuestionType.Customer:
                        case FormQuestionType.CustomerContact:
                        case FormQuestionType.Date:
                        case FormQuestionType.Logical:
                        case FormQuestionType.ManyFromMany:
                        case FormQuestionType.Numeric:
                        case FormQuestionType.OneFromMany:
                        case FormQuestionType.Product:
                        case FormQuestionType.Text:
                        case FormQuestionType.Wholesaler:
                            {
                                result = true;
                                break;
                            }
                    }
                }
                // Stops at the first qualifying question.
                if (result)
                    break;
            }

            return result;
        }

        public async Task CopyAllLastAnswersAsync()
        {
            // Throws before any question is loaded or changed.
            if (!_formDefinition.AllowCopyHistoricalAnswer)
            {
                throw new InvalidOperationException("Copying historical answers is not allowed");
            }

            var questionPresenter = await GetQuestionCollectionAsync(true);
            // Copied into a fixed list before the scheduler work iterates it.
            var questions = questionPresenter.ToList();

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var q in questions)
                {
                    if (q.IsLastAnswerAvailable)
                    {
                        // Each listed type is cast to its matching editable class, so a question
                        // whose Type and class disagree throws InvalidCastException; unlisted
                        // types are left unchanged.
                        switch (q.Type)
                        {
                            case FormQuestionType.Customer:
                                {
                                    EditableCustomerFormQuestion editableCustomerFormQuestion =
                                        (EditableCustomerFormQuestion)q;
                                    editableCustomerFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.CustomerContact:
                                {
                                    EditableCustomerContactFormQuestion editableCustomerContactFormQuestion =
                                        (EditableCustomerContactFormQuestion)q;
                                    editableCustomerContactFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.Date:
                                {
                                    EditableDateFormQuestion editableDateFormQuestion = (EditableDateFormQuestion)q;
                                    editableDateFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.Logical:
                                {
                                    EditableLogicalFormQuestion editableLogicalFormQuestion =
                                        (EditableLogicalFormQuestion)q;
                                    editableLogicalFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.ManyFromMany:
                                {
                                    EditableManyFromManyFormQuestion editableManyFromManyFormQuestion =
                                        (EditableManyFromManyFormQuestion)q;
                                    editableManyFromManyFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.Numeric:
                                {
                                    EditableNumericFormQuestion editableNumericFormQuestion =
                                        (EditableNumericFormQuestion)q;
                                    editableNumericFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.OneFromMany:
                                {
                                    EditableOneFromManyFormQuestion editableOneFromManyFormQuestion =
                                        (EditableOneFromManyFormQuestion)q;
                                    editableOneFromManyFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.Product:
                                {
                                    EditableProductFormQuestion editableProductFormQuestion =
                                        (EditableProductFormQuestion)q;
                                    editableProductFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.Text:
                                {
                                    EditableTextFormQuestion editableTextFormQuestion = (EditableTextFormQuestion)q;
                                    editableTextFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                            case FormQuestionType.Wholesaler:
                                {
                                    EditableWholesalerFormQuestion editableEditableWholesalerFormQuestion =
                                        (EditableWholesalerFormQuestion)q;
                                    editableEditableWholesalerFormQuestion.CopyAnswerFromLastAnswer();
                                    break;
                                }
                        }
                    }
                }
            });

            // The copied answers change what validates, so validation runs again and may raise
            // ValidationStatusChanged.
            await ValidateQuestions();
        }

        internal async Task UpdateQuestionsFailedValidation()
        {
            await ValidateQuestions();
        }

        /// <summary>
        /// Checks IsAnswered on the business questions rather than the editable wrappers, loading
        /// them if needed; an empty collection gives false.
        /// </summary>
        internal async Task<bool> GetIsLeastOneQuestionFilled()
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    var questions = BlFormAnswer.Questions;
                    if (!_isQuestionLoaded)
                    {
                        questions.LoadItems();
                        _isQuestionLoaded = true;
                    }
                    result = questions.Any(x => x.IsAnswered);
                });

            return result;
        }

        private async Task CreateFailedAnswerValidationsIfNecessary()
        {
            if (_failedAnwerValidations == null)
            {
                await ValidateQuestions();
            }
        }

        /// <summary>
        /// Only does anything when the answer has a definition.
        /// </summary>
        private void EditableFormAnswerChanged(EditableFormAnswerCollectionAction action)
        {
            if (_formDefinition != null)
            {
                if (action == EditableFormAnswerCollectionAction.Remove)
                {
                    // A removal passes this instance itself.
                    _formDefinition.RaiseEditableFormAnswerCollectionChangedEvent(this, action);
                }
                else
                {
                    // Add and Change pass a new wrapper around the same business answer, which
                    // starts with no loaded questions or subscribed handlers of its own.
                    _formDefinition.RaiseEditableFormAnswerCollectionChangedEvent(
                        new EditableFormAnswer(BlFormAnswer, _formDefinition), action);
                }
            }
        }

        /// <summary>
        /// Collects the contiguous run of rows after the group whose parent is the group or a row
        /// already collected, which covers nested children. Example: group at index 2, children at
        /// 3 and 4, a child of 4 at 5, and an unrelated row at 6 give rows 3 to 5 with start index
        /// 3.
        /// </summary>
        private void HandleGroupFormQuestionOnExpandStateChanged(object sender, bool isExpanded)
        {
            var formQuestion = ((GroupFormQuestion)sender);

            var expandCollapseFrom = _questions.IndexOf(formQuestion) + 1;

            var subQuestions = new List<EditableFormQuestion>();

            for (int i = expandCollapseFrom; i < _questions.Count; i++)
            {
                var subQuestion = _questions[i];

                var parentQuestion = subQuestion.GetParentQuestion();
                // The loop stops at the first row with no parent, or with a parent that is neither
                // the group nor a collected row.
                if (parentQuestion == null || parentQuestion.QuestionInternalId != formQuestion.QuestionInternalId && !subQuestions.Any(q => parentQuestion.QuestionInternalId == q.QuestionInternalId))
                    break;

                subQuestions.Add(subQuestion);
            }

            // The raw start index is turned into a visible-row index by
            // RaiseEditableFormQuestionCollectionChangedEvent.
            RaiseEditableFormQuestionCollectionChangedEvent(new CollectionPresenter<EditableFormQuestion>(subQuestions), expandCollapseFrom, isExpanded
                ? EditableFormQuestionCollectionAction.Add
                : EditableFormQuestionCollectionAction.Remove);
        }

        private void HandleQuestionBusinessCollectionChanged(object sender, BusinessCollectionChangedArgs e)
        {
            // The business event may arrive off the UI thread, so the list update and the
            // revalidation are posted to the UI context and run there in that order.
            ApplicationSessionContext.Instance.PostInUiContext(
               async () =>
               {
                   UpdateQuestionCollection(e);
                   await UpdateQuestionsFailedValidation();
               });
        }

        /// <summary>
        /// Validates every question, hidden ones included, then rebuilds the failure list and
        /// totals. Example: one question with 1 error and another with 2 warnings give totals of 1
        /// and 2.
        /// </summary>
        private async Task ValidateQuestions()
        {
            var questionPresenter = await GetQuestionCollectionAsync(true);
            var questions = questionPresenter.ToList();

            int newErrorCount = 0;
            int newWarningCount = 0;
            var failedValidations = new List<FormAnswerValidationResult>();

            var validations = await LoadValidationData(questions);
            foreach (var question in questions)
            {
                // The dictionary was built from this same list, so every id looked up is present.
                var failedQuestionValidations = question.UpdateFailedValidationStatus(validations[question.QuestionInternalId]);
                if (failedQuestionValidations.Count > 0)
                {
                    failedValidations.Add(new FormAnswerValidationResult(question, failedQuestionValidations));

                    newErrorCount += failedQuestionValidations.ErrorCount;
                    newWarningCount += failedQuestionValidations.WarningCount;
                }
            }

            // The failure list is replaced on every run, even when the totals stay the same.
            _failedAnwerValidations = failedValidations;

            var currentErrorCount = _errorCount;
            var currentWarningCount = _warningCount;
            // Raised only when a total changes, so failures moving between questions with the same
            // totals raise no event.
            if (currentErrorCount != newErrorCount || currentWarningCount != newWarningCount)
            {
                _errorCount = newErrorCount;
                _warningCount = newWarningCount;
                RaiseValidationStatusChanged();
            }
        }

        private async Task<Dictionary<int, FormQuestionValidation>> LoadValidationData(IEnumerable<EditableFormQuestion> questions)
        {
            // Count enumerates the questions once, only to size the dictionary.
            var questionInternalIdToValidation = new Dictionary<int, FormQuestionValidation>(questions.Count());
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var question in questions)
                {
                    // Validate runs on the scheduler; Add throws ArgumentException if two
                    // questions share an internal id.
                    questionInternalIdToValidation.Add(question.QuestionInternalId, question.BlIFormQuestion.Validate());
                }
            });
            return questionInternalIdToValidation;
        }

        private void UpdateQuestionCollection(BusinessCollectionChangedArgs e)
        {
            // Only Add and Remove are handled; for Replace, Move and Reset, _questions is left
            // unchanged and no event is raised.
            if (e.CollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Add)
            {
                RaiseEditableFormQuestionCollectionChangedEvent(GetQuestionCollectionValue(e.CollectionChangedEventArgs), e.CollectionChangedEventArgs.NewStartingIndex,
                    EditableFormQuestionCollectionAction.Add);
            }
            else if (e.CollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove)
            {
                RaiseEditableFormQuestionCollectionChangedEvent(GetQuestionCollectionValue(e.CollectionChangedEventArgs), e.CollectionChangedEventArgs.OldStartingIndex,
                    EditableFormQuestionCollectionAction.Remove);
            }
        }

        /// <summary>
        /// The handler is captured now and invoked later on the UI context, with the status
        /// computed from the current counts, errors before warnings.
        /// </summary>
        private void RaiseValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                EditableFormAnswerValidationStatus currentStatus = EditableFormAnswerValidationStatus.IsValid;
                if (_errorCount > 0)
                {
                    currentStatus = EditableFormAnswerValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (_warningCount > 0)
                {
                    currentStatus = EditableFormAnswerValidationStatus.FailedOnlyWarningValidations;
                }

                ApplicationSessionContext.Instance.PostInUiContext(
                     () => handler(this, new ValidationStatusChangedEventArgs(currentStatus)));

            }
        }

        private void RaiseEditableFormQuestionCollectionChangedEvent(CollectionPresenter<EditableFormQuestion> questions, int startIndex, EditableFormQuestionCollectionAction action)
        {
            if (EditableFormQuestionCollectionChanged != null)
            {
                // Counts the visible rows before the raw index. Example: a collapsed group, its
                // two children, then another question; a raw index of 3 gives a visible index of
                // 1.
                var index = _questions.Take(startIndex).Sum(q => Convert.ToInt32(IsVisible(q, _questions)));
                // Invoked synchronously on the caller's thread, and only when there are
                // subscribers.
                EditableFormQuestionCollectionChanged(this, new EditableFormQuestionCollectionChangedEventArgs(questions, index, action));
            }
        }

        private bool IsVisible(EditableFormQuestion formQuestion, List<EditableFormQuestion> formQuestions)
        {
            bool result = true;

            // Groups themselves are always visible, and so is a question with no parent.
            if (!(formQuestion is GroupFormQuestion))
            {
                var parentQuestion = formQuestion.GetParentQuestion();
                if (parentQuestion != null)
                {
                    // The parent is matched by internal id among the loaded questions.
                    var value = formQuestions.FirstOrDefault(q => q.QuestionInternalId == parentQuestion.QuestionInternalId);
                    if (value is GroupFormQuestion groupFormQuestion)
                    {
                        result = groupFormQuestion.IsExpanded;
                    }
                    else
                    {
                        // A child of a non-group question takes that parent's visibility,
                        // recursing up until a group or a top-level question is reached.
                        result = IsVisible(value, formQuestions);
                    }
                }
            }

            return result;
        }

        private CollectionPresenter<EditableFormQuestion> GetQuestionCollectionValue(NotifyCollectionChangedEventArgs args)
        {
            List<EditableFormQuestion> values = new List<EditableFormQuestion>();

            // Removals read OldItems and OldStartingIndex, additions NewItems and
            // NewStartingIndex.
            var newValues = args.NewItems;
            var startIndex = args.NewStartingIndex;
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                newValues = args.OldItems;
                startIndex = args.OldStartingIndex;
            }

            foreach (var subQuestion in newValues)
            {
                // Items that are not business form questions are skipped and do not advance the
                // index.
                if (subQuestion is FormQuestion)
                {
                    // A new wrapper is created for each item, removed ones included, and the
                    // returned presenter holds these wrappers.
                    var question = EditableFormQuestion.Create((FormQuestion)subQuestion, this);
                    values.Add(question);
                    if (args.Action == NotifyCollectionChangedAction.Remove)
                    {
                        // Each removed item is taken out at the same index, because the next one
                        // shifts down: removing two items at 4 calls RemoveAt(4) twice.
                        _questions.RemoveAt(startIndex);
                    }
                    else if (args.Action == NotifyCollectionChangedAction.Add)
                    {
                        _questions.Insert(startIndex, question);
                        // Advanced so that several added items keep their order: two items added
                        // at 4 land at 4 and 5.
                        startIndex++;
                    }
                }
            }

            return new CollectionPresenter<EditableFormQuestion>(values);
        }

        public void Dispose()
        {
            if (BlFormAnswer.Questions != null)
            {
                // Detaches from the business collection so it no longer calls into this instance.
                BlFormAnswer.Questions.BusinessCollectionChanged -= HandleQuestionBusinessCollectionChanged;
            }

            ReleaseQuestions();
        }

        /// <summary>
        /// The group handlers are removed before the questions are disposed and the list cleared.
        /// </summary>
        private void ReleaseQuestions()
        {
            // Nothing is done when the questions were never loaded.
            if (_questions != null)
            {
                foreach (var q in _questions.OfType<GroupFormQuestion>())
                {
                    q.ExpandStateChanged -= HandleGroupFormQuestionOnExpandStateChanged;
                }
                foreach (var q in _questions)
                {
                    q.Dispose();
                }
                // Clear leaves an empty list rather than null. RevertChangesAsync sets null
                // afterwards so the questions are rebuilt, but after Dispose alone
                // GetQuestionCollectionAsync would return the empty list.
                _questions.Clear();
            }
        }
    }
}
