/*
 * Loads one question of a form, together with its current answer and the user's last answer, and
 * serves as the common base that concrete question types extend. The constructor runs a single
 * query that joins the question definition, its row on the form, the saved answer, an in-progress
 * temporary answer and the last answer for the same user and customer; temporary values win over
 * saved ones. Codelist items are resolved lazily on first access. Recalculating or copying last
 * answers first registers this question with the earlier questions its init function reads, then
 * refreshes children through the repository, then recurses into visible dependent questions.
 * Changes to a temporary answer are forwarded to the form answer's temporary repository.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Forms.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Subclasses supply the question Type and how an answer is removed; everything loaded from the
    /// database lives here.
    /// </summary>
    public abstract class FormQuestion : INotifyPropertyChanged
    {
        /// <summary>
        /// AnswerData takes the temporary answer whenever a temporary row exists, otherwise a
        /// stored file name, otherwise the saved answer text. PhotoUploaded and PhotoCreatedAt fall
        /// back to saved values only when the temporary value is null. HasChildren is 1 when some
        /// row of the same form names this row's SeqNo as its SuperID, else null. The customer is
        /// compared with "is" rather than "=", so a null customer parameter matches last answers
        /// stored without a customer.
        /// </summary>
        private const string FormQuestionStatement = @"
         select FormQuestion.FQ_ID as QuestionInternalId,
                FormQuestion.FQ_RealID as Id,
                FormQuestion.FQ_Text as QuestionText,
                FormQuestion.FQ_TReserved as TextField,
                FormQuestion.FQ_LReserved as IntegerField,
                FormQuestion.FQ_NReserved as DecimalField,
                FormQuestion.FQ_CL1 as Codelist1,
                FormQuestion.FQ_CL2 as Codelist2,
                FormQuestion.FQ_CL3 as Codelist3,
                FormQuestion.FQ_CL4 as Codelist4,
                FormQuestion.FQ_CL5 as Codelist5,
                FormQuestion.FQ_CL6 as Codelist6,
                FormQuestion.FQ_Note as Note,
                FormQuestion.FQ_Ans as QuestionAnswer,
                FormQuestion.FQ_AllowMultipleAttachment as AllowMultipleAttachment,
                FormRows.FR_SuperID as SuperId,
                FormRows.FR_Condition as Condition,                
                FormRows.FR_Readonly as ReadOnly,
                FormRows.FR_SeqNo as SeqNo,
                FormRows.FR_InitFunction as InitFunction,
                FormRows.FR_Mandatory as IsMandatory,
                case when (TemporaryFormAnswerItem.AnswerInternalId is not null)
                        then TemporaryFormAnswerItem.Answer 
                     when (FormAnswerRows.FAR_StorageFileName is not null)
                        then FormAnswerRows.FAR_StorageFileName
                     else FormAnswerRows.FAR_Ans 
                end as AnswerData,
                case when (TemporaryFormAnswerItem.PhotoUploaded is not null)
                        then TemporaryFormAnswerItem.PhotoUploaded
                     else FormAnswerRows.FAR_PhotoUploaded 
                end as PhotoUploaded,
                case when (TemporaryFormAnswerItem.PhotoCreatedAt is not null)
                        then TemporaryFormAnswerItem.PhotoCreatedAt
                     else FormAnswerRows.FAR_PhotoCreatedAt
                end as PhotoCreatedAt,
                FormLastAnswer.FLA_Answer as LastAnswerData,
                FormLastAnswer.FLA_AnswerDate as LastAnswerDate,
                (select 1 
                   from FormRows as ChildFormRows
                  where ChildFormRows.FRM_ID = FormRows.FRM_ID
                    and ChildFormRows.FR_SuperID = FormRows.FR_SeqNo limit 1) as HasChildren,
                Form.FRM_AvailableAt as FormAvailableAt
           from FormRows
                join FormQuestion
                  on FormQuestion.FQ_ID = FormRows.FQ_ID
                join Form
                  on Form.FRM_ID = FormRows.FRM_ID
                left outer join FormAnswerRows
                  on FormAnswerRows.FA_ID = @answerId
                 and FormAnswerRows.FQ_ID = FormQuestion.FQ_ID
                left outer join FormLastAnswer
                  on FormLastAnswer.FRM_ID = @formId
                 and FormLastAnswer.FQ_ID = FormQuestion.FQ_ID
                 and FormLastAnswer.USR_ID = @userId
                 and FormLastAnswer.CUS_ID is @customerId
                left outer join TemporaryFormAnswerItem
                  on TemporaryFormAnswerItem.AnswerInternalId = @temporaryAnswerId
                 and TemporaryFormAnswerItem.QuestionId = FormRows.FQ_ID
          where FormRows.FRM_ID = @formId
            and FormRows.FQ_ID = @questionId";

        /// <summary>
        /// Captured once in the constructor; it forces IsReadOnly and stops dependency registration
        /// in SetDependentFormQuestions.
        /// </summary>
        private readonly bool _formAnswerReadOnly;
        /// <summary>
        /// Questions to recalculate after this one; other questions add themselves here from their
        /// own SetDependentFormQuestions, never this instance.
        /// </summary>
        private readonly List<FormQuestion> _dependentQuestion;
        private readonly FormAnswer _formAnswer;
        /// <summary>
        /// Makes dependency registration run at most once per instance, even when InitFunction is
        /// null.
        /// </summary>
        private bool _firstInit = true;

        /// <summary>
        /// Each holds a closure over the raw codelist id read from the row, so no lookup happens
        /// until the matching CodelistNValue getter is read.
        /// </summary>
        private Lazy<CodelistItem> _codelistItem1;
        private Lazy<CodelistItem> _codelistItem2;
        private Lazy<CodelistItem> _codelistItem3;
        private Lazy<CodelistItem> _codelistItem4;
        private Lazy<CodelistItem> _codelistItem5;
        private Lazy<CodelistItem> _codelistItem6;
        /// <summary>
        /// Raw Form.FRM_AvailableAt text, left for subclasses to interpret.
        /// </summary>
        protected string _formAvailableAt;

        public abstract FormQuestionType Type { get; }

        internal FormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
        {
            // The query needs the answer, temporary answer, form, user, customer and question ids;
            // a missing user or customer is passed as null.
            var database = DatabaseContext.Current.Database;
            _formAnswerReadOnly = formAnswer.IsReadOnly;
            _formAnswer = formAnswer;

            int? customerId = null;
            if (formAnswer.Customer != null)
            {
                customerId = formAnswer.Customer.CustomerInternalId;
            }

            // Yields one row or null; the row is disposed once the fields are copied out.
            using (var dataReaderRow = database.ExecuteQueryTopOne(FormQuestionStatement, true,
                                                                   new DbIntParameter("answerId", formAnswer.AnswerInternalId),
                                                                   new DbStringParameter("temporaryAnswerId", formAnswer.TemporaryAnswerInternalId, true),
                                                                    new DbIntParameter("formId", formAnswer.FormDefinition.FormDefinitionInternalId),
                                                                    new DbIntParameter("userId", formAnswer.User != null ? formAnswer.User.UserInternalId : ((int?)null)),
                                                                    new DbIntParameter("customerId", customerId),
                                                                   new DbIntParameter("questionId", formQuestionInternalId)))
            {
                if (dataReaderRow == null)
                {
                    // The question id is not on this form's rows.
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }

            // Set after FillFieldsFromDataReader, so nothing in that method may use the
            // repository.
            FormQuestionRepository = formAnswer.FormQuestionRepository.Value;
            // Computed on first access and then cached for this question; the lambda captures
            // this.
            AvailableValidations = new Lazy<List<FormQuestionAvailableValidation>>(() => FormQuestionRepository.ValidationRepository.GetAvailableValidations(formAnswer.FormDefinition.FormDefinitionInternalId, this));
            _dependentQuestion = new List<FormQuestion>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int QuestionInternalId { get; internal set; }

        public string QuestionText { get; internal set; }

        public CodelistItem Codelist1Value { get { return _codelistItem1.Value; } }

        public CodelistItem Codelist2Value { get { return _codelistItem2.Value; } }

        public CodelistItem Codelist3Value { get { return _codelistItem3.Value; } }

        public CodelistItem Codelist4Value { get { return _codelistItem4.Value; } }

        public CodelistItem Codelist5Value { get { return _codelistItem5.Value; } }

        public CodelistItem Codelist6Value { get { return _codelistItem6.Value; } }

        public static string Codelist1Label { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCodelist1); } }

        public static string Codelist2Label { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCodelist2); } }

        public static string Codelist3Label { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCodelist3); } }

        public static string Codelist4Label { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCodelist4); } }

        public static string Codelist5Label { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCodelist5); } }

        public static string Codelist6Label { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCodelist6); } }

        public static string TextFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCustomText); } }

        public static string IntegerFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCustomInteger); } }

        public static string DecimalFieldLabel { get { return CustomLabelLoader.GetLabel(CustomLabel.FormQuestionCustomDecimal); } }

        public string TextField { get; internal set; }

        public int? IntegerField { get; internal set; }

        public decimal? DecimalField { get; internal set; }

        public string Note { get; internal set; }

        public bool IsReadOnly { get; internal set; }

        public bool IsMandatory { get; internal set; }

        public DateTime? LastAnswerDate { get; internal set; }

        /// <summary>
        /// A null setting counts as not allowed.
        /// </summary>
        public bool IsAllowMultiplePhoto { get { return AllowMultipleAttachment.HasValue ? AllowMultipleAttachment.Value : false; } }

        internal string Id { get; private set; }

        internal int? SuperId { get; private set; }

        internal string Condition { get; private set; }

        internal int SeqNo { get; private set; }

        internal string InitFunction { get; private set; }

        internal string QuestionAnswer { get; private set; }

        /// <summary>
        /// Already resolved by the query's precedence: temporary answer, then stored file name,
        /// then saved answer.
        /// </summary>
        internal string AnswerData { get; set; }

        internal string LastAnswerData { get; private set; }

        internal bool HasChildren { get; private set; }

        /// <summary>
        /// Only visible dependents are recalculated or given last answers.
        /// </summary>
        internal bool Visible { get; set; }

        internal bool? PhotoUploaded { get; set; }

        public DateTime? PhotoCreationDate { get; internal set; }

        internal FormQuestionRepository FormQuestionRepository { get; private set; }

        internal Lazy<List<FormQuestionAvailableValidation>> AvailableValidations { get; set; }

        internal bool? AllowMultipleAttachment { get; set; }

        /// <summary>
        /// Read from the same QuestionAnswer column as QuestionAnswer.
        /// </summary>
        protected string AnswerFormat { get; private set; }

        protected FormAnswer Answer
        {
            get { return _formAnswer; }
        }

        /// <summary>
        /// Splits only on semicolons with a quote directly before and after, so a semicolon inside
        /// an option survives, then strips one quote from each end of every piece. Example:
        /// "A";"B;C" splits into "A" and "B;C" with quotes, which become A and B;C. Text with no
        /// such separator comes back as one element, and an empty string as one empty element.
        /// </summary>
        protected static IEnumerable<string> ParseQuestionAnswerToOptions(string options)
        {
            // Lookbehind and lookahead keep the quotes in the pieces; TrimFirstAndLastQuota
            // removes them afterwards.
            string[] arrayOfStrings = Regex.Split(options, "(?<=\");(?=\")");
            for (int i = 0; i < arrayOfStrings.Length; i++)
            {
                arrayOfStrings[i] = TrimFirstAndLastQuota(arrayOfStrings[i]);
            }   
            return arrayOfStrings;
        }

        /// <summary>
        /// Removes at most one quote from each end; a lone quote becomes empty because the second
        /// check sees length zero.
        /// </summary>
        private static string TrimFirstAndLastQuota(string input)
        {
            var output = input;
            if (output.Length > 0 && output[0] == '\"')
            {
                output = output.Substring(1);
            }
            if (output.Length > 0 && output[output.Length - 1] == '\"')
            {
                output = output.Substring(0, output.Length - 1);
            }
            return output;
        }

        public bool IsAnswered
        {
            get
            {
                // Whitespace-only answers count as unanswered.
                return !string.IsNullOrWhiteSpace(AnswerData);
            }
        }

        internal abstract void RemoveAnswer(bool allowedEventsChanged);

        public FormQuestion GetParentQuestion()
        {
            return FormQuestionRepository.GetParentQuestion(this);
        }

        public FormQuestionValidation Validate()
        {
            return FormQuestionRepository.ValidationRepository.GetFormQuestionValidation(this);
        }

        /// <summary>
        /// Order matters: dependencies are registered before anything is refreshed, children are
        /// refreshed next, and dependents last, so a dependent sees this question's and its
        /// children's new state.
        /// </summary>
        internal virtual void RecalculateAnswer(bool allowedEventsChanged)
        {
            SetDependentFormQuestions();

            if (HasChildren)
            {
                // The flag picks between the two repository refreshes, both with and without
                // change events, and is passed on unchanged to dependents.
                if (allowedEventsChanged)
                {
                    FormQuestionRepository.RefreshChildrens(this);
                }
                else
                {
                    FormQuestionRepository.RefreshChildrensWithoutEventsChanged(this);
                }
            }
            RecalculateDependentQuestions(allowedEventsChanged);
        }

        /// <summary>
        /// Same order as RecalculateAnswer, but children and dependents take their last answers
        /// instead of being recalculated.
        /// </summary>
        internal virtual void CopyAnswerFromLastAnswer()
        {
            SetDependentFormQuestions();

            if (HasChildren)
            {
                FormQuestionRepository.CopyLastAnswerForChildrens(this);
            }
            CopyLastAnswerForDependentQuestions();
        }

        internal void RecalculateDependentQuestions(bool allowedEventsChanged = true)
        {
            // Each dependent runs its own RecalculateAnswer, which recurses into its children and
            // dependents in turn.
            foreach (var question in _dependentQuestion.Where(x => x.Visible))
            {
                question.RecalculateAnswer(allowedEventsChanged);
            }
        }

        internal void CopyLastAnswerForDependentQuestions()
        {
            foreach (var question in _dependentQuestion.Where(x => x.Visible))
            {
                question.CopyAnswerFromLastAnswer();
            }
        }

        /// <summary>
        /// The temporary repository is a Lazy on the form answer, so it is created on first use by
        /// any of these forwarders.
        /// </summary>
        internal void UpdateTemporaryAnswer()
        {
            _formAnswer.FormTemporaryRepository.Value.UpdateAnswerItem(this);
        }

        internal void UpdateTemporaryAnswerTags(IEnumerable<FormQuestionTag> tags)
        {
            _formAnswer.FormTemporaryRepository.Value.UpdateTemporaryAnswerTags(this, tags);
        }

        internal void UpdateTemporaryAnswerAttachments()
        {
            // The form answer's user is passed along with the attachments.
            _formAnswer.FormTemporaryRepository.Value.UpdateAnswerItemAttachments(this, _formAnswer.User);
        }

        internal void UpdateTemporaryAnswerAttachmentsTags(FormAnswerRowAttachment attachment, List<FormQuestionTag> tags)
        {
            _formAnswer.FormTemporaryRepository.Value.UpdateAnswerItemAttachmentsTags(this, attachment, tags);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local keeps the null check and the call on the same delegate even if a
            // handler unsubscribes in between; CallerMemberName fills in the caller's property
            // name.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void SetDependentFormQuestions()
        {
            // Skipped entirely for a read-only form, so read-only questions never gain dependents.
            if (!_formAnswerReadOnly && _firstInit)
            {
                _firstInit = false;
                if (InitFunction != null)
                {
                    // Asks which questions the init function reads; each earlier one then lists
                    // this question as its dependent.
                    var dependentQuestions = FormQuestionRepository.InitFunctionRepository.GetDependentFormQuestions(InitFunction);

                    foreach (var dependentQuestion in dependentQuestions)
                    {
                        // Only questions earlier in sequence are linked. Example: this question
                        // has SeqNo 5 and its init function reads questions with SeqNo 2 and 7;
                        // only question 2 gets this question added.
                        if (dependentQuestion.SeqNo < SeqNo)
                        {
                            dependentQuestion._dependentQuestion.Add(this);
                        }
                    }
                }
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A missing id becomes 0.
            QuestionInternalId = dataReaderRow.GetIntValue("QuestionInternalId").GetValueOrDefault();
            Id = dataReaderRow.GetStringValue("Id", true);
            QuestionText = dataReaderRow.GetStringValue("QuestionText", true);
            TextField = dataReaderRow.GetStringValue("TextField", true);
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");

            // Read eagerly here so the lazy lambdas below close over plain values rather than the
            // reader row.
            var codelist1 = dataReaderRow.GetIntValue("Codelist1");
            var codelist2 = dataReaderRow.GetIntValue("Codelist2");
            var codelist3 = dataReaderRow.GetIntValue("Codelist3");
            var codelist4 = dataReaderRow.GetIntValue("Codelist4");
            var codelist5 = dataReaderRow.GetIntValue("Codelist5");
            var codelist6 = dataReaderRow.GetIntValue("Codelist6");

            _codelistItem1 = new Lazy<CodelistItem>(() =>
            {
                // No codelist id on the row gives a null item without any lookup.
                if (!codelist1.HasValue) return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.QuestionCodelist1, codelist1.Value);
            });

            _codelistItem2 = new Lazy<CodelistItem>(() =>
            {
                if (!codelist2.HasValue) return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.QuestionCodelist2, codelist2.Value);
            });

            _codelistItem3 = new Lazy<CodelistItem>(() =>
            {
                if (!codelist3.HasValue) return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.QuestionCodelist3, codelist3.Value);
            });

            _codelistItem4 = new Lazy<CodelistItem>(() =>
            {
                if (!codelist4.HasValue) return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.QuestionCodelist4, codelist4.Value);
            });

            _codelistItem5 = new Lazy<CodelistItem>(() =>
            {
                if (!codelist5.HasValue) return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.QuestionCodelist5, codelist5.Value);
            });

            _codelistItem6 = new Lazy<CodelistItem>(() =>
            {
                if (!codelist6.HasValue) return null;
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.QuestionCodelist6, codelist6.Value);
            });

            Note = dataReaderRow.GetStringValue("Note", true);
            // The form being read-only overrides the row's flag; ReadOnly and IsMandatory must be
            // non-null, since .Value on an empty nullable throws.
            IsReadOnly = _formAnswerReadOnly || dataReaderRow.GetBoolValue("ReadOnly").Value;
            IsMandatory = dataReaderRow.GetBoolValue("IsMandatory").Value;
            SuperId = dataReaderRow.GetIntValue("SuperId");
            Condition = dataReaderRow.GetStringValue("Condition", true);
            // A missing sequence number becomes 0, which places the question before every positive
            // SeqNo when dependencies are linked.
            SeqNo = dataReaderRow.GetIntValue("SeqNo").GetValueOrDefault();
            InitFunction = dataReaderRow.GetStringValue("InitFunction", true);
            AnswerFormat = dataReaderRow.GetStringValue("QuestionAnswer", true);
            QuestionAnswer = dataReaderRow.GetStringValue("QuestionAnswer", true);
            AnswerData = dataReaderRow.GetStringValue("AnswerData", true);
            LastAnswerData = dataReaderRow.GetStringValue("LastAnswerData", true);
            LastAnswerDate = dataReaderRow.GetDateTimeValue("LastAnswerDate");
            // True exactly when the child subquery returned 1.
            HasChildren = dataReaderRow.GetIntValue("HasChildren").HasValue;
            PhotoUploaded = dataReaderRow.GetBoolValue("PhotoUploaded");
            PhotoCreationDate = dataReaderRow.GetDateTimeValue("PhotoCreatedAt");
            // Kept nullable; IsAllowMultiplePhoto treats null as false.
            AllowMultipleAttachment = dataReaderRow.GetBoolValue("AllowMultipleAttachment");
            _formAvailableAt = dataReaderRow.GetStringValue("FormAvailableAt", true);
        }
    }
}
