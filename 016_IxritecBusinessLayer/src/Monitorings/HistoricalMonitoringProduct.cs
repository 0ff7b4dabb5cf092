/*
 * Keeps the monitoring answers for one product and reads and writes them through a storage proxy,
 * caching each read in dictionaries keyed by question internal id. The typed GetAnswer overloads
 * read the manual answer first and fall back to the automatic answer, while the historical
 * overloads return date-stamped series built by the question objects themselves.
 * SetAnswerFromDigitalMerchandising overloads turn a typed value into a string, check that the
 * question is a real question and the monitoring answer is open for editing, store it as the
 * automatic answer, cascade changes to conditional and calculated questions, then cache the value
 * and, for some types, ask the proxy to recalculate. Listing checks reset listed-product state on
 * the proxy's monitoring answer before delegating to the base Product logic.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings.StaticColumns;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Subclasses supply Type; everything else, including the caches, lives per instance. A cached
    /// entry stays valid until ClearCache, ClearCacheAnswer, ClearCacheAutomaticAnswer or
    /// RemoveAnswerFromCache removes it, so any code that writes to storage behind this object's
    /// back must clear the matching entry or later reads return the old value.
    /// </summary>
    public abstract class HistoricalMonitoringProduct : Product
    {
        /// <summary>
        /// Every database read, write and recalculation request goes through this proxy, and its
        /// MonitoringAnswer supplies the edit-mode flag that guards writes.
        /// </summary>
        private readonly HistoricalMonitoringAnswerStorageProxy _historicalMonitoringAnswerStorageProxy;
        
        public abstract MonitoringProductType Type { get; }
        
        /// <summary>
        /// Manual-answer cache, also used for static-column values (product info, historical info,
        /// action columns) because GetRawAnswer caches those here too. A present key with a null
        /// value means the lookup was done and found nothing, so HasManualAnswer returns false
        /// without a database call.
        /// </summary>
        private readonly Dictionary<int, object> _answers = new Dictionary<int, object>();
        /// <summary>
        /// Filled only by GetUserAction and AddUserActionToDictionary; ClearCache and
        /// RemoveAnswerFromCache do not touch it, so a cached user action lasts as long as the
        /// instance.
        /// </summary>
        private readonly Dictionary<int, CodelistItem> _userActions = new Dictionary<int, CodelistItem>();
        /// <summary>
        /// Automatic-answer cache, filled on read by GetRawAutomaticAnswer and on write by the
        /// SetAnswerFromDigitalMerchandising overloads; a null value again means a completed lookup
        /// with no answer.
        /// </summary>
        private readonly Dictionary<int, object> _automaticAnswers = new Dictionary<int, object>();
        /// <summary>
        /// Colours for static columns shown with colour, written only by AddColors while a
        /// product-info value is read, and removed together with the manual answer of the same
        /// question.
        /// </summary>
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

        /// <summary>
        /// The proxy is stored as given and used by nearly every member, so it must be non-null for
        /// the object to work.
        /// </summary>
        internal HistoricalMonitoringProduct(int productId, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
            : base(productId)
        {
            _historicalMonitoringAnswerStorageProxy = historicalMonitoringAnswerStorageProxy;
        }

        /// <summary>
        /// Raised only while conditional child questions are re-evaluated, once per child whose
        /// availability flips.
        /// </summary>
        public event EventHandler<MonitoringQuestionAvailabilityChangedEventArgs> ConditionalQuestionAvailabilityChanged;

        /// <summary>
        /// On a cache hit the cached object decides, otherwise the raw database string is tested
        /// for null or empty; this path does not fill the cache, so repeated calls before any
        /// GetAnswer keep querying storage.
        /// </summary>
        public bool HasManualAnswer(MonitoringQuestion question)
        {
            return _answers.ContainsKey(question.MonitoringQuestionInternalId) ?
                (_answers[question.MonitoringQuestionInternalId] != null) :
                (!string.IsNullOrEmpty(GetAnswerFromDb(question.MonitoringQuestionInternalId)));
        }

        /// <summary>
        /// Same rule as HasManualAnswer but against the automatic-answer cache and the automatic
        /// database column.
        /// </summary>
        public bool HasAutomaticAnswer(MonitoringQuestion question)
        {
            return _automaticAnswers.ContainsKey(question.MonitoringQuestionInternalId) ?
                (_automaticAnswers[question.MonitoringQuestionInternalId] != null) :
                (!string.IsNullOrEmpty(GetAutomaticAnswerFromDb(question.MonitoringQuestionInternalId)));
        }

        /// <summary>
        /// The manual answer wins; the automatic answer is read only when the manual conversion
        /// yields null. Both reads cache their result, so after one call neither layer hits the
        /// database again until the cache is cleared.
        /// </summary>
        public DateTime? GetAnswer(DateMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public decimal? GetAnswer(DecimalMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public int? GetAnswer(IntegerMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswer(LogicalMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        /// <summary>
        /// Image answers have no automatic fallback; only the manual layer is read.
        /// </summary>
        public string GetAnswer(ImageMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer);
        }

        public OneFromManyMonitoringQuestionOption GetAnswer(OneFromManyMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public string GetAnswer(TextMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }
        
        /// <summary>
        /// These historical overloads pass a null converter, which is fine only while the
        /// question's Type sends GetRawAnswer to a branch other than Question, since that branch
        /// invokes the converter. The resulting series is cached in the manual-answer cache like
        /// any other value.
        /// </summary>
        public IEnumerable<Tuple<DateTime, DateTime?>> GetAnswer(DateHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, DateTime?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, decimal?>> GetAnswer(DecimalHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, decimal?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, int?>> GetAnswer(IntegerHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, int?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, bool?>> GetAnswer(LogicalHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, bool?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, OneFromManyMonitoringQuestionOption>>
            GetAnswer(OneFromManyHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, OneFromManyMonitoringQuestionOption>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, int?>> GetAnswer(FacingsHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, int?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, bool?>> GetAnswer(OutOfStockHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, bool?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, bool?>> GetAnswer(DistributionHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, bool?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, bool?>> GetAnswer(ShelfLevelComplianceHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, bool?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, decimal?>> GetAnswer(PriceHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, decimal?>>>(question, null);
        }

        public IEnumerable<Tuple<DateTime, string>> GetAnswer(TextHistoricalAnswerMonitoringQuestion question)
        {
            return GetRawAnswer<IEnumerable<Tuple<DateTime, string>>>(question, null);
        }
        
        /// <summary>
        /// Linear space reads skip caching, so each call goes back to storage unless an entry is
        /// already cached, for example the one added by the linear-space setter, which is still
        /// returned first.
        /// </summary>
        public decimal? GetAnswer(LinearSpaceMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer, false) ?? GetRawAutomaticAnswer(question, question.StringToAnswer, false);
        }

        public int? GetAnswer(FacingsMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswer(OutOfStockMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswer(DistributionMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswer(ShelfLevelComplianceMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public decimal? GetAnswer(PriceMonitoringQuestion question)
        {
            return GetRawAnswer(question, question.StringToAnswer) ?? GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        /// <summary>
        /// These overloads read only the automatic layer, so a manual answer for the same question
        /// is ignored.
        /// </summary>
        public int? GetAnswerFromDigitalMerchandising(FacingsMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswerFromDigitalMerchandising(OutOfStockMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswerFromDigitalMerchandising(DistributionMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswerFromDigitalMerchandising(ShelfLevelComplianceMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public decimal? GetAnswerFromDigitalMerchandising(PriceMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public string GetAnswerFromDigitalMerchandising(TextMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public decimal? GetAnswerFromDigitalMerchandising(DecimalMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public int? GetAnswerFromDigitalMerchandising(IntegerMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public DateTime? GetAnswerFromDigitalMerchandising(DateMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public bool? GetAnswerFromDigitalMerchandising(LogicalMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }

        public OneFromManyMonitoringQuestionOption GetAnswerFromDigitalMerchandising(OneFromManyMonitoringQuestion question)
        {
            return GetRawAutomaticAnswer(question, question.StringToAnswer);
        }
        
        /// <summary>
        /// Goes through the Action branch of GetRawAnswer, casting the object returned by
        /// GetMarkedActionColumnValueFromDb to bool and caching it with the manual answers.
        /// </summary>
        public bool GetMarkedAction(ActionColumn action)
        {
            return GetRawAnswer<bool>(action, null);
        }

        /// <summary>
        /// Returns a colour only for questions marked with colour. The GetRawAnswer call exists for
        /// its side effect: on a cache miss it reaches GetProductInfoValue, which fills the colour
        /// cache. On a cache hit the colour cache holds whatever was stored when the value was
        /// first read.
        /// </summary>
        public string GetColor(TextMonitoringQuestion question)
        {
            string color = null;
            if (question.IsWithColor)
            {
                GetRawAnswer(question, question.StringToAnswer);
                if (_colors.TryGetValue(question.MonitoringQuestionInternalId, out var colorFromCollection))
                {
                    color = colorFromCollection;
                }
            }
            return color;
        }

        /// <summary>
        /// Asks the proxy directly with no caching, unlike GetMarkedAction, which caches its
        /// result.
        /// </summary>
        public bool IsActionMarked(ActionColumnType actionColumnType)
        {
            return _historicalMonitoringAnswerStorageProxy.IsActionMarked(this, actionColumnType);
        }

        /// <summary>
        /// Reads the facings target straight from the proxy each call; nothing is cached here.
        /// </summary>
        public FacingsMonitoringTarget GetTarget(FacingsMonitoringQuestion question)
        {
            return _historicalMonitoringAnswerStorageProxy.GetFacingsMonitoringTarget(this, question);
        }

        /// <summary>
        /// The order matters: the internal setter validates, writes and cascades first, so if it
        /// throws, the cache is not updated and no recalculation is requested. Only this overload
        /// asks for product recalculation, passing true as the last argument.
        /// </summary>
        public void SetAnswerFromDigitalMerchandising(FacingsMonitoringQuestion question, int? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
            _historicalMonitoringAnswerStorageProxy.UpdateRecalculateProduct(ProductInternalId, question, true);
        }

        public void SetAnswerFromDigitalMerchandising(OutOfStockMonitoringQuestion question, bool? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
            // Out-of-stock and distribution answers trigger a category-level recalculation after
            // caching; shelf-level compliance, price and the plain typed overloads trigger none
            // from this class.
            _historicalMonitoringAnswerStorageProxy.UpdateRecalculateProductCategory(ProductInternalId, question);
        }

        public void SetAnswerFromDigitalMerchandising(DistributionMonitoringQuestion question, bool? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
            _historicalMonitoringAnswerStorageProxy.UpdateRecalculateProductCategory(ProductInternalId, question);
        }

        public void SetAnswerFromDigitalMerchandising(ShelfLevelComplianceMonitoringQuestion question, bool? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        public void SetAnswerFromDigitalMerchandising(PriceMonitoringQuestion question, decimal? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Orientations are saved only when supplied; the share-of-shelf hierarchy is then
        /// recalculated before the automatic answer is cached, so the recalculation runs even when
        /// the answer is null.
        /// </summary>
        public void SetAnswerFromDigitalMerchandising(LinearSpaceMonitoringQuestion question, decimal? answer, FacingOrientations orientations)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            if (orientations != null) _historicalMonitoringAnswerStorageProxy.UpdateSavedFacingOrientations(ProductInternalId, question.MonitoringQuestionInternalId,
                orientations);
            UpdateRecalculateHierarchyShareOfShelf();
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        public void SetAnswerFromDigitalMerchandising(TextMonitoringQuestion question, string answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        public void SetAnswerFromDigitalMerchandising(DecimalMonitoringQuestion question, decimal? answer)
        {
            // This is the only setter here that checks IsReadOnly, and it throws before anything
            // is converted or written.
            if (question.IsReadOnly)
                throw new InvalidOperationException("Decimal question is read only.");
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        public void SetAnswerFromDigitalMerchandising(IntegerMonitoringQuestion question, int? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        public void SetAnswerFromDigitalMerchandising(LogicalMonitoringQuestion question, bool? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        public void SetAnswerFromDigitalMerchandising(DateMonitoringQuestion question, DateTime? answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        public void SetAnswerFromDigitalMerchandising(OneFromManyMonitoringQuestion question, OneFromManyMonitoringQuestionOption answer)
        {
            var answerString = question.AnswerToString(answer);
            SetAnswerFromDigitalMerchanfisingInternal(question, answerString);
            AddAutomaticAnswerToDictionary(question.MonitoringQuestionInternalId, answer);
        }

        /// <summary>
        /// Each listing check first calls SetListedProductsForMonitorings(false) on the proxy's
        /// monitoring answer and then uses the base-class variant that skips listing
        /// initialisation; the three overrides differ only in which base method they call.
        /// </summary>
        public override bool CheckIfIsListedAtCustomer(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            _historicalMonitoringAnswerStorageProxy.MonitoringAnswer.SetListedProductsForMonitorings(false);
            return IsListedAtCustomerWithoutInitListing(customer, salesTeams);
        }

        public override bool CheckIfIsListedAtWholesaler(Customer wholesaler, IEnumerable<SalesTeam> salesTeams)
        {
            _historicalMonitoringAnswerStorageProxy.MonitoringAnswer.SetListedProductsForMonitorings(false);
            return IsListedAtCustomerWithoutInitListing(wholesaler, salesTeams);
        }

        public override bool CheckIfIsNewInListing(Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            _historicalMonitoringAnswerStorageProxy.MonitoringAnswer.SetListedProductsForMonitorings(false);
            return CheckIfIsNewInListingWithoutInitListing(customer, salesTeams);
        }

        #region Internals

        /// <summary>
        /// Indexer assignment overwrites any existing entry; storing null is allowed and marks the
        /// question as already looked up.
        /// </summary>
        internal void AddAnswerToDictionary(int questionInternalId, object answer)
        {
            _answers[questionInternalId] = answer;
        }

        /// <summary>
        /// Same overwrite rule for the automatic cache; the setters call this after the database
        /// write succeeds.
        /// </summary>
        internal void AddAutomaticAnswerToDictionary(int questionInternalId, object answer)
        {
            _automaticAnswers[questionInternalId] = answer;
        }

        internal void AddUserActionToDictionary(int questionInternalId, CodelistItem codelistItem)
        {
            _userActions[questionInternalId] = codelistItem;
        }
        
        /// <summary>
        /// Removes the colour only when a manual answer is cached; the automatic answer stays
        /// cached, so a following GetAnswer can still fall back to it without a database read.
        /// </summary>
        internal void ClearCacheAnswer(MonitoringQuestion monitoringQuestion)
        {
            if (_answers.ContainsKey(monitoringQuestion.MonitoringQuestionInternalId))
            {
                _answers.Remove(monitoringQuestion.MonitoringQuestionInternalId);
                _colors.Remove(monitoringQuestion.MonitoringQuestionInternalId);
            }
        }

        internal void ClearCacheAutomaticAnswer(MonitoringQuestion monitoringQuestion)
        {
            if (_automaticAnswers.ContainsKey(monitoringQuestion.MonitoringQuestionInternalId))
            {
                _automaticAnswers.Remove(monitoringQuestion.MonitoringQuestionInternalId);
            }
        }

        /// <summary>
        /// A cache hit returns the stored item even when it is null. On a miss the id comes from
        /// storage and is turned into a codelist item only for Facings data; any other data type or
        /// a null id yields null, and that null is cached too, so storage is asked only once per
        /// question.
        /// </summary>
        internal CodelistItem GetUserAction(FacingsMonitoringQuestion monitoringQuestion)
        {
            CodelistItem userAction = null;
            if (_userActions.ContainsKey(monitoringQuestion.MonitoringQuestionInternalId))
            {
                userAction = _userActions[monitoringQuestion.MonitoringQuestionInternalId];
            }
            else
            {
                var userActionId = _historicalMonitoringAnswerStorageProxy.GetUserActionFromDb(ProductInternalId, monitoringQuestion.MonitoringQuestionInternalId);
                if (monitoringQuestion.DataType == MonitoringQuestionDataType.Facings) userAction = userActionId == null ? null :
                    CodelistItemCollection.GetCodelistItem(CodelistItemId.MonitoringFacingsQuestionUserAction, userActionId.Value);
                AddUserActionToDictionary(monitoringQuestion.MonitoringQuestionInternalId, userAction);
            }

            return userAction;
        }

        /// <summary>
        /// The null-conditional call lets this run with no subscribers; handlers run synchronously
        /// inside the cascade, before the remaining children are processed.
        /// </summary>
        internal void RaiseConditionalQuestionAvailabilityChanged(MonitoringQuestion childQuestion, bool isAvailable)
        {
            ConditionalQuestionAvailabilityChanged?.Invoke(this, new MonitoringQuestionAvailabilityChangedEventArgs(childQuestion, isAvailable));
        }

        #endregion
        
        #region Protected

        /// <summary>
        /// Recalculation runs at three levels in a fixed order: product category always, brand only
        /// when the product has a current brand, then the codelist level for this product.
        /// </summary>
        protected void UpdateRecalculateHierarchyShareOfShelf()
        {
            var category = GetProductCategory();
            _historicalMonitoringAnswerStorageProxy.UpdateRecalculateCategoryShareOfShelf(category, true);

            var brand = GetCurrentProductBrand();
            if (brand != null) _historicalMonitoringAnswerStorageProxy.UpdateRecalculateBrandShareOfShelf(brand, true);

            _historicalMonitoringAnswerStorageProxy.UpdateRecalculateCodelistShareOfShelf(this);
        }

        /// <summary>
        /// Depth-first cascade: conditional children are checked only when the changed question has
        /// children, calculated dependants always, and each resulting change is fed back in
        /// recursively. Example: parent A makes child B available, B is reported with its old and
        /// new answers, and the recursion then evaluates B's own children and calculated questions.
        /// The recursion stops when a pass reports no changes.
        /// </summary>
        protected void UpdateConditionalAndCalculatedQuestions(AnswerChangedData answerChangedData)
        {
            var answerChangedQuestionList = new List<AnswerChangedData>();

            if (answerChangedData.Question.HasChildren)
            {
                var list = UpdateConditionalQuestions(answerChangedData);
                answerChangedQuestionList.AddRange(list);
            }

            var calculatedAnswers = RecalculateDependentQuestions(answerChangedData.Question);
            answerChangedQuestionList.AddRange(calculatedAnswers);
            
            foreach (var answerChanged in answerChangedQuestionList)
            {
                UpdateConditionalAndCalculatedQuestions(answerChanged);
            }
        }

        /// <summary>
        /// For each child, availability is computed under the parent's previous and new answer
        /// strings. A child that becomes available is cleared from cache and gets an answer row
        /// inserted; one that becomes unavailable has its row removed and its cache cleared. In
        /// both orders the next read goes to storage. A child is reported, and the event raised,
        /// only when availability flips, even if its stored answer string stayed the same.
        /// </summary>
        private List<AnswerChangedData> UpdateConditionalQuestions(AnswerChangedData answerChangedData)
        {
            var answerChangedQuestionList = new List<AnswerChangedData>();

            // Children are loaded lazily on first use so the foreach below sees the full set.
            if (!answerChangedData.Question.ConditionalQuestions.IsLoaded) answerChangedData.Question.ConditionalQuestions.LoadItems();

            foreach (var childQuestion in answerChangedData.Question.ConditionalQuestions)
            {
                // Read before any insert or removal so the reported change carries the child's
                // earlier combined answer.
                var savedAnswer = GetAnswerOrAutomaticAnswerFromDb(childQuestion.MonitoringQuestionInternalId);

                var previousChildIsAvailable = childQuestion.GetIsAvailableBasedOnParentAnswer(answerChangedData.PreviousAnswerString);
                var newChildIsAvailable = childQuestion.GetIsAvailableBasedOnParentAnswer(answerChangedData.AnswerString);
                if (!previousChildIsAvailable && newChildIsAvailable)
                {
                    RemoveAnswerFromCache(childQuestion);
                    _historicalMonitoringAnswerStorageProxy.InsertAnswer(ProductInternalId, childQuestion);
                }
                else if (!newChildIsAvailable && previousChildIsAvailable)
                {
                    _historicalMonitoringAnswerStorageProxy.RemoveAnswer(ProductInternalId, childQuestion.MonitoringQuestionInternalId);
                    RemoveAnswerFromCache(childQuestion);
                }

                // Read after the insert or removal, giving the child's answer as it now stands in
                // storage.
                var newAnswer = GetAnswerOrAutomaticAnswerFromDb(childQuestion.MonitoringQuestionInternalId);

                if (previousChildIsAvailable != newChildIsAvailable)
                {
                    RaiseConditionalQuestionAvailabilityChanged(childQuestion, newChildIsAvailable);
                    answerChangedQuestionList.Add(new AnswerChangedData(childQuestion, savedAnswer, newAnswer));
                }
            }

            return answerChangedQuestionList;
        }

        /// <summary>
        /// Only numeric data types (Decimal, Integer, Facings, LinearSpace, Price) feed calculated
        /// questions; every other type returns an empty list. For each dependant the stored answer
        /// is read, recalculated by the proxy, its automatic cache entry dropped so later reads
        /// fetch the new value, and read again. String comparison is by value: saved "3" and new
        /// "3" adds nothing, while saved "3" and new "4" adds one change entry.
        /// </summary>
        private List<AnswerChangedData> RecalculateDependentQuestions(MonitoringQuestion question)
        {
            var answerChangedDataList = new List<AnswerChangedData>();

            if (question.DataType == MonitoringQuestionDataType.Decimal ||
                question.DataType == MonitoringQuestionDataType.Integer ||
                question.DataType == MonitoringQuestionDataType.Facings ||
                question.DataType == MonitoringQuestionDataType.LinearSpace ||
                question.DataType == MonitoringQuestionDataType.Price)
            {
                if (!question.CalculatedQuestions.IsLoaded)
                    question.CalculatedQuestions.LoadItems();

                foreach (var calculatedQuestion in question.CalculatedQuestions)
                {
                    var savedAnswer = GetAnswerOrAutomaticAnswerFromDb(calculatedQuestion.MonitoringQuestionInternalId);
                    _historicalMonitoringAnswerStorageProxy.RecalculateQuestion(ProductInternalId, calculatedQuestion);
                    ClearCacheAutomaticAnswer(calculatedQuestion);
                    var newAnswer = GetAnswerOrAutomaticAnswerFromDb(calculatedQuestion.MonitoringQuestionInternalId);

                    if (savedAnswer != newAnswer)
                    {
                        answerChangedDataList.Add(new AnswerChangedData(calculatedQuestion, savedAnswer, newAnswer));
                    }
                }
            }

            return answerChangedDataList;
        }

        /// <summary>
        /// Clears manual answers, automatic answers and colours but keeps cached user actions.
        /// </summary>
        protected void ClearCache()
        {
            _answers.Clear();
            _automaticAnswers.Clear();
            _colors.Clear();
        }

        /// <summary>
        /// Returns a single string from the proxy combining manual and automatic storage; the
        /// cascade uses it for its before-and-after snapshots.
        /// </summary>
        protected string GetAnswerOrAutomaticAnswerFromDb(int questionInternalId)
        {
            return _historicalMonitoringAnswerStorageProxy.GetAnswerOrAutomaticAnswerFromDb(ProductInternalId, questionInternalId);
        }

        #endregion

        #region Private

        /// <summary>
        /// Unlike ClearCacheAnswer, this drops all three caches for the question unconditionally;
        /// Remove on a missing key does nothing.
        /// </summary>
        internal void RemoveAnswerFromCache(MonitoringQuestion monitoringQuestion)
        {
            _answers.Remove(monitoringQuestion.MonitoringQuestionInternalId);
            _colors.Remove(monitoringQuestion.MonitoringQuestionInternalId);
            _automaticAnswers.Remove(monitoringQuestion.MonitoringQuestionInternalId);
        }

        /// <summary>
        /// Shared write path for every digital-merchandising setter. Static columns are rejected,
        /// and so is any write while the monitoring answer is not in edit mode. Additional-product
        /// subclasses are added first via Add. The earlier answer is read before the write so the
        /// cascade can compare old and new. The cascade runs only when no manual answer is stored,
        /// because a manual answer takes precedence in GetAnswer and the effective value therefore
        /// did not change.
        /// </summary>
        private void SetAnswerFromDigitalMerchanfisingInternal(MonitoringQuestion question, string answerString)
        {
            if (!question.Type.Equals(MonitoringQuestionType.Question))
                throw new InvalidOperationException("Can not set static column !");

            if (!_historicalMonitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
                throw new InvalidOperationException("Monitoring answer is not in edit mode.");

            if (this is EditableAdditionalMonitoringProduct edit)
                edit.Add();

            if (this is HistoricalAdditionalMonitoringProduct historical)
                historical.Add();

            var savedAnswer = GetAnswerOrAutomaticAnswerFromDb(question.MonitoringQuestionInternalId);
            _historicalMonitoringAnswerStorageProxy.UpdateAutomaticAnswer(ProductInternalId, question.MonitoringQuestionInternalId, answerString);
            if (string.IsNullOrEmpty(GetAnswerFromDb(question.MonitoringQuestionInternalId)))
                UpdateConditionalAndCalculatedQuestions(new AnswerChangedData(question, savedAnswer, answerString));
        }

        /// <summary>
        /// On a cache hit the stored object is cast to TAnswer, so reading one question id with two
        /// different answer types raises InvalidCastException. On a miss the question Type selects
        /// the source: a converted database string, a product-info value, a historical series or an
        /// action flag. Any other Type leaves default(TAnswer). The result, even null or default,
        /// is cached unless cacheAnswer is false.
        /// </summary>
        private TAnswer GetRawAnswer<TAnswer>(
            MonitoringQuestion monitoringQuestion,
            Func<string, TAnswer> stringToAnswerForQuestion, bool cacheAnswer = true)
        {
            var answer = default(TAnswer);

            if (_answers.ContainsKey(monitoringQuestion.MonitoringQuestionInternalId))
            {
                answer = (TAnswer)_answers[monitoringQuestion.MonitoringQuestionInternalId];
            }
            else
            {
                switch (monitoringQuestion.Type)
                {
                    case MonitoringQuestionType.Question:
                        var answerString = GetAnswerFromDb(monitoringQuestion.MonitoringQuestionInternalId);
                        answer = stringToAnswerForQuestion.Invoke(answerString);
                        break;
                    case MonitoringQuestionType.ProductInfo:
                        answer = (TAnswer)GetProductInfoValue(monitoringQuestion);
                        break;
                    case MonitoringQuestionType.HistoricalAnswerInfo:
                        answer = (TAnswer)GetHistoricalAnswerInfoValue(monitoringQuestion);
                        break;
                    case MonitoringQuestionType.Action:
                        answer = (TAnswer)GetMarkedActionColumnValue((ActionColumn)monitoringQuestion);
                        break;
                }

                if (cacheAnswer)
                {
                    AddAnswerToDictionary(monitoringQuestion.MonitoringQuestionInternalId, answer);
                }
            }

            return answer;
        }

        /// <summary>
        /// Only true questions read the automatic column; for any other Type the default value is
        /// cached, so later calls return it without touching storage.
        /// </summary>
        private TAnswer GetRawAutomaticAnswer<TAnswer>(
            MonitoringQuestion monitoringQuestion,
            Func<string, TAnswer> stringToAnswerForQuestion, bool cacheAnswer = true)
        {
            var answer = default(TAnswer);

            if (_automaticAnswers.ContainsKey(monitoringQuestion.MonitoringQuestionInternalId))
            {
                answer = (TAnswer)_automaticAnswers[monitoringQuestion.MonitoringQuestionInternalId];
            }
            else
            {
                if (monitoringQuestion.Type == MonitoringQuestionType.Question)
                {
                    var answerString = GetAutomaticAnswerFromDb(monitoringQuestion.MonitoringQuestionInternalId);
                    answer = stringToAnswerForQuestion.Invoke(answerString);
                }

                if (cacheAnswer)
                {
                    AddAutomaticAnswerToDictionary(monitoringQuestion.MonitoringQuestionInternalId, answer);
                }
            }

            return answer;
        }
        
        /// <summary>
        /// A colour-capable column yields a value and colour pair: the colour is cached and the
        /// value returned, and a null pair stores a null colour and returns null. Columns flagged
        /// with colour that do not implement the interface fall through to the data-type switch,
        /// which casts to the matching static column class and returns null for unlisted data
        /// types.
        /// </summary>
        private object GetProductInfoValue(MonitoringQuestion monitoringQuestion)
        {
            object value = null;
            if (monitoringQuestion.IsWithColor && monitoringQuestion is IStaticColumnWithColor staticColumnWithColor)
            {
                var valueWithColor = staticColumnWithColor.GetValueWithColor(this, _historicalMonitoringAnswerStorageProxy);
                AddColors(monitoringQuestion.MonitoringQuestionInternalId, valueWithColor?.Item2);
                value = valueWithColor?.Item1;
            }
            else
            {
                switch (monitoringQuestion.DataType)
                {
                    case MonitoringQuestionDataType.Date:
                        value = ((DateStaticColumn)monitoringQuestion).GetValue(this, _historicalMonitoringAnswerStorageProxy);
                        break;
                    case MonitoringQuestionDataType.Decimal:
                        value = ((DecimalStaticColumn)monitoringQuestion).GetValue(this, _historicalMonitoringAnswerStorageProxy);
                        break;
                    case MonitoringQuestionDataType.Integer:
                        value = ((IntegerStaticColumn)monitoringQuestion).GetValue(this, _historicalMonitoringAnswerStorageProxy);
                        break;
                    case MonitoringQuestionDataType.Logical:
                        value = ((LogicalStaticColumn)monitoringQuestion).GetValue(this, _historicalMonitoringAnswerStorageProxy);
                        break;
                    case MonitoringQuestionDataType.OneFromMany:
                        value = ((OneFromManyStaticColumn)monitoringQuestion).GetValue(this, _historicalMonitoringAnswerStorageProxy);
                        break;
                    case MonitoringQuestionDataType.Text:
                        value = ((TextStaticColumn)monitoringQuestion).GetValue(this, _historicalMonitoringAnswerStorageProxy);
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Adds or overwrites, so re-reading a coloured column replaces its earlier colour.
        /// </summary>
        private void AddColors(int questionInternalId, string color)
        {
            if (!_colors.ContainsKey(questionInternalId))
            {
                _colors.Add(questionInternalId, color);
                return;
            }

            _colors[questionInternalId] = color;
        }

        /// <summary>
        /// Eleven data types are dispatched to their historical question class, which builds the
        /// series from this product and the proxy; any other data type, linear space included,
        /// yields null.
        /// </summary>
        private object GetHistoricalAnswerInfoValue(MonitoringQuestion monitoringQuestion)
        {
            object value = null;
            switch (monitoringQuestion.DataType)
            {
                case MonitoringQuestionDataType.Date:
                    value = ((DateHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.Decimal:
                    value = ((DecimalHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.Integer:
                    value = ((IntegerHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.Logical:
                    value = ((LogicalHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.OneFromMany:
                    value = ((OneFromManyHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.Text:
                    value = ((TextHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.Facings:
                    value = ((FacingsHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.OutOfStock:
                    value = ((OutOfStockHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.Distribution:
                    value = ((DistributionHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.ShelfLevelCompliance:
                    value = ((ShelfLevelComplianceHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
                case MonitoringQuestionDataType.Price:
                    value = ((PriceHistoricalAnswerMonitoringQuestion)monitoringQuestion)
                        .GetValue(this, _historicalMonitoringAnswerStorageProxy);
                    break;
            }
            return value;
        }
                
        /// <summary>
        /// Returns the raw stored object for the action column; callers cast it, as GetMarkedAction
        /// does to bool.
        /// </summary>
        private object GetMarkedActionColumnValue(ActionColumn actionColumn)
        {
            return _historicalMonitoringAnswerStorageProxy.GetMarkedActionColumnValueFromDb(ProductInternalId, actionColumn.MonitoringQuestionInternalId);
        }

        /// <summary>
        /// Both database helpers scope the read to this product's internal id and return the stored
        /// string without caching it.
        /// </summary>
        private string GetAnswerFromDb(int questionInternalId)
        {
            return _historicalMonitoringAnswerStorageProxy.GetAnswerFromDb(ProductInternalId, questionInternalId);
        }

        private string GetAutomaticAnswerFromDb(int questionInternalId)
        {
            return _historicalMonitoringAnswerStorageProxy.GetAutomaticAnswerFromDb(ProductInternalId, questionInternalId);
        }

        #endregion

        /// <summary>
        /// Reads the assortment status from the proxy on every call, with no caching.
        /// </summary>
        public MonitoringProductAssortmentStatus GetProductAssortmentStatus()
        {
            return _historicalMonitoringAnswerStorageProxy.GetProductAssortmentStatus(ProductInternalId);
        }
    }
}
