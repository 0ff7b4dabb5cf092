/*
 * Records and reads one product's answers within a monitoring answer that is open for editing,
 * through a shared storage proxy, with one typed overload per question kind. Most setters turn the
 * typed value into its stored string with the question's AnswerToString and hand it to
 * SetAnswerInternal. That method checks the question kind and edit mode, adds an additional
 * product on first use, checks that the question is available, writes the string, and then updates
 * conditional, calculated and mutual questions. After that write succeeds, the setter caches the
 * typed value with AddAnswerToDictionary. Some setters also ask the proxy to recalculate facings,
 * category or hierarchy share of shelf. GetLastAnswer overloads read the last stored string from
 * the proxy and parse it back into the question's type.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Ixritec.BusinessLayer.Codelists;

    /// <summary>
    /// Represents an editable monitoring product.
    /// </summary>
    public abstract class EditableMonitoringProduct : HistoricalMonitoringProduct
    {
        /// <summary>
        /// The same proxy object is handed to the base class, and this typed reference is kept to
        /// reach the editing calls: answer writes, facing orientations, recalculation, marked and
        /// user actions, and validation.
        /// </summary>
        private readonly EditableMonitoringAnswerStorageProxy _editableMonitoringAnswerStorageProxy;

        #region Constructors
        /// <summary>
        /// Passes the proxy both to the base constructor and to the field, so reads in the base
        /// class and writes here go through one storage.
        /// </summary>
        internal EditableMonitoringProduct(
            int productId,
            EditableMonitoringAnswerStorageProxy editableMonitoringAnswerStorageProxy)
            : base(
                productId,
                editableMonitoringAnswerStorageProxy)
        {
            _editableMonitoringAnswerStorageProxy = editableMonitoringAnswerStorageProxy;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(DateMonitoringQuestion question, DateTime? answer)
        {
            // Stores first and caches after; if SetAnswerInternal throws (wrong question kind, not
            // in edit mode, or unavailable), the dictionary keeps its previous value.
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        /// <exception cref="System.InvalidOperationException">Decimal question is read only.</exception>
        public void SetAnswer(DecimalMonitoringQuestion question, decimal? answer)
        {
            // The read-only check runs before any write, so a rejected call neither stores
            // anything nor adds an additional product.
            if (question.IsReadOnly)
            {
                throw new InvalidOperationException("Decimal question is read only.");
            }

            // A null decimal goes through AnswerToString like any value, so null is how a decimal
            // answer is cleared.
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(IntegerMonitoringQuestion question, int? answer)
        {
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(LogicalMonitoringQuestion question, bool? answer)
        {
            // Passes true so a change to this logical question is also carried over to its mutual
            // questions.
            this.SetLogicalAnswer(question, answer, true);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        /// <param name="isPhotoUploaded">Whether the photo is uploaded.</param>
        /// <param name="lastPhotoModification">The last photo modification time.</param>
        public void SetAnswer(ImageMonitoringQuestion question, string answer, bool isPhotoUploaded, DateTime? lastPhotoModification)
        {
            // The image answer string is stored as given, without an AnswerToString conversion.
            // The photo flag and modification time travel on to UpdateAnswer. True is passed for
            // mutual propagation only because the photo arguments follow it positionally.
            this.SetAnswerInternal(question, answer, true, isPhotoUploaded, lastPhotoModification);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(OneFromManyMonitoringQuestion question, OneFromManyMonitoringQuestionOption answer)
        {
            // The chosen option is turned into its stored form by the question; GetLastAnswer
            // later reads that form back as an option id.
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(TextMonitoringQuestion question, string answer)
        {
            // Whitespace-only or empty text becomes null, so it clears the answer instead of
            // storing blanks.
            answer = string.IsNullOrWhiteSpace(answer) ? null : answer;

            // The length limit only applies to non-null text: exactly 1024 characters are accepted
            // and 1025 throw InvalidDataException before anything is stored.
            if (answer != null)
            {
                if (answer.Length > 1024)
                {
                    throw new InvalidDataException("Number of characters is more than 1024 characters !");
                }
            }

            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        /// <param name="orientations">The facing orientations.</param>
        public void SetAnswer(LinearSpaceMonitoringQuestion question, decimal? answer, FacingOrientations orientations)
        {
            // The answer is written before the orientations, so if SetAnswerInternal throws, the
            // saved orientations stay unchanged.
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);

            // Null orientations leave the previously saved orientations as they are rather than
            // clearing them.
            if (orientations != null)
            {
                _editableMonitoringAnswerStorageProxy.UpdateSavedFacingOrientations(this.ProductInternalId, question.MonitoringQuestionInternalId, orientations);
            }
            // After the answer and orientations are stored, hierarchy share of shelf is
            // recalculated, and the typed value is cached last.
            this.UpdateRecalculateHierarchyShareOfShelf();

            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Gets the saved facing orientations of the specified linear question.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The saved facing orientations.</returns>
        public FacingOrientations GetSavedFacingOrientations(LinearSpaceMonitoringQuestion question)
        {
            // Reads the orientations kept for this product and question. These are the same ones
            // written by the linear-space SetAnswer.
            return _editableMonitoringAnswerStorageProxy.GetSavedFacingOrientations(this.ProductInternalId, question.MonitoringQuestionInternalId);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(FacingsMonitoringQuestion question, int? answer)
        {
            // Unlike the linear-space setter, this one caches the typed value before it asks for
            // recalculation.
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);

            // Asks the proxy to recalculate this product for the facings question, then
            // recalculates hierarchy share of shelf, so both reflect the new facings count.
            _editableMonitoringAnswerStorageProxy.UpdateRecalculateProduct(this.ProductInternalId, question, false);
            this.UpdateRecalculateHierarchyShareOfShelf();
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(OutOfStockMonitoringQuestion question, bool? answer)
        {
            // Passes true so the answer also updates mutual questions; the out-of-stock path then
            // recalculates the product category.
            this.SetOutOfStockAnswer(question, answer, true);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(DistributionMonitoringQuestion question, bool? answer)
        {
            // Passes true so the answer also updates mutual questions; the distribution path then
            // recalculates the product category.
            this.SetDistributionAnswer(question, answer, true);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(ShelfLevelComplianceMonitoringQuestion question, bool? answer)
        {
            // Passes true so the answer also updates mutual questions; unlike out-of-stock and
            // distribution, no category recalculation follows.
            this.SetShelfLevelComplianceAnswer(question, answer, true);
        }

        /// <summary>
        /// Sets the answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        public void SetAnswer(PriceMonitoringQuestion question, decimal? answer)
        {
            // The price is stored through the question's own string conversion; GetLastAnswer
            // parses it back with the invariant culture.
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString);
            this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the marked action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="answer">The answer.</param>
        public void SetMarkedAction(ActionColumn action, bool answer)
        {
            // Written directly through the proxy rather than SetAnswerInternal, so the
            // question-kind, edit-mode and availability steps there do not run for actions.
            _editableMonitoringAnswerStorageProxy.UpdateMarkedAction(this.ProductInternalId, action.MonitoringQuestionInternalId, answer);
            this.AddAnswerToDictionary(action.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Sets the user selected action.
        /// </summary>
        /// <param name="monitoringTargetException">The monitoring target exception.</param>
        /// <param name="userAction">The user action.</param>
        public void SetUserAction(FacingsMonitoringTargetException monitoringTargetException, CodelistItem userAction)
        {
            // This method does not go through SetAnswerInternal, so it performs its own edit-mode
            // check before it changes anything.
            if (!_editableMonitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
            {
                throw new InvalidOperationException("Monitoring answer is not in edit mode.");
            }

            // An additional product is added before the user action is stored, so the action
            // belongs to a product that is part of the answer.
            if (this is EditableAdditionalMonitoringProduct additionalProduct)
            {
                additionalProduct.Add();
            }

            // The action is stored against the facings question of the exception; a null
            // userAction stores a null id, which clears the selection.
            _editableMonitoringAnswerStorageProxy.UpdateUserAction(this.ProductInternalId, monitoringTargetException.FacingsMonitoringQuestion.MonitoringQuestionInternalId, userAction?.CodelistItemInternalId);

            this.AddUserActionToDictionary(monitoringTargetException.FacingsMonitoringQuestion.MonitoringQuestionInternalId, userAction);
        }
        /// <summary>
        /// Gets calculated linear space.
        /// </summary>
        /// <param name="orientations">The facing orientations.</param>
        /// <returns>The calculated linear space.</returns>
        public decimal? GetCalculatedLinearSpaceValue(FacingOrientations orientations)
        {
            // Sums each orientation count times the product's matching facing size. A dimension
            // counts only when both values are present. Example: Width 3 × FacingWidth 2.5 = 7.5,
            // Height skipped because FacingHeight is null, Depth 1 × FacingDepth 4 = 4, total
            // 11.5. If no dimension qualifies, the result is null, not 0. The orientations object
            // itself must be non-null, since it is dereferenced.
            decimal? value = null;

            if (orientations.Width != null)
            {
                if (this.FacingWidth != null)
                {
                    value = orientations.Width.Value * this.FacingWidth.Value;
                }
            }

            if (orientations.Height != null)
            {
                if (this.FacingHeight != null)
                {
                    // "value ?? 0" lets height count even when width added nothing, while still
                    // leaving the result null if no dimension qualifies.
                    value = (value ?? 0) + orientations.Height.Value * this.FacingHeight.Value;
                }
            }

            if (orientations.Depth != null)
            {
                if (this.FacingDepth != null)
                {
                    value = (value ?? 0) + orientations.Depth.Value * this.FacingDepth.Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public DateTime? GetLastAnswer(DateMonitoringQuestion question)
        {
            DateTime? answer = null;

            // Reads the raw stored string; null, empty or whitespace means no earlier answer and
            // yields null.
            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // The stored date must be exactly in yyyyMMdd form; any other shape makes
                // ParseExact throw FormatException.
                answer = DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public decimal? GetLastAnswer(DecimalMonitoringQuestion question)
        {
            decimal? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Parsed with the invariant culture, so "12.5" reads as twelve and a half whatever
                // the current culture is.
                answer = decimal.Parse(value, CultureInfo.InvariantCulture);
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public int? GetLastAnswer(IntegerMonitoringQuestion question)
        {
            int? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // A stored string that is not an integer makes int.Parse throw FormatException.
                answer = int.Parse(value);
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public bool? GetLastAnswer(LogicalMonitoringQuestion question)
        {
            bool? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Only "1" maps to true; any other non-blank string, such as "0", maps to false.
                answer = value.Equals("1");
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public OneFromManyMonitoringQuestionOption GetLastAnswer(OneFromManyMonitoringQuestion question)
        {
            OneFromManyMonitoringQuestionOption answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // A fresh question built from the monitoring id and question id supplies the
                // option list that the stored id is matched against.
                var tempQuestion = new OneFromManyMonitoringQuestion(_editableMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringId, question.MonitoringQuestionInternalId);
                // A stored value that is not an integer, or an id with no matching option, leaves
                // the result null rather than throwing.
                if (int.TryParse(value, out int questionOptionId))
                {
                    answer = tempQuestion.QuestionOptions.FirstOrDefault(x => x.MonitoringQuestionOptionInternalId == questionOptionId);
                }
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer. 
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public string GetLastAnswer(TextMonitoringQuestion question)
        {
            // Returns the raw stored string unchanged, so unlike the other overloads an empty or
            // whitespace value comes back as is instead of null.
            return _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public decimal? GetLastAnswer(LinearSpaceMonitoringQuestion question)
        {
            decimal? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Parsed invariant, as the question writes it and like the decimal and price
                // overloads.
                answer = decimal.Parse(value, CultureInfo.InvariantCulture);
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public int? GetLastAnswer(FacingsMonitoringQuestion question)
        {
            int? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Same parsing as the integer overload; a non-integer stored string throws
                // FormatException.
                answer = int.Parse(value);
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public bool? GetLastAnswer(OutOfStockMonitoringQuestion question)
        {
            bool? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Same rule as the logical overload: "1" is true and any other non-blank value is
                // false.
                answer = value.Equals("1");
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public bool? GetLastAnswer(DistributionMonitoringQuestion question)
        {
            bool? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Same rule as the logical overload: "1" is true and any other non-blank value is
                // false.
                answer = value.Equals("1");
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public bool? GetLastAnswer(ShelfLevelComplianceMonitoringQuestion question)
        {
            bool? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Same rule as the logical overload: "1" is true and any other non-blank value is
                // false.
                answer = value.Equals("1");
            }

            return answer;
        }

        /// <summary>
        /// Gets the last answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <returns>The last answer.</returns>
        public decimal? GetLastAnswer(PriceMonitoringQuestion question)
        {
            decimal? answer = null;

            var value = _editableMonitoringAnswerStorageProxy.GetLastDbAnswer(this.ProductInternalId, question.MonitoringQuestionInternalId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Parsed with the invariant culture, to match how decimal and linear-space answers
                // are read.
                answer = decimal.Parse(value, CultureInfo.InvariantCulture);
            }

            return answer;
        }

        /// <summary>
        /// Gets the <see cref="MonitoringQuestionValidation"/> for <see cref="MonitoringQuestion"/> and the <see cref="ProductInternalId"/>.
        /// </summary>
        /// <param name="question">The question for validation.</param>
        /// <returns>
        /// The <see cref="MonitoringQuestionValidation"/>.
        /// </returns>
        public MonitoringQuestionValidation Validate(MonitoringQuestion question)
        {
            // Passes this product itself so the proxy can validate the question against it.
            return _editableMonitoringAnswerStorageProxy.GetQuestionProductValidationResult(question, this);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The shared write path. Steps run in order: check the question kind, check edit mode, add
        /// an additional product, check availability, write, compare old and new values, update
        /// dependent questions, and optionally update mutual questions. Any throw before the write
        /// leaves storage untouched, apart from an additional-product add that the availability
        /// step rolls back.
        /// </summary>
        private void SetAnswerInternal(MonitoringQuestion question, string answerString, bool isChangedMutualQuestionAllowed = true, bool isPhotoUploaded = false, DateTime? lastPhotoModification = null)
        {
            // Only questions of type Question can be answered; any other type, such as a static
            // column, throws.
            if (!question.Type.Equals(MonitoringQuestionType.Question))
            {
                throw new InvalidOperationException("Can not set static column !");
            }

            if (!_editableMonitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
            {
                throw new InvalidOperationException("Monitoring answer is not in edit mode.");
            }

            // Notes whether this call is the one that first adds the additional product, so that
            // only that add is undone if the question proves unavailable.
            bool isFirstTimeAdding = false;
            if (this is EditableAdditionalMonitoringProduct additionalProduct)
            {
                isFirstTimeAdding = additionalProduct.State == AdditionalMonitoringProductState.NotAdded;

                additionalProduct.Add();
            }

            // Availability is checked after Add. An unavailable question then removes a product
            // added just now, while a product added earlier stays.
            var isQuestionAvailableForProduct = _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, this.ProductInternalId);

            if (!isQuestionAvailableForProduct)
            {
                if (isFirstTimeAdding)
                {
                    ((EditableAdditionalMonitoringProduct)this).Remove();
                }

                throw new InvalidOperationException("Question is not available for product !");
            }

            // Old and new values are both read from storage and may include an automatic answer.
            // This way the change record shows the effective value before and after, not just the
            // string that was passed in.
            var oldAnswer = this.GetAnswerOrAutomaticAnswerFromDb(question.MonitoringQuestionInternalId);

            UpdateAnswer(question.MonitoringQuestionInternalId, answerString, isPhotoUploaded, lastPhotoModification);

            var newAnswer = this.GetAnswerOrAutomaticAnswerFromDb(question.MonitoringQuestionInternalId);
            var answerChangedData = new AnswerChangedData(question, oldAnswer, newAnswer);

            // Conditional and calculated questions are updated from the change record before
            // mutual questions are touched.
            UpdateConditionalAndCalculatedQuestions(answerChangedData);

            // Mutual setters call back with false. Without this guard, two questions that list
            // each other would keep setting one another through this path.
            if (isChangedMutualQuestionAllowed)
            {
                UpdateMutualQuestions(question, answerString);
            }
        }

        private void UpdateAnswer(int questionInternalId, string answerString, bool isPhotoUploaded, DateTime? lastPhotoModification)
        {
            _editableMonitoringAnswerStorageProxy.UpdateAnswer(this.ProductInternalId, questionInternalId, answerString, isPhotoUploaded, lastPhotoModification);
        }

        /// <summary>
        /// Only the logical, out-of-stock, distribution and shelf-level compliance types supply
        /// mutual questions; any other data type leaves the collection null and the method does
        /// nothing.
        /// </summary>
        private void UpdateMutualQuestions(MonitoringQuestion question, string answerString)
        {
            MonitoringQuestionDependencyCollection mutualQuestions = null;

            switch (question.DataType)
            {
                case MonitoringQuestionDataType.Logical:
                    mutualQuestions = ((LogicalMonitoringQuestion)question).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.OutOfStock:
                    mutualQuestions = ((OutOfStockMonitoringQuestion)question).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.Distribution:
                    mutualQuestions = ((DistributionMonitoringQuestion)question).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.ShelfLevelCompliance:
                    mutualQuestions = ((ShelfLevelComplianceMonitoringQuestion)question).MutualQuestions;
                    break;
            }

            if (mutualQuestions != null)
            {
                // The dependency collection is loaded on first use before it is enumerated.
                if (mutualQuestions.IsLoaded == false)
                {
                    mutualQuestions.LoadItems();
                }

                foreach (var mutualQuestion in mutualQuestions)
                {
                    // A mutual question that is not available for this product is not set, but its
                    // cached answer is still removed below.
                    var isQuestionAvailableForProduct = _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(mutualQuestion.Question.MonitoringQuestionInternalId, mutualQuestion.Question.Condition, this.ProductInternalId);

                    if (isQuestionAvailableForProduct)
                    {
                        switch (mutualQuestion.Question.DataType)
                        {
                            case MonitoringQuestionDataType.Logical:
                                {
                                    var logicalMuttualQuestion = (LogicalMonitoringQuestion)mutualQuestion.Question;
                                    // The source's stored string is parsed by the mutual question
                                    // and then copied or inverted by its dependency definition.
                                    // For example, source true with an inverting dependency gives
                                    // false.
                                    var mutualQuestionAnswer = GetMutualAnswer(logicalMuttualQuestion.StringToAnswer(answerString), mutualQuestion.DependencyDefinition);
                                    this.SetLogicalAnswer(logicalMuttualQuestion, mutualQuestionAnswer, false);
                                }

                                break;

                            case MonitoringQuestionDataType.OutOfStock:
                                {
                                    var outOfStockMuttualQuestion = (OutOfStockMonitoringQuestion)mutualQuestion.Question;
                                    var mutualQuestionAnswer = GetMutualAnswer(outOfStockMuttualQuestion.StringToAnswer(answerString), mutualQuestion.DependencyDefinition);
                                    this.SetOutOfStockAnswer(outOfStockMuttualQuestion, mutualQuestionAnswer, false);
                                }

                                break;

                            case MonitoringQuestionDataType.Distribution:
                                {
                                    var distributionMutualQuestion = (DistributionMonitoringQuestion)mutualQuestion.Question;
                                    var mutualQuestionAnswer = GetMutualAnswer(distributionMutualQuestion.StringToAnswer(answerString), mutualQuestion.DependencyDefinition);
                                    this.SetDistributionAnswer(distributionMutualQuestion, mutualQuestionAnswer, false);
                                }

                                break;

                            case MonitoringQuestionDataType.ShelfLevelCompliance:
                                {
                                    var shelfLevelCompliance = (ShelfLevelComplianceMonitoringQuestion)mutualQuestion.Question;
                                    var mutualQuestionAnswer = GetMutualAnswer(shelfLevelCompliance.StringToAnswer(answerString), mutualQuestion.DependencyDefinition);
                                    this.SetShelfLevelComplianceAnswer(shelfLevelCompliance, mutualQuestionAnswer, false);
                                }

                                break;
                        }
                    }

                    // Drops the cached answer of every mutual question, whether it was set or
                    // skipped, so that the dictionary does not keep a value from before this
                    // change.
                    this.RemoveAnswerFromCache(mutualQuestion.Question);
                }
            }
        }

        /// <summary>
        /// Maps a source answer onto a mutual question. For example, true with SameAsSource gives
        /// true, true with any other definition gives false, and null gives null.
        /// </summary>
        private bool? GetMutualAnswer(bool? answer, MonitoringDependencyDefinition mutualQuestionDependencyDefinition)
        {
            bool? result = null;
            if (answer != null)
            {
                // SameAsSource copies the answer and anything else inverts it; null stays null, so
                // clearing one question clears its mutual questions.
                result = (mutualQuestionDependencyDefinition == MonitoringDependencyDefinition.SameAsSource) ? answer.Value : !answer.Value;
            }

            return result;
        }

        /// <summary>
        /// Shared by the public logical setter (propagation on) and mutual updates (propagation
        /// off). It stores through SetAnswerInternal and then caches the typed value.
        /// </summary>
        private void SetLogicalAnswer(LogicalMonitoringQuestion question, bool? answer, bool isChangedMutualQuestionAllowed)
        {
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString, isChangedMutualQuestionAllowed);

            // The typed value is cached only when the proxy reports the question as available for
            // this product.
            var isQuestionAvailableForProduct = _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, this.ProductInternalId);
            if (isQuestionAvailableForProduct)
            {
                this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
            }
        }

        /// <summary>
        /// Same store-then-cache sequence as the logical setter, followed by a category
        /// recalculation.
        /// </summary>
        private void SetOutOfStockAnswer(OutOfStockMonitoringQuestion question, bool? answer, bool isChangedMutualQuestionAllowed)
        {
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString, isChangedMutualQuestionAllowed);

            var isQuestionAvailableForProduct = _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, this.ProductInternalId);

            if (isQuestionAvailableForProduct)
            {
                this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
            }

            // The product category is recalculated after every out-of-stock change, including
            // changes that arrive as mutual updates.
            _editableMonitoringAnswerStorageProxy.UpdateRecalculateProductCategory(this.ProductInternalId, question);
        }

        /// <summary>
        /// Same store-then-cache sequence as the logical setter, followed by a category
        /// recalculation.
        /// </summary>
        private void SetDistributionAnswer(DistributionMonitoringQuestion question, bool? answer, bool isChangedMutualQuestionAllowed)
        {
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString, isChangedMutualQuestionAllowed);

            var isQuestionAvailableForProduct = _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, this.ProductInternalId);

            if (isQuestionAvailableForProduct)
            {
                this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
            }

            // The product category is recalculated after every distribution change, including
            // changes that arrive as mutual updates.
            _editableMonitoringAnswerStorageProxy.UpdateRecalculateProductCategory(this.ProductInternalId, question);
        }

        /// <summary>
        /// Same store-then-cache sequence as the logical setter, with no recalculation afterwards.
        /// </summary>
        private void SetShelfLevelComplianceAnswer(ShelfLevelComplianceMonitoringQuestion question, bool? answer, bool isChangedMutualQuestionAllowed)
        {
            var answerString = question.AnswerToString(answer);
            this.SetAnswerInternal(question, answerString, isChangedMutualQuestionAllowed);

            var isQuestionAvailableForProduct = _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, this.ProductInternalId);

            if (isQuestionAvailableForProduct)
            {
                this.AddAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
            }
        }
        #endregion
    }
}
