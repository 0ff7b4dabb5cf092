/*
 * Base for every editable question wrapper. It listens to the business question's PropertyChanged.
 * On each change it asks the owning form answer to revalidate, then posts AnswerChanged to the UI
 * context. Failed validations are computed lazily on the custom task scheduler and cached in a
 * presenter. UpdateFailedValidationStatus replaces that cache and posts FailedValidationsChanged
 * only when the error or warning count changes. Create maps a business question type to its
 * wrapper subclass. Dispose detaches the PropertyChanged handler.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms.Data;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    using FormQuestionType = Ixritec.BusinessLayer.Forms.FormQuestionType;

    public abstract class EditableFormQuestion : FormQuestion, IDisposable
    {
        private readonly BusinessLayer.Forms.FormQuestion _formQuestion;
        private readonly EditableFormAnswer _editableFormAnswer;
        /// <summary>
        /// Null until the first validation. After that it is replaced only by
        /// UpdateFailedValidationStatus.
        /// </summary>
        private FormQuestionValidationCollectionPresenter _formQuestionValidationCollectionPresenter;

        /// <summary>
        /// Raised through PostInUiContext, so handlers run later on the UI context rather than
        /// inside the raising call.
        /// </summary>
        public event EventHandler AnswerChanged;
        public event EventHandler FailedValidationsChanged;

        internal int QuestionInternalId { get => _formQuestion.QuestionInternalId; }
        public abstract bool IsLastAnswerAvailable { get; }

        /// <summary>
        /// Subscribing makes the business question hold a reference to this wrapper until Dispose
        /// removes the handler.
        /// </summary>
        internal EditableFormQuestion(BusinessLayer.Forms.FormQuestion formQuestion, EditableFormAnswer editableFormAnswer) : base(formQuestion)
        {
            _formQuestion = formQuestion;
            _editableFormAnswer = editableFormAnswer;
            _formQuestion.PropertyChanged += HandleFormQuestionPropertyChanged;
        }

        /// <summary>
        /// Validates only while nothing is cached. Later calls return the cached presenter
        /// unchanged until UpdateFailedValidationStatus replaces it.
        /// </summary>
        public async Task<FormQuestionValidationCollectionPresenter> GetFailedQuestionValidationsAsync()
        {
            if (_formQuestionValidationCollectionPresenter == null)
            {
                FormQuestionValidation formQuestionValidation = null;
                await CustomTaskScheduler.Schedule(() =>
                    {
                        formQuestionValidation = _formQuestion.Validate();
                    });
                // Stores the result in the cache and may post FailedValidationsChanged, since the
                // old counts start from zero.
                this.UpdateFailedValidationStatus(formQuestionValidation);
            }
            return _formQuestionValidationCollectionPresenter;
        }

        /// <summary>
        /// Leaves revalidation to the owning form answer instead of validating only this question.
        /// </summary>
        protected async Task UpdateFailedAnswerValidationResult()
        {
            await _editableFormAnswer.UpdateQuestionsFailedValidation();
        }

        /// <summary>
        /// Picks the subclass by the business question's Type. Each `as` cast yields null when the
        /// business object's runtime type does not match, and that null is passed into the subclass
        /// constructor.
        /// </summary>
        internal static EditableFormQuestion Create(BusinessLayer.Forms.FormQuestion formQuestion, EditableFormAnswer editableFormAnswer)
        {
            EditableFormQuestion editableFormQuestion = null;

            if (formQuestion.Type == FormQuestionType.Calculated)
            {
                editableFormQuestion = new CalculatedFormQuestion(formQuestion as BusinessLayer.Forms.CalculatedFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.Customer)
            {
                editableFormQuestion = new EditableCustomerFormQuestion(formQuestion as CustomerFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.Date)
            {
                editableFormQuestion = new EditableDateFormQuestion(formQuestion as DateFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.Logical)
            {
                editableFormQuestion = new EditableLogicalFormQuestion(formQuestion as LogicalFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.ManyFromMany)
            {
                editableFormQuestion = new EditableManyFromManyFormQuestion(formQuestion as ManyFromManyFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.Numeric)
            {
                editableFormQuestion = new EditableNumericFormQuestion(formQuestion as NumericFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.OneFromMany)
            {
                editableFormQuestion = new EditableOneFromManyFormQuestion(formQuestion as OneFromManyFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.Photo)
            {
                // Photo questions have two wrappers, chosen by whether several photos are allowed.
                if (formQuestion.IsAllowMultiplePhoto)
                {
                    editableFormQuestion = new EditableMultiPhotoFormQuestion(formQuestion as MultiPhotoFormQuestion, editableFormAnswer);
                }
                else
                {
                    editableFormQuestion = new EditablePhotoFormQuestion(formQuestion as PhotoFormQuestion, editableFormAnswer);
                }
            }
            else if (formQuestion.Type == FormQuestionType.Product)
            {
                editableFormQuestion = new EditableProductFormQuestion(formQuestion as ProductFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.Text)
            {
                editableFormQuestion = new EditableTextFormQuestion(formQuestion as TextFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.Wholesaler)
            {
                editableFormQuestion = new EditableWholesalerFormQuestion(formQuestion as WholesalerFormQuestion, editableFormAnswer); 
            }
            else if (formQuestion.Type == FormQuestionType.CustomerContact)
            {
                editableFormQuestion = new EditableCustomerContactFormQuestion(formQuestion as CustomerContactFormQuestion, editableFormAnswer);
            }
            else if (formQuestion.Type == FormQuestionType.Group)
            {
                editableFormQuestion = new GroupFormQuestion(formQuestion as BusinessLayer.Forms.GroupFormQuestion, editableFormAnswer);
            }

            // Null for any question type not listed above.
            return editableFormQuestion;
        }

        /// <summary>
        /// Example: a cached presenter with 1 error and 0 warnings is replaced by a validation with
        /// a different single error. The counts are still 1 and 0, so the presenter is replaced but
        /// no event is raised. The first call starts from counts of zero.
        /// </summary>
        internal FormQuestionValidationCollectionPresenter UpdateFailedValidationStatus(FormQuestionValidation formQuestionValidation)
        {
            int oldErrorCount = 0;
            int oldWarningCount = 0;

            if (_formQuestionValidationCollectionPresenter != null)
            {
                oldErrorCount = _formQuestionValidationCollectionPresenter.ErrorCount;
                oldWarningCount = _formQuestionValidationCollectionPresenter.WarningCount;
            } 

            int errorsCount = 0, warningsCount = 0;
            List<Data.FormQuestionValidationResult> failedValidations = new List<Data.FormQuestionValidationResult>();
            // formQuestionValidation is dereferenced without a check, so it must not be null. A
            // failure that is neither Error nor Warning is kept in the list but counted in neither
            // total.
            foreach (var failedValidation in formQuestionValidation.FailedValidations)
            {
                failedValidations.Add(new Data.FormQuestionValidationResult(failedValidation));
                if (failedValidation.Type == ValidationResultType.Error)
                {
                    errorsCount++;
                }
                if (failedValidation.Type == ValidationResultType.Warning)
                {
                    warningsCount++;
                }
            }
            _formQuestionValidationCollectionPresenter = new FormQuestionValidationCollectionPresenter(failedValidations, errorsCount, warningsCount);

            if ((oldErrorCount != errorsCount) || (oldWarningCount != warningsCount))
            {
                this.RaiseFailedValidationsChanged();
            }
            return _formQuestionValidationCollectionPresenter;
        }

        private void RaiseFailedValidationsChanged()
        {
            // The handler is copied to a local before the null check. The posted delegate
            // therefore calls the subscribers present at the moment of raising.
            var handler = FailedValidationsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Reacts to a change of any property. AnswerChanged is posted only after the form answer's
        /// revalidation has completed.
        /// </summary>
        private async void HandleFormQuestionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            await UpdateFailedAnswerValidationResult();
            RaiseAnswerChangedEvent();
        }

        protected void RaiseAnswerChangedEvent()
        {
            var handler = AnswerChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Only detaches the handler; event subscribers and the cached presenter are left in place.
        /// </summary>
        public void Dispose()
        {
            _formQuestion.PropertyChanged -= HandleFormQuestionPropertyChanged;
        }

        /// <summary>
        /// Starts from the base equality. When both wrappers carry business questions with the same
        /// internal id and both form answers have business answers, the base result is overwritten
        /// by comparing AnswerInternalId and TemporaryAnswerInternalId. For example, the same
        /// question in two different form answers compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            var formQuestion = obj as EditableFormQuestion;
            if (formQuestion != null)
            {
                isEqual = base.Equals(obj);
                if (this.BlIFormQuestion != null && formQuestion.BlIFormQuestion != null && this.BlIFormQuestion.QuestionInternalId == formQuestion.BlIFormQuestion.QuestionInternalId
                    && this._editableFormAnswer.BlFormAnswer != null && formQuestion._editableFormAnswer.BlFormAnswer != null)
                {
                    isEqual = this._editableFormAnswer.BlFormAnswer.AnswerInternalId == formQuestion._editableFormAnswer.BlFormAnswer.AnswerInternalId
                        && this._editableFormAnswer.BlFormAnswer.TemporaryAnswerInternalId == formQuestion._editableFormAnswer.BlFormAnswer.TemporaryAnswerInternalId;
                }
            }
            return isEqual;
        }
    }
}
