/*
 * Builds the typed question objects of one form definition and keeps the form's shown question
 * list in step with the answers. QuestionStorage reads every row of the definition from the
 * database once and turns each into a question whose class is chosen by the code before the first
 * colon of its answer definition. The load and copy-last-answer paths walk the children of a
 * parent, which are linked by SuperId to the parent's SeqNo, run each child's SQL condition
 * against the parent answer, and insert questions into the shared FormQuestionCollection or remove
 * them recursively. Changes made during an outermost refresh are merged into contiguous ranges and
 * sent to the collection in one notification when that refresh ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms.Repository
{
    internal class FormQuestionRepository
    {
        /// <summary>
        /// Rows come back in FR_SeqNo order. FQ_Ans carries the type code followed by the raw
        /// answer definition, and FR_Readonly overrides the type code.
        /// </summary>
        private const string FormQuestionsStatement = @"
         select FormRows.FQ_ID as FormQuestionId,
                FormQuestion.FQ_Ans as QuestionAnswer,
                FormRows.FR_Readonly as ReadOnly,
                FormQuestion.FQ_AllowMultipleAttachment as AllowMultipleAttachment
           from FormRows 
               join FormQuestion
                 on FormQuestion.FQ_ID = FormRows.FQ_ID  
          where FormRows.FRM_ID = @formId
            order by FormRows.FR_SeqNo";

        /// <summary>
        /// An always-true base query with one row. A question's condition is appended to it, so
        /// each condition is written as a fragment such as "and ..." that filters this single row.
        /// </summary>
        private const string TemplateStatement = @"
         select 1 where 1 = 1 ";

        /// <summary>
        /// Placeholder in a condition text that is replaced by the parameter bound to the parent's
        /// answer.
        /// </summary>
        private const string MacroParentAnswer = "%PARENT_ANSWER%";

        /// <summary>
        /// Type codes, matched against the text before the first colon of FQ_Ans.
        /// </summary>
        private const string Text = "TXT";
        private const string Number = "NUM";
        private const string Checkbox = "CBX";
        private const string Radiobuttons = "RDB";
        private const string Combobox = "CMB";
        private const string Datepicker = "DAT";
        private const string Logical = "LOG";
        private const string Product = "PRD";
        private const string Customer = "CUS";
        private const string Multimedia = "MMA";
        private const string Wholesaler = "DST";
        private const string Contact = "CON";
        private const string Group = "GRP";

        private readonly Forms.FormAnswer _formAnswer;
        private readonly Forms.FormQuestionCollection _formQuestionCollection;
        /// <summary>
        /// Customer data for the user's default sales team, computed on first use; it stays null
        /// when the form answer has no customer.
        /// </summary>
        private readonly Lazy<CustomerSTData> _customerSTData;
        /// <summary>
        /// Holds every question of the definition keyed by FQ_ID, whether shown or not; it is null
        /// until QuestionStorage is first read.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, Forms.FormQuestion> _questionStorage;
        private InitFunctionRepository _initFunctionRepository;
        private ValidationRepository _validationRepository;
        /// <summary>
        /// Change records of the refresh now running. The field is non-null only from the outermost
        /// RefreshChildrens call that created it until its notification is sent.
        /// </summary>
        private FormQuestionRepository.ResultLoadQuestions _resultLoadQuestions;
        /// <summary>
        /// Plays the same role for CopyLastAnswerForChildrens, kept apart so the two kinds of
        /// change are never mixed.
        /// </summary>
        private FormQuestionRepository.ResultLoadQuestions _lastAnswerQuestions;

        internal FormQuestionRepository(Forms.FormAnswer formAnswer, Forms.FormQuestionCollection formQuestionCollection)
        {
            _formAnswer = formAnswer;
            _formQuestionCollection = formQuestionCollection;
            // The lazy wrapper delays GetSTData until InitFunctionRepository or
            // ValidationRepository is first read, and runs it at most once.
            _customerSTData = new Lazy<CustomerSTData>(() =>
            {
                CustomerSTData customerSTData = null;
                if (_formAnswer.Customer != null)
                {
                    customerSTData = _formAnswer.Customer.GetSTData(_formAnswer.User.DefaultSalesTeam);
                }
                return customerSTData;
            });
        }

        internal InitFunctionRepository InitFunctionRepository
        {
            get
            {
                // The first read of either repository forces the customer data and the whole
                // question storage to load, because both are passed to its constructor.
                return _initFunctionRepository ?? (_initFunctionRepository = new InitFunctionRepository(_customerSTData.Value, QuestionStorage));
            }
        }

        internal ValidationRepository ValidationRepository
        {
            get
            {
                return _validationRepository ?? (_validationRepository = new ValidationRepository(_customerSTData.Value, QuestionStorage));
            }
        }

        internal Dictionary<int, Forms.FormQuestion> QuestionStorage
        {
            get
            {
                // Loaded once per repository; later reads return the same dictionary without
                // querying again.
                if (_questionStorage == null)
                {
                    _questionStorage = new Dictionary<int, Forms.FormQuestion>();

                    using (var reader = DatabaseContext.Current.Database.ExecuteQuery(FormQuestionsStatement, true,
                        new DbParameter[]	{
                            new DbIntParameter("formId", _formAnswer.FormDefinition.FormDefinitionInternalId)                            
                        }))
                    {
                        foreach (DbDataReaderData formQuestion in reader)
                        {
                            // A null id becomes 0.
                            int primaryKey = formQuestion.GetIntValue("FormQuestionId").GetValueOrDefault();
                            string questionAnswer = formQuestion.GetStringValue("QuestionAnswer", true);
                            // ReadOnly is read with Value, so a null FR_Readonly throws
                            // InvalidOperationException, while a null AllowMultipleAttachment
                            // falls back to false.
                            bool readOnly = formQuestion.GetBoolValue("ReadOnly").Value;
                            bool allowMultipleAttachment = formQuestion.GetBoolValue("AllowMultipleAttachment").GetValueOrDefault();

                            // When a question id appears twice, the first row is kept.
                            if (!_questionStorage.ContainsKey(primaryKey))
                            {
                                Ixritec.BusinessLayer.Forms.FormQuestion newQuestion = this.Load(primaryKey, questionAnswer, readOnly, allowMultipleAttachment);
                                // A row with an unknown type code gives null and is left out of
                                // storage, so it can never be shown.
                                if (newQuestion != null)
                                {
                                    _questionStorage.Add(primaryKey, newQuestion);
                                }
                            }
                        }
                    }
                }

                return _questionStorage;
            }
        }

        internal Ixritec.BusinessLayer.Forms.FormQuestion CreateQuestion(int formQuestionInternalId, string questionAns, bool readOnly, FormAnswer formAnswer, bool allowMultipleAttachment)
        {
            // Read-only rows always become calculated questions, whatever their type code.
            if (readOnly)
            {
                return new Ixritec.BusinessLayer.Forms.CalculatedFormQuestion(formQuestionInternalId, formAnswer);
            }

            switch (GetQuestionTypeFromString(questionAns))
            {
                case FormQuestionType.Text:
                    return new Ixritec.BusinessLayer.Forms.TextFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Numeric:
                    return new Ixritec.BusinessLayer.Forms.NumericFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.ManyFromMany:
                    return new Ixritec.BusinessLayer.Forms.ManyFromManyFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.OneFromMany:
                    return new Ixritec.BusinessLayer.Forms.OneFromManyFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Date:
                    return new Ixritec.BusinessLayer.Forms.DateFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Logical:
                    return new Ixritec.BusinessLayer.Forms.LogicalFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Product:
                    return new Ixritec.BusinessLayer.Forms.ProductFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Customer:
                    return new Ixritec.BusinessLayer.Forms.CustomerFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Photo:
                    // MMA rows become multi-photo questions only when multiple attachments are
                    // allowed.
                    if (allowMultipleAttachment)
                    {
                        return new Ixritec.BusinessLayer.Forms.MultiPhotoFormQuestion(formQuestionInternalId, formAnswer);
                    }
                    return new Ixritec.BusinessLayer.Forms.PhotoFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Wholesaler:
                    return new Ixritec.BusinessLayer.Forms.WholesalerFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.CustomerContact:
                    return new Ixritec.BusinessLayer.Forms.CustomerContactFormQuestion(formQuestionInternalId, formAnswer);
                case FormQuestionType.Group:
                    return new Ixritec.BusinessLayer.Forms.GroupFormQuestion(formQuestionInternalId, formAnswer);
            }
            // Reached for a null definition or an unknown code.
            return null;
        }

        private static FormQuestionType? GetQuestionTypeFromString(string questionType)
        {
            // Takes the text before the first colon. For example, "CMB:..." gives "CMB" and maps
            // to OneFromMany, as "RDB" does. A null string yields null, and a string with no colon
            // makes Substring throw ArgumentOutOfRangeException because IndexOf returns -1.
            switch (questionType?.Substring(0, questionType.IndexOf(':')))
            {
                case Text:
                    return FormQuestionType.Text;
                case Number:
                    return FormQuestionType.Numeric;
                case Checkbox:
                    return FormQuestionType.ManyFromMany;
                case Radiobuttons:
                case Combobox:
                    return FormQuestionType.OneFromMany;
                case Datepicker:
                    return FormQuestionType.Date;
                case Logical:
                    return FormQuestionType.Logical;
                case Product:
                    return FormQuestionType.Product;
                case Customer:
                    return FormQuestionType.Customer;
                case Multimedia:
                    return FormQuestionType.Photo;
                case Wholesaler:
                    return FormQuestionType.Wholesaler;
                case Contact:
                    return FormQuestionType.CustomerContact;
                case Group:
                    return FormQuestionType.Group;
                default:
                    return null;
            }
        }

        internal static Gamification.FormQuestionBaseData GetFormQuestionBaseData(string text, string answersRaw)
        {
            // Uses the same colon rule, but here a null answersRaw throws.
            string typePrefix = answersRaw.Substring(0, answersRaw.IndexOf(':'));
            FormQuestionType? questionType = GetQuestionTypeFromString(answersRaw);
            // The remainder passed to ParseAnswers still begins with the colon: "CMB:x" gives the
            // prefix "CMB" and the remainder ":x".
            List<FormQuestionOption> options = new List<FormQuestionOption>(
                OneFromManyFormQuestion.ParseAnswers(answersRaw.Substring(typePrefix.Length, answersRaw.Length - typePrefix.Length))
                    .Select(x => new FormQuestionOption(x))
                    .ToList());
            return new Gamification.FormQuestionBaseData(text, questionType, options);
        }

        internal void RefreshQuestionsWithoutEventsChanged()
        {
            // This is the top-level pass. With no parent id, every question whose SuperId is null
            // starts as suitable, conditions see a null parent answer, and nothing is recorded for
            // notification.
            this.LoadQuestions(null, null, null, false);
        }

        internal void RefreshChildrens(Forms.FormQuestion formQuestion)
        {
            // True only when no refresh was collecting. A call made while another is in progress
            // adds to that list and leaves the notification to the call that created it.
            bool createResult = this.InitializeLoadQuestionListIfNeeded();

            LoadQuestions(formQuestion.QuestionInternalId, formQuestion.SeqNo, formQuestion.AnswerData, true);

            this.RaiseCollectionChangedIfSomeItemsWasChanged(createResult);
        }

        internal void CopyLastAnswerForChildrens(Forms.FormQuestion formQuestion)
        {
            // Follows the same ownership rule, using the separate last-answer list.
            bool createResult = this.InitializeLastAnswerQuestionListIfNeeded();

            CopyLastAnswerForQuestions(formQuestion.QuestionInternalId, formQuestion.SeqNo, formQuestion.AnswerData);

            this.RaiseCollectionChangedIfSomeLastAnswerItemsWasChanged(createResult);
        }

        private void RaiseCollectionChangedIfSomeItemsWasChanged(bool createResult)
        {
            // Only the call that created the list notifies and then clears it; after that,
            // AddLastChangedItems records nothing until the next outermost call.
            if (createResult)
            {
                // Значения добавились в форму
                if (_resultLoadQuestions.ChangeItemParameters.Count > 0)
                {
                    // Уведомление об изменении списка
                    _formQuestionCollection.SetBusinessCollectionChanged(_resultLoadQuestions.ChangeItemParameters);
                }

                _resultLoadQuestions = null;
            }
        }

        private void RaiseCollectionChangedIfSomeLastAnswerItemsWasChanged(bool createResult)
        {
            // Mirrors the rule above for the last-answer list.
            if (createResult)
            {
                if (_lastAnswerQuestions.ChangeItemParameters.Count > 0)
                {
                    _formQuestionCollection.SetBusinessCollectionChanged(_lastAnswerQuestions.ChangeItemParameters);
                }

                _lastAnswerQuestions = null;
            }
        }

        private bool InitializeLoadQuestionListIfNeeded()
        {
            bool createResult = false;
            // A null field means no refresh is collecting, so this call becomes the owner.
            if (_resultLoadQuestions == null)
            {
                _resultLoadQuestions = new ResultLoadQuestions { ChangeItemParameters = new List<ChangeItemParameters>() };
                createResult = true;
            }
            return createResult;
        }

        private bool InitializeLastAnswerQuestionListIfNeeded()
        {
            bool createResult = false;
            if (_lastAnswerQuestions == null)
            {
                _lastAnswerQuestions = new ResultLoadQuestions { ChangeItemParameters = new List<ChangeItemParameters>() };
                createResult = true;
            }
            return createResult;
        }

        internal void RefreshChildrensWithoutEventsChanged(Forms.FormQuestion formQuestion)
        {
            // Questions added or removed here are not recorded, and RemoveAnswer receives false.
            LoadQuestions(formQuestion.QuestionInternalId, formQuestion.SeqNo, formQuestion.AnswerData, false);
        }

        internal int GetVisibleChildrenCount(Forms.FormQuestion formQuestion)
        {
            int result = 0;
            // Counts shown questions whose SuperId is the given SeqNo and adds, through recursion,
            // each child's own shown descendants; questions that are only in storage are not
            // counted.
            foreach (var childQuestion in _formQuestionCollection.Where(x => x.SuperId == formQuestion.SeqNo))
            {
                result++;
                if (formQuestion.HasChildren)
                {
                    result += GetVisibleChildrenCount(childQuestion);
                }
            }
            return result;
        }

        internal Ixritec.BusinessLayer.Forms.FormQuestion GetParentQuestion(Forms.FormQuestion formQuestion)
        {
            // Returns the first shown question whose SeqNo equals this question's SuperId, or null
            // when no such question is in the collection.
            return _formQuestionCollection.FirstOrDefault(x => x.SeqNo == formQuestion.SuperId);
        }

        private void LoadQuestions(int? parentInternalId, int? parentSeqNo, string parentAnswer, bool allowedEventsChanged)
        {
            // The parent may be a group question found by internal id; a group makes its children
            // suitable even when it has no answer.
            Forms.GroupFormQuestion parentGroup = QuestionStorage.Values.OfType<Forms.GroupFormQuestion>().FirstOrDefault(x => x.QuestionInternalId == parentInternalId);
            // На июнь 2018 год допускаются нелогичные определения для родителей, поэтому мы проверяем и то и то.

            foreach (var question in QuestionStorage.Values.Where(x => x.SuperId == parentSeqNo).OrderBy(x => x.SeqNo))
            {
                // By default top-level questions are suitable, and a child is suitable when its
                // parent has a non-null answer or is a group.
                bool isSuitable = !parentInternalId.HasValue || parentAnswer != null || parentGroup != null;
                
                // The condition's query result replaces that default entirely, so a conditional
                // child can appear even when its parent has no answer.
                if (question.Condition != null)
                {
                    isSuitable = GetConditionResult(parentAnswer, question, isSuitable);
                }

                if (isSuitable)
                {
                    // Questions already shown are left untouched; only newly suitable ones are
                    // inserted and initialized.
                    if (!_formQuestionCollection.PrimaryKeys.Contains(question.QuestionInternalId))
                    {
                        int index = AddQuestionToCollection(parentInternalId, parentSeqNo, question);
                        if (allowedEventsChanged)
                        {
                            AddChangeItem(question, index, 1);
                        }

                        // In an editable form the new question recalculates its answer. In a
                        // read-only form, a group or answered question with children is expanded
                        // by recursion, without recording events.
                        if (!_formAnswer.IsReadOnly)
                        {
                            question.RecalculateAnswer(allowedEventsChanged);
                        }
                        else if (question.HasChildren && (question is Forms.GroupFormQuestion || question.AnswerData != null))
                        {
                            RefreshChildrensWithoutEventsChanged(question);
                        }
                    }
                }
                else if (_formQuestionCollection.PrimaryKeys.Contains(question.QuestionInternalId))
                {
                    // A shown question that is no longer suitable is removed together with all its
                    // shown descendants.
                    RemoveFormQuestion(question, allowedEventsChanged);
                }
            }
        }

        private int AddQuestionToCollection(int? parentInternalId, int? parentSeqNo, Forms.FormQuestion formQuestion)
        {
            // The insertion point is found from the last shown sibling with a lower SeqNo and then
            // that sibling's deepest last descendant, so the new question lands after the
            // sibling's whole subtree.
            FormQuestion lastFormQuestionInParent = _formQuestionCollection.Questions.LastOrDefault(x => x.SuperId == parentSeqNo && x.SeqNo < formQuestion.SeqNo);

            if (lastFormQuestionInParent != null)
            {
                while (_formQuestionCollection.Questions.LastOrDefault(x => x.SuperId == lastFormQuestionInParent.SeqNo) != null)
                {
                    lastFormQuestionInParent = _formQuestionCollection.Questions.LastOrDefault(x => x.SuperId == lastFormQuestionInParent.SeqNo);
                }
            }
            else
            {
                // With no earlier sibling, the question goes right after its parent; a top-level
                // question or a parent that is not shown gives index 0.
                lastFormQuestionInParent = _formQuestionCollection.Questions.SingleOrDefault(x => x.QuestionInternalId == parentInternalId);
            }

            // Example: with [P(seq 1), A(seq 2, SuperId 1), A1(seq 3, SuperId 2)], adding B(seq 4,
            // SuperId 1) finds A, descends to A1 at index 2, and inserts B at index 3.
            int questionIndex = lastFormQuestionInParent == null ? 0 : _formQuestionCollection.Questions.IndexOf(lastFormQuestionInParent) + 1;

            // Both lists get the same index, so PrimaryKeys stays aligned with Questions.
            _formQuestionCollection.PrimaryKeys.Insert(questionIndex, formQuestion.QuestionInternalId);
            _formQuestionCollection.Questions.Insert(questionIndex, formQuestion);
            formQuestion.Visible = true;

            return questionIndex;
        }

        internal void CopyLastAnswerForQuestions(int? parentInternalId, int? parentSeqNo, string parentAnswer)
        {
            // Mirrors LoadQuestions with three differences: a child is suitable only while its
            // parent is itself shown, changes are always recorded on the last-answer list, and
            // inserted questions take the previous answer instead of recalculating.
            Forms.GroupFormQuestion parentGroup = QuestionStorage.Values.OfType<Forms.GroupFormQuestion>().FirstOrDefault(x => x.QuestionInternalId == parentInternalId);
            foreach (var question in QuestionStorage.Values.Where(x => x.SuperId == parentSeqNo).OrderBy(x => x.SeqNo))
            {
                bool isSuitable = !parentInternalId.HasValue || parentAnswer != null || parentGroup != null;

                if (question.Condition != null)
                {
                    isSuitable = GetConditionResult(parentAnswer, question, isSuitable);
                }

                if (isSuitable && parentInternalId.HasValue)
                {
                    // A child whose parent is not in the collection is treated as unsuitable and
                    // removed if it is shown.
                    isSuitable = _formQuestionCollection.PrimaryKeys.Contains(parentInternalId.Value);
                }

                if (isSuitable)
                {
                    if (!_formQuestionCollection.PrimaryKeys.Contains(question.QuestionInternalId))
                    {
                        int index = AddQuestionToCollection(parentInternalId, parentSeqNo, question);
                        AddLastAnswerChangeItem(question, index, 1);

                        // Editable questions copy the previous answer, and read-only calculated
                        // questions are recalculated unless the whole form is read-only.
                        if (!question.IsReadOnly)
                        {
                            question.CopyAnswerFromLastAnswer();
                        }
                        else if (question.Type == FormQuestionType.Calculated && !_formAnswer.IsReadOnly)
                        {
                            question.RecalculateAnswer(true);
                        }
                    }
                }
                else if (_formQuestionCollection.PrimaryKeys.Contains(question.QuestionInternalId))
                {
                    // Unlike LoadQuestions, these removals are always recorded.
                    RemoveLastAnswerFormQuestion(question);
                }
            }
        }

        private static bool GetConditionResult(string parentAnswer, Forms.FormQuestion formQuestion, bool insertQuestion)
        {
            // Example: "and %PARENT_ANSWER% = 'Y'" becomes "select 1 where 1 = 1 and @param =
            // 'Y'", with the parent's answer bound to @param.
            string command = TemplateStatement + formQuestion.Condition.Replace(MacroParentAnswer, "@param");

            using (DbDataReaderRow data = DatabaseContext.Current.Database.ExecuteQueryTopOne(command, true,
                new DbParameter[]	{
                    new DbStringParameter("@param", parentAnswer, true)
                }))
            {
                // The condition holds exactly when the query returns a row.
                return data != null;
            }
        }

        private Forms.FormQuestion Load(int primaryKey, string questionAnswer, bool readOnly, bool allowMultipleAttachment)
        {
            // Passes the repository's own form answer to the new question.
            return this.CreateQuestion(primaryKey, questionAnswer, readOnly, _formAnswer, allowMultipleAttachment);
        }

        private void RemoveFormQuestion(Forms.FormQuestion formQuestion, bool allowedEventsChanged)
        {
            // Children are removed before their parent, each recursively, so every removal records
            // the index at that moment. With [P, A, A1, A2], removing A removes A1 at index 2,
            // then A2 (which has moved to 2), then A at index 1.
            foreach (Forms.FormQuestion childQuestion in QuestionStorage.Values.Where(x => x.SuperId == formQuestion.SeqNo).OrderBy(x => x.SeqNo))
            {
                if (_formQuestionCollection.PrimaryKeys.Contains(childQuestion.QuestionInternalId))
                {
                    RemoveFormQuestion(childQuestion, allowedEventsChanged);
                }
            }

            // Index 2 marks this entry as a removal in the change record.
            int index = RemoveQuestionFromCollection(formQuestion, allowedEventsChanged);
            if (allowedEventsChanged)
            {
                AddChangeItem(formQuestion, index, 2);
            }
        }

        private int RemoveQuestionFromCollection(Forms.FormQuestion formQuestion, bool allowedEventsChanged)
        {
            // The index is taken before removal. Callers check membership first, so it is not -1.
            int index = _formQuestionCollection.PrimaryKeys.IndexOf(formQuestion.QuestionInternalId);
            _formQuestionCollection.PrimaryKeys.Remove(formQuestion.QuestionInternalId);
            _formQuestionCollection.Questions.Remove(formQuestion);
            formQuestion.Visible = false;
            // The event flag is passed on when the answer is cleared.
            formQuestion.RemoveAnswer(allowedEventsChanged);

            return index;
        }

        private void RemoveLastAnswerFormQuestion(Forms.FormQuestion formQuestion)
        {
            foreach (Forms.FormQuestion childQuestion in QuestionStorage.Values.Where(x => x.SuperId == formQuestion.SeqNo).OrderBy(x => x.SeqNo))
            {
                if (_formQuestionCollection.PrimaryKeys.Contains(childQuestion.QuestionInternalId))
                {
                    RemoveLastAnswerFormQuestion(childQuestion);
                }
            }

            // This path always records the removal and passes true to RemoveAnswer.
            int index = RemoveQuestionFromCollection(formQuestion, true);
            AddLastAnswerChangeItem(formQuestion, index, 2);
        }

        /// <summary>
        /// Добавляет информацию о изменениях в список
        /// </summary>
        private void AddChangeItem(Forms.FormQuestion formQuestion, int index, int addOrRemove)
        {
            // An addOrRemove value of 1 marks an insertion and 2 a removal.
            AddLastChangedItems(formQuestion, index, addOrRemove, ref _resultLoadQuestions);
        }

        private void AddLastAnswerChangeItem(Forms.FormQuestion formQuestion, int index, int addOrRemove)
        {
            AddLastChangedItems(formQuestion, index, addOrRemove, ref _lastAnswerQuestions);
        }

        private void AddLastChangedItems(Forms.FormQuestion formQuestion, int index, int addOrRemove, ref ResultLoadQuestions questions)
        {
            // Если список результирующих значений uninitialized -
            // значит изменения сотрудник своими действиями не требовал, а является следствием уже ранее совершенного действия - изменений не фиксируем
            if (questions != null)
            {
                // Если в последней добавленной записи о изменениях у нас такой же тип действия - добавления/удаления области изменений с новыми или удаляемыми элементами
                // и если начало новой области не является следующим слева / справа за окончанием изменений области (>> не смежна successor, preseccor)
                //  То формируем новую запись об изменениях к начальному массиву значениям
                ChangeItemParameters lastParam = questions.ChangeItemParameters.LastOrDefault();
                // Example: an add run starting at 4 with 2 items is extended by an add at 6. For
                // removals the count is 0, so successive removals at the same index merge, as A1
                // and A2 at 2 do above, while A at 1 starts a new record.
                int changeItemsCount = addOrRemove == 1 && lastParam != null ? lastParam.ChangeItems.Count : 0; // для случая с удалением количество необходимо игнорировать
                if (lastParam == null // если изменений нет
                    || lastParam.AddOrRemove != addOrRemove // или добавление\удаление
                    || lastParam.StartIndex + changeItemsCount != index // или вставка\удаление идет не смежно
                   )
                {
                    lastParam = new ChangeItemParameters { AddOrRemove = addOrRemove, StartIndex = index };
                    questions.ChangeItemParameters.Add(lastParam);
                }
                lastParam.ChangeItems.Add(formQuestion);
                // Each record holds the collection size after its latest change.
                lastParam.CountQuestion = _formQuestionCollection.Count();
            }
        }

        /// <summary>
        /// Holds the change records collected during one outermost refresh or copy.
        /// </summary>
        internal class ResultLoadQuestions
        {
            internal List<ChangeItemParameters> ChangeItemParameters { get; set; }
        }
    }
}
