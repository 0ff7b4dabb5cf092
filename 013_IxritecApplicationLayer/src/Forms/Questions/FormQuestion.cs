/*
 * Base wrapper for a business-layer form question. It exposes the question text, type, free fields
 * and mandatory flag as plain properties, and the codelist and field labels and values through
 * async getters. Each async getter runs a one-line read inside CustomTaskScheduler.Schedule,
 * stores the result in a captured local, and returns it after the schedule finishes. The label
 * getters read static members of the business FormQuestion type, so they return the same value for
 * every question instance. The value getters read this instance's own codelist slots. Subclasses
 * define IsFilled according to their answer type.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public abstract class FormQuestion
    {
        private readonly BusinessLayer.Forms.FormQuestion _formQuestion;

        internal FormQuestion(BusinessLayer.Forms.FormQuestion formQuestion)
        {
            _formQuestion = formQuestion;
        }

        /// <summary>
        /// Each subclass decides what counts as answered, for example a non-null value or a
        /// non-empty selection.
        /// </summary>
        public abstract bool IsFilled { get; }

        public string QuestionText => _formQuestion.QuestionText;

        /// <summary>
        /// A plain cast between the business and application enums, so the two FormQuestionType
        /// enums must keep the same underlying numbers.
        /// </summary>
        public FormQuestionType Type => (FormQuestionType)_formQuestion.Type;

        public string TextField => _formQuestion.TextField;

        public int? IntegerField => _formQuestion.IntegerField;

        public decimal? DecimalField => _formQuestion.DecimalField;

        public string Note => _formQuestion.Note;

        public bool IsMandatory => _formQuestion.IsMandatory;

        public DateTime? LastAnswerDate => _formQuestion.LastAnswerDate;

        /// <summary>
        /// Hands the wrapped business object to other application-layer classes, such as validation
        /// or parent lookups.
        /// </summary>
        internal BusinessLayer.Forms.FormQuestion BlIFormQuestion => _formQuestion;

        /// <summary>
        /// Reads a static label on the business FormQuestion class rather than this instance. The
        /// captured local carries the value out of the scheduled action.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string codelistLabel = null;
            await CustomTaskScheduler.Schedule(() => codelistLabel = BusinessLayer.Forms.FormQuestion.Codelist1Label);
            return codelistLabel;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string codelistLabel = null;
            await CustomTaskScheduler.Schedule(() => codelistLabel = BusinessLayer.Forms.FormQuestion.Codelist2Label);
            return codelistLabel;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string codelistLabel = null;
            await CustomTaskScheduler.Schedule(() => codelistLabel = BusinessLayer.Forms.FormQuestion.Codelist3Label);
            return codelistLabel;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string codelistLabel = null;
            await CustomTaskScheduler.Schedule(() => codelistLabel = BusinessLayer.Forms.FormQuestion.Codelist4Label);
            return codelistLabel;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string codelistLabel = null;
            await CustomTaskScheduler.Schedule(() => codelistLabel = BusinessLayer.Forms.FormQuestion.Codelist5Label);
            return codelistLabel;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string codelistLabel = null;
            await CustomTaskScheduler.Schedule(() => codelistLabel = BusinessLayer.Forms.FormQuestion.Codelist6Label);
            return codelistLabel;
        }

        /// <summary>
        /// Like the codelist label getters, this reads a label shared by all questions, not one
        /// stored per question.
        /// </summary>
        public async Task<string> GetTextFieldLabelAsync()
        {
            string fieldLabel = null;
            await CustomTaskScheduler.Schedule(() => fieldLabel = BusinessLayer.Forms.FormQuestion.TextFieldLabel);
            return fieldLabel;
        }

        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string fieldLabel = null;
            await CustomTaskScheduler.Schedule(() => fieldLabel = BusinessLayer.Forms.FormQuestion.IntegerFieldLabel);
            return fieldLabel;
        }

        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string fieldLabel = null;
            await CustomTaskScheduler.Schedule(() => fieldLabel = BusinessLayer.Forms.FormQuestion.DecimalFieldLabel);
            return fieldLabel;
        }

        /// <summary>
        /// Returns null when the question has no first codelist value; otherwise it wraps that
        /// value in a new CodelistItem on each call. Getters for slots 2 to 6 follow the same
        /// pattern for their own slot.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem codelistValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formQuestion.Codelist1Value != null)
                {
                    codelistValue = new CodelistItem(_formQuestion.Codelist1Value);
                }
            });
            return codelistValue;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem codelistValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formQuestion.Codelist2Value != null)
                {
                    codelistValue = new CodelistItem(_formQuestion.Codelist2Value);
                }
            });
            return codelistValue;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem codelistValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formQuestion.Codelist3Value != null)
                {
                    codelistValue = new CodelistItem(_formQuestion.Codelist3Value);
                }
            });
            return codelistValue;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem codelistValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formQuestion.Codelist4Value != null)
                {
                    codelistValue = new CodelistItem(_formQuestion.Codelist4Value);
                }
            });
            return codelistValue;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem codelistValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formQuestion.Codelist5Value != null)
                {
                    codelistValue = new CodelistItem(_formQuestion.Codelist5Value);
                }
            });
            return codelistValue;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem codelistValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_formQuestion.Codelist6Value != null)
                {
                    codelistValue = new CodelistItem(_formQuestion.Codelist6Value);
                }
            });
            return codelistValue;
        }

        /// <summary>
        /// Returns the business-layer parent itself, not an application-layer wrapper.
        /// </summary>
        internal BusinessLayer.Forms.FormQuestion GetParentQuestion()
        {
            return _formQuestion.GetParentQuestion();
        }
    }
}
