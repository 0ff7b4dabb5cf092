/*
 * Loads the products of one editable monitoring answer, excluding combo products, as a sortable
 * and filterable collection keyed by product id, and writes one answer to a question for every
 * product in it at once. Each bulk write turns the typed answer into its string form and clears
 * cached answers in items already created. Then, inside a database transaction, it updates each
 * product, recalculates product figures, cascades into conditional and calculated questions, and
 * finally derives answers for mutual questions. Linear space and facings writes can also recompute
 * share of shelf for the categories, brands or codelist items the products reach. The storage
 * proxy used for all reads and writes is fetched from the answer in LoadItems, so a load must come
 * before Load and before any bulk write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Monitorings.Repository;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Keyed by product internal id; each item is built from its key by the Load override below, as
    /// an additional or an initial monitoring product.
    /// </summary>
    public class EditableMonitoringProductCollection : BusinessObjectCollection<int, EditableMonitoringProduct>
    {
        /// <summary>
        /// Returns the id of every category whose id path is a prefix of the product's primary
        /// category path; because LIKE path || '%' also matches the path itself, the primary
        /// category is always among the results.
        /// </summary>
        private const string GetCategoriesToUpdateSOS = @"
         select ProdCat.PRC_ID as CategoryId
         from ProdCat 
              join ProdCat as PrimaryCat
                   on PrimaryCat.PRC_IDPath like ProdCat.PRC_IDPath || '%'
              join Product
                   on Product.PRC_ID = PrimaryCat.PRC_ID
                      and Product.PRD_ID = @productId";

        /// <summary>
        /// Same prefix matching for the brand hierarchy: returns every node of a hierarchy with the
        /// brand int type whose path prefixes a node the product is assigned to in Prod2Hierarchy.
        /// Only assignments valid on the given date count; a null ValidFrom or ValidTill leaves
        /// that side open, and date() compares by day, ignoring the time of day.
        /// </summary>
        private const string GetBrandsToUpdateSOS = @"
         select HierarchyNode.HIN_ID as BrandId
         from HierarchyNode
              join Hierarchy
                   on Hierarchy.HIE_IntType = @brandHierarchyIntType
                      and HierarchyNode.HIE_ID = Hierarchy.HIE_ID
              join HierarchyNode as PrimaryNode
                   on PrimaryNode.HIN_IDPath like HierarchyNode.HIN_IDPath || '%'
                      and PrimaryNode.HIE_ID = HierarchyNode.HIE_ID
             join Prod2Hierarchy
                  on Prod2Hierarchy.HIE_ID = PrimaryNode.HIE_ID
                     and Prod2Hierarchy.HIN_ID = PrimaryNode.HIN_ID
                     and Prod2Hierarchy.PRD_ID = @productId
                     and (date(Prod2Hierarchy.P2H_VALIDFROM) <= date(@currentDateTime) or Prod2Hierarchy.P2H_VALIDFROM is Null) 
                     and (date(Prod2Hierarchy.P2H_VALIDTILL) >= date(@currentDateTime) or Prod2Hierarchy.P2H_VALIDTILL is Null)";

        /// <summary>
        /// %PRODUCT_CODELIST_FIELD% is replaced with a Product column name before execution. The
        /// query returns the key of every Codelist row with the given CL_ID, and returns no rows
        /// when the product's value in that column is null, because the join then matches nothing.
        /// </summary>
        private const string GetCodelistsToUpdateSOS = @"
         select Codelist.CL_Key as CodelistKey
         from Codelist 
              join Product
                   on Product.PRD_ID = @productId
                   and %PRODUCT_CODELIST_FIELD% not null
         where Codelist.CL_ID = @codelistInternalId";

        /// <summary>
        /// Owning answer: supplies flags, ids, customer and sales team for queries and sorting, and
        /// hands out the storage proxy.
        /// </summary>
        private readonly EditableMonitoringAnswer _editableMonitoringAnswer;
        /// <summary>
        /// Builds the data source and default condition and tells additional products from initial
        /// ones; a clone shares this same instance.
        /// </summary>
        private readonly MonitoringProductCollectionRepository _monitoringProductCollectionRepository;
        /// <summary>
        /// Not readonly: reassigned from the answer on every LoadItems call and read by Load, the
        /// bulk writes and answer lookups, so it stays null until the first load.
        /// </summary>
        private EditableMonitoringAnswerStorageProxy _editableMonitoringAnswerStorageProxy;

        /// <summary>
        /// Entry point used by the owning answer; it creates a new repository for this collection.
        /// </summary>
        internal EditableMonitoringProductCollection(EditableMonitoringAnswer editableMonitoringAnswer)
            : this(editableMonitoringAnswer, new MonitoringProductCollectionRepository())
        {
        }

        /// <summary>
        /// Base arguments: selects distinct product ids from the repository's data source for the
        /// answer's flags, excludes combo products, and binds guId to the answer's temporary id.
        /// </summary>
        private EditableMonitoringProductCollection(EditableMonitoringAnswer editableMonitoringAnswer, MonitoringProductCollectionRepository monitoringProductCollectionRepository)
            : base("distinct Product.PRD_ID", monitoringProductCollectionRepository.GetDataSource(editableMonitoringAnswer.Flags), @"
         and Product.PRD_ComboProduct = 0",
                                                                                                                                   new DbGuidParameter("guId", editableMonitoringAnswer.TemporaryAnswerInternalId))
        {
            _editableMonitoringAnswer = editableMonitoringAnswer;
            _monitoringProductCollectionRepository = monitoringProductCollectionRepository;

            IEnumerable<DbParameter> parameters;
            // The repository returns an optional extra condition and passes its parameters through
            // the out argument; an empty or null string means no condition is added.
            string defaultConditionStatement = _monitoringProductCollectionRepository.SetDefaultConditionStatement(editableMonitoringAnswer.Flags, out parameters, true);

            if (!string.IsNullOrEmpty(defaultConditionStatement))
            {
                AddDefaultCondition(defaultConditionStatement, parameters.ToArray());
            }

            // Registered here so that sorting SQL has its parameters even when only the
            // parameterless LoadItems is used; LoadItems with a sorting builder clears and re-adds
            // them.
            AddSortingParameters();
        }

        #region Public Methods

        /// <summary>
        /// Positional access through the base collection, in the order produced by the last load.
        /// </summary>
        public EditableMonitoringProduct GetMonitoringProductAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Looks an item up by product internal id, which is the collection key.
        /// </summary>
        public EditableMonitoringProduct GetMonitoringProduct(int productInternalId)
        {
            return GetObjectByInternalId(productInternalId);
        }

        /// <summary>
        /// Returns the item's position through the base collection.
        /// </summary>
        public int GetIndexOfMonitoringProduct(EditableMonitoringProduct editableMonitoringProduct)
        {
            return GetIndexOfItem(editableMonitoringProduct);
        }

        /// <summary>
        /// Hiding removes the item from the collection through the base DeleteItem;
        /// ShowMonitoringProduct puts it back.
        /// </summary>
        public void HideMonitoringProduct(EditableMonitoringProduct editableMonitoringProduct)
        {
            DeleteItem(editableMonitoringProduct);
        }

        /// <summary>
        /// Reinserts the item at the given position, keyed by its product id. To restore its
        /// earlier place, pass the index read with GetIndexOfMonitoringProduct before hiding.
        /// </summary>
        public void ShowMonitoringProduct(EditableMonitoringProduct editableMonitoringProduct, int index)
        {
            InsertItem(editableMonitoringProduct, index, editableMonitoringProduct.ProductInternalId);
        }

        /// <summary>
        /// Each SetBulkAnswer overload formats the typed value with the question's AnswerToString
        /// and hands the string to SetBulkAnswerInternal. That method checks edit mode and writes
        /// the answer to every product in the collection.
        /// </summary>
        public void SetBulkAnswer(DateMonitoringQuestion question, DateTime? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        /// <summary>
        /// Unlike the other overloads, this one rejects read-only decimal questions with
        /// InvalidOperationException before anything is written.
        /// </summary>
        public void SetBulkAnswer(DecimalMonitoringQuestion question, decimal? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            if (question.IsReadOnly)
                throw new InvalidOperationException(@"Decimal question is read only.");

            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        public void SetBulkAnswer(IntegerMonitoringQuestion question, int? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        public void SetBulkAnswer(LogicalMonitoringQuestion question, bool? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        /// <summary>
        /// The image answer string is passed through unchanged, without AnswerToString.
        /// </summary>
        public void SetBulkAnswer(ImageMonitoringQuestion question, string answer, int blobSize, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, answer, loadedProducts);
        }

        public void SetBulkAnswer(OneFromManyMonitoringQuestion question, OneFromManyMonitoringQuestionOption answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        public void SetBulkAnswer(TextMonitoringQuestion question, string answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        /// <summary>
        /// The answer is written first, so the share of shelf recalculation that follows works on
        /// the values just stored for every product.
        /// </summary>
        public void SetBulkAnswer(LinearSpaceMonitoringQuestion question, decimal? answer, int? hierarchyType, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);

            // hierarchyType is an int cast to MonitoringDefaultHierarchyType. Brand, category or
            // any codelist type triggers the matching share of shelf refresh; other values, or
            // null, skip it.
            if (hierarchyType.HasValue)
            {
                var monitoringDefaultHierarchyType = (MonitoringDefaultHierarchyType)hierarchyType.Value;

                if (monitoringDefaultHierarchyType == MonitoringDefaultHierarchyType.Brand)
                {
                    BulkUpdateBrandShareOfShelf();
                }
                else if (monitoringDefaultHierarchyType == MonitoringDefaultHierarchyType.Category)
                {
                    BulkUpdateCategoryShareOfShelf();
                }
                else if (monitoringDefaultHierarchyType.IsCodelist())
                {
                    BulkUpdateCodelistShareOfShelf(monitoringDefaultHierarchyType);
                }
            }
        }

        /// <summary>
        /// Same flow as the linear space overload, applied to facing counts; inside
        /// UpdateAnswerAllProducts each product is also recalculated from its facings.
        /// </summary>
        public void SetBulkAnswer(FacingsMonitoringQuestion question, int? answer, int? hierarchyType, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);

            if (hierarchyType.HasValue)
            {
                var monitoringDefaultHierarchyType = (MonitoringDefaultHierarchyType)hierarchyType.Value;

                if (monitoringDefaultHierarchyType == MonitoringDefaultHierarchyType.Brand)
                {
                    BulkUpdateBrandShareOfShelf();
                }
                else if (monitoringDefaultHierarchyType == MonitoringDefaultHierarchyType.Category)
                {
                    BulkUpdateCategoryShareOfShelf();
                }
                else if (monitoringDefaultHierarchyType.IsCodelist())
                {
                    BulkUpdateCodelistShareOfShelf(monitoringDefaultHierarchyType);
                }
            }
        }

        /// <summary>
        /// Out of stock answers also recalculate the product category inside
        /// UpdateAnswerAllProducts and may pass derived answers on to mutual questions.
        /// </summary>
        public void SetBulkAnswer(OutOfStockMonitoringQuestion question, bool? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        /// <summary>
        /// Distribution follows the same path as out of stock: category recalculation per product,
        /// then mutual questions.
        /// </summary>
        public void SetBulkAnswer(DistributionMonitoringQuestion question, bool? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        /// <summary>
        /// Shelf level compliance questions can carry mutual questions, which receive derived
        /// answers after this write.
        /// </summary>
        public void SetBulkAnswer(ShelfLevelComplianceMonitoringQuestion question, bool? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Price is one of the numeric types whose calculated questions are recalculated for each
        /// product after the write.
        /// </summary>
        public void SetBulkAnswer(PriceMonitoringQuestion question, decimal? answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            SetBulkAnswerInternal(question, question.AnswerToString(answer), loadedProducts);
        }
        /// <summary>
        /// Creates a new, unloaded collection for the same answer that shares the repository
        /// instance. Loaded items, sorting set by LoadItems and the storage proxy are not carried
        /// over, so the clone needs its own LoadItems call.
        /// </summary>
        public EditableMonitoringProductCollection Clone()
        {
            return new EditableMonitoringProductCollection(_editableMonitoringAnswer, _monitoringProductCollectionRepository);
        }

        /// <summary>
        /// Fetches the proxy first, so that Load has it when items are created from the results of
        /// this load.
        /// </summary>
        public IEnumerable<int> LoadItems(MonitoringProductCollectionFilterBuilder filterBuilder, MonitoringProductSortingBuilder sortingBuilder)
        {
            _editableMonitoringAnswerStorageProxy = _editableMonitoringAnswer.GetMonitoringEditableAnswerStorageProxy();
            // Filter parameters are bound to the same customer, sales team and answer that the
            // sorting builder uses.
            filterBuilder.SetParametersForFilter(_editableMonitoringAnswer.Customer, _editableMonitoringAnswer.MonitoringDefinition.SalesTeam, _editableMonitoringAnswer);

            if (sortingBuilder != null)
            {
                // Clearing also removes the default sorting parameters added in the constructor,
                // which is why AddSortingParameters runs again after the builder's own parameters
                // are added.
                ClearSortingParameter();

                foreach (DbParameter sortingParameter in sortingBuilder.GetDbParameters())
                {
                    AddSortingParameter(sortingParameter);
                }

                AddSortingParameters();
                // The builder supplies the join text, the order and a WITH statement, all built
                // for the same customer, sales team and answer.
                SetJoinConditionStatement(sortingBuilder.GetSortingJoinStatement(_editableMonitoringAnswer.Customer,
                    _editableMonitoringAnswer.MonitoringDefinition.SalesTeam, _editableMonitoringAnswer));
                SetItemsOrder(sortingBuilder.SortingDescriptions);
                SetWithStatement(sortingBuilder.GetWithStatement());
            }
            else
            {
                // Without a builder, any join or WITH left by an earlier sorted load is reset, and
                // products are ordered by name, ascending.
                SetJoinConditionStatement(string.Empty);
                SetItemsOrder(new SortingDescription("Product.PRD_Name", SortingDirection.Ascending));
                SetWithStatement(string.Empty);
            }

            // The base overload runs the query with the filter applied.
            return LoadItems(filterBuilder);
        }

        /// <summary>
        /// Unfiltered load: it also resets join, order and WITH to plain name ordering, so settings
        /// from a previous sorted load do not carry into this one.
        /// </summary>
        public override IEnumerable<int> LoadItems()
        {
            SetJoinConditionStatement(string.Empty);
            SetItemsOrder(new SortingDescription("Product.PRD_Name", SortingDirection.Ascending));
            SetWithStatement(string.Empty);

            // The proxy is refreshed before the base load so items created from this load use the
            // current one.
            _editableMonitoringAnswerStorageProxy = _editableMonitoringAnswer.GetMonitoringEditableAnswerStorageProxy();

            return base.LoadItems();
        }

        /// <summary>
        /// Asks the repository whether the product is an additional product for this temporary
        /// answer, also passing whether the monitoring definition has a stop-answer question. If it
        /// is, the additional product's state comes back through the out argument. Both kinds of
        /// item share the proxy from the last LoadItems.
        /// </summary>
        protected override EditableMonitoringProduct Load(int primaryKey)
        {
            EditableMonitoringProduct editableMonitoringProduct;

            AdditionalMonitoringProductState additionalMonitoringProductState;

            if (_monitoringProductCollectionRepository.IsAdditionalProduct(_editableMonitoringAnswer.Flags, _editableMonitoringAnswer.TemporaryAnswerInternalId, primaryKey, _editableMonitoringAnswer.MonitoringDefinition.StopAnswerQuestionInternalId.HasValue, out additionalMonitoringProductState))
            {
                // Create additional's item product
                editableMonitoringProduct = new EditableAdditionalMonitoringProduct(
                    primaryKey,
                    _editableMonitoringAnswerStorageProxy,
                    additionalMonitoringProductState);
            }
            else
            {
                // Create item product
                editableMonitoringProduct = new EditableInitialMonitoringProduct(primaryKey,
                                                                           _editableMonitoringAnswerStorageProxy);
            }
            return editableMonitoringProduct;
        }

        /// <summary>
        /// Preconditions: LoadItems has run so the proxy is set, and the answer is open for edit;
        /// otherwise it throws InvalidOperationException before anything changes. Caches are
        /// cleared before the database update so that created items do not keep old values for the
        /// question and its mutual questions.
        /// </summary>
        private void SetBulkAnswerInternal(MonitoringQuestion question, string answer, List<HistoricalMonitoringProduct> loadedProducts)
        {
            if (!_editableMonitoringAnswerStorageProxy.MonitoringAnswer.IsOpenEdit)
                throw new InvalidOperationException(@"Monitoring answer is not in edit mode.");

            ClearCacheAnswerInCreatedItems(question);
            UpdateAnswerAllProducts(question, answer, loadedProducts);
        }

        /// <summary>
        /// Clears cached answers of the source question and of each of its mutual questions, but
        /// only on items returned by GetLoadedItems; it writes nothing to the database.
        /// </summary>
        public void ClearCacheAnswerInCreatedItems(MonitoringQuestion sourceQuestion)
        {
            var updatedQuestions = new List<MonitoringQuestion> { sourceQuestion };
            updatedQuestions.AddRange(GetMutualQuestions(sourceQuestion));

            //get Item,which was created
            foreach (var item in GetLoadedItems())
            {
                foreach (var question in updatedQuestions)
                {
                    item.ClearCacheAnswer(question);
                }
            }
        }

        /// <summary>
        /// Only logical, distribution, out of stock and shelf level compliance questions have
        /// mutual questions; any other type returns an empty list. The dependency collection is
        /// loaded on first use.
        /// </summary>
        private IEnumerable<MonitoringQuestion> GetMutualQuestions(MonitoringQuestion monitoringQuestion)
        {
            var mutualQuestions = new List<MonitoringQuestion>();
            MonitoringQuestionDependencyCollection mutualQuestionCollection = null;

            switch (monitoringQuestion.DataType)
            {
                case MonitoringQuestionDataType.Logical:
                    mutualQuestionCollection = ((LogicalMonitoringQuestion)monitoringQuestion).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.Distribution:
                    mutualQuestionCollection = ((DistributionMonitoringQuestion)monitoringQuestion).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.OutOfStock:
                    mutualQuestionCollection = ((OutOfStockMonitoringQuestion)monitoringQuestion).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.ShelfLevelCompliance:
                    mutualQuestionCollection = ((ShelfLevelComplianceMonitoringQuestion)monitoringQuestion).MutualQuestions;
                    break;
            }

            if (mutualQuestionCollection != null)
            {
                if (!mutualQuestionCollection.IsLoaded)
                    mutualQuestionCollection.LoadItems();

                foreach (MonitoringQuestionDependency monitoringQuestionDependency in mutualQuestionCollection)
                {
                    mutualQuestions.Add(monitoringQuestionDependency.Question);
                }
            }

            return mutualQuestions;
        }

        /// <summary>
        /// Runs in one transaction over every product index up to Count, not only items already
        /// created. A question with no SuperId applies to all products; one that has a SuperId
        /// applies only where the proxy reports it available under its condition.
        /// isChangedMutualQuestionAllowed is false when this is called for a mutual question, so
        /// mutual answers never trigger further mutual updates.
        /// </summary>
        private void UpdateAnswerAllProducts(MonitoringQuestion question, string answerString, List<HistoricalMonitoringProduct> loadedProducts, bool isChangedMutualQuestionAllowed = true)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(delegate
            {
                for (int index = 0; index < Count; index++)
                {
                    int primaryKeyProduct = GetPrimaryKeyOfIndex(index);

                    if (!question.SuperId.HasValue || _editableMonitoringAnswerStorageProxy.GetQuestionIsAvailableForMonitoringProduct(question.MonitoringQuestionInternalId, question.Condition, primaryKeyProduct))
                    {
                        // The earlier value is read before the write, so conditional questions can
                        // compare their availability under the old and the new answer.
                        string previousAnswerString = GetAnswerOrAutomaticAnswerFromDb(primaryKeyProduct, question.MonitoringQuestionInternalId);

                        _editableMonitoringAnswerStorageProxy.UpdateAnswer(primaryKeyProduct, question.MonitoringQuestionInternalId, answerString, false, null);

                        // Type-specific follow-ups: facings recalculate the product, while out of
                        // stock and distribution recalculate its category.
                        switch (question.DataType)
                        {
                            case MonitoringQuestionDataType.Facings:
                                _editableMonitoringAnswerStorageProxy.UpdateRecalculateProduct(primaryKeyProduct, (FacingsMonitoringQuestion)question, false);
                                break;
                            case MonitoringQuestionDataType.OutOfStock:
                                _editableMonitoringAnswerStorageProxy.UpdateRecalculateProductCategory(primaryKeyProduct, (OutOfStockMonitoringQuestion)question);
                                break;
                            case MonitoringQuestionDataType.Distribution:
                                _editableMonitoringAnswerStorageProxy.UpdateRecalculateProductCategory(primaryKeyProduct, (DistributionMonitoringQuestion)question);
                                break;
                        }

                        // Read again after the write and recalculation rather than reusing
                        // answerString, because the stored or automatic value is what dependent
                        // questions are evaluated against.
                        string answer = GetAnswerOrAutomaticAnswerFromDb(primaryKeyProduct, question.MonitoringQuestionInternalId);

                        // loadedProducts may be null or may lack this product; the matching
                        // HistoricalMonitoringProduct is then null, and no in-memory cache is
                        // touched during the cascade.
                        UpdateConditionalAndCalculatedQuestions(primaryKeyProduct, new AnswerChangedData(question, previousAnswerString, answer),
                            loadedProducts == null ? null : loadedProducts.FirstOrDefault(x => x.ProductInternalId == primaryKeyProduct));
                    }
                }

                // Mutual questions are handled once, after every product has received the source
                // answer.
                if (isChangedMutualQuestionAllowed)
                {
                    UpdateMutualQuestions(question, answerString, loadedProducts);
                }
            }
                );
        }

        /// <summary>
        /// Depth-first cascade for one product. It gathers changes from conditional children, only
        /// when the question has children, and from calculated questions. It then recurses for each
        /// changed question, so a chain where A enables B and B feeds a calculated C is updated all
        /// the way. Recursion ends at a level that reports no changes.
        /// </summary>
        private void UpdateConditionalAndCalculatedQuestions(int primaryKeyProduct, AnswerChangedData answerChangedData, HistoricalMonitoringProduct loadedProduct)
        {
            var questionsAnswerChanged = new List<AnswerChangedData>();

            if (answerChangedData.Question.HasChildren)
            {
                List<AnswerChangedData> conditionalQuestionsAnswerChanged = UpdateConditionalQuestions(primaryKeyProduct, answerChangedData, loadedProduct);
                questionsAnswerChanged.AddRange(conditionalQuestionsAnswerChanged);
            }

            List<AnswerChangedData> calculateQuestionsAnswerChanged = RecalculateDependentQuestions(primaryKeyProduct, answerChangedData.Question, loadedProduct);
            questionsAnswerChanged.AddRange(calculateQuestionsAnswerChanged);

            foreach (AnswerChangedData questionAnswerChanged in questionsAnswerChanged)
            {
                UpdateConditionalAndCalculatedQuestions(primaryKeyProduct, questionAnswerChanged, loadedProduct);
            }
        }

        /// <summary>
        /// For each conditional child, evaluates availability under the parent's previous and new
        /// answer strings. An available child gets its answer inserted and an unavailable one
        /// removed, on every call. Only a change in availability is reported for further cascading.
        /// </summary>
        private List<AnswerChangedData> UpdateConditionalQuestions(int primaryKeyProduct, AnswerChangedData answerChangedData, HistoricalMonitoringProduct loadedProduct)
        {
            var questionsAnswerChanged = new List<AnswerChangedData>();

            if (!answerChangedData.Question.ConditionalQuestions.IsLoaded)
                answerChangedData.Question.ConditionalQuestions.LoadItems();

            foreach (MonitoringQuestion conditionalQuestion in answerChangedData.Question.ConditionalQuestions)
            {
                string previousAnswerString = GetAnswerOrAutomaticAnswerFromDb(primaryKeyProduct, conditionalQuestion.MonitoringQuestionInternalId);

                // Example: a child available before and after reports nothing, even though
                // InsertAnswer ran again for it.
                bool wasAvailable = conditionalQuestion.GetIsAvailableBasedOnParentAnswer(answerChangedData.PreviousAnswerString);
                bool isAvailable = conditionalQuestion.GetIsAvailableBasedOnParentAnswer(answerChangedData.AnswerString);

                if (isAvailable)
                {
                    _editableMonitoringAnswerStorageProxy.InsertAnswer(primaryKeyProduct, conditionalQuestion);
                }
                else
                {
                    _editableMonitoringAnswerStorageProxy.RemoveAnswer(primaryKeyProduct, conditionalQuestion.MonitoringQuestionInternalId);
                }

                string answer = GetAnswerOrAutomaticAnswerFromDb(primaryKeyProduct, conditionalQuestion.MonitoringQuestionInternalId);

                // A change in availability also updates the answer's bulk availability cache and,
                // when the product is loaded, clears its caches and raises the availability event.
                if (wasAvailable != isAvailable)
                {
                    _editableMonitoringAnswer.UpdateCachedBulkAnswerQuestionsAvailability(conditionalQuestion, isAvailable);

                    if (loadedProduct != null)
                    {
                        loadedProduct.RemoveAnswerFromCache(conditionalQuestion);
                        loadedProduct.ClearCacheAutomaticAnswer(conditionalQuestion);
                        loadedProduct.RaiseConditionalQuestionAvailabilityChanged(conditionalQuestion, isAvailable);
                    }

                    // The child's answer before and after the insert or removal lets its own
                    // children be evaluated the same way.
                    questionsAnswerChanged.Add(new AnswerChangedData(conditionalQuestion, previousAnswerString, answer));
                }
            }

            return questionsAnswerChanged;
        }

        /// <summary>
        /// Only decimal, integer, facings, linear space and price questions feed calculated
        /// questions; any other type returns an empty list.
        /// </summary>
        private List<AnswerChangedData> RecalculateDependentQuestions(int primaryKeyProduct, MonitoringQuestion question, HistoricalMonitoringProduct loadedProduct)
        {
            var questionsAnswerChanged = new List<AnswerChangedData>();

            if (question.DataType == MonitoringQuestionDataType.Decimal
                || question.DataType == MonitoringQuestionDataType.Integer
                || question.DataType == MonitoringQuestionDataType.Facings
                || question.DataType == MonitoringQuestionDataType.LinearSpace
                 || question.DataType == MonitoringQuestionDataType.Price
                )
            {
                if (!question.CalculatedQuestions.IsLoaded)
                    question.CalculatedQuestions.LoadItems();

                foreach (MonitoringQuestion calculatedQuestion in question.CalculatedQuestions)
                {
                    string previousAnswerString = GetAnswerOrAutomaticAnswerFromDb(primaryKeyProduct, calculatedQuestion.MonitoringQuestionInternalId);

                    _editableMonitoringAnswerStorageProxy.RecalculateQuestion(primaryKeyProduct, calculatedQuestion);

                    // The loaded product's automatic answer cache is cleared so it shows the
                    // recalculated value.
                    if (loadedProduct != null)
                        loadedProduct.ClearCacheAutomaticAnswer(calculatedQuestion);

                    string answer = GetAnswerOrAutomaticAnswerFromDb(primaryKeyProduct, calculatedQuestion.MonitoringQuestionInternalId);

                    // Reported only when the string value changed: for example, a recalculation
                    // that yields 12 again from 12 ends the cascade for that question.
                    if (previousAnswerString != answer)
                    {
                        questionsAnswerChanged.Add(new AnswerChangedData(calculatedQuestion, previousAnswerString, answer));
                    }
                }
            }

            return questionsAnswerChanged;
        }

        /// <summary>
        /// For each mutual dependency, parses the source answer string with the target question's
        /// StringToAnswer and maps it with GetMutualAnswer. The result is written to all products
        /// with mutual propagation turned off. Only the four boolean-like types are handled, on
        /// both sides; a mutual question of any other type is skipped.
        /// </summary>
        private void UpdateMutualQuestions(MonitoringQuestion question, string answerString, List<HistoricalMonitoringProduct> loadedProducts)
        {
            MonitoringQuestionDependencyCollection mutualQuestionCollection = null;

            switch (question.DataType)
            {
                case MonitoringQuestionDataType.Logical:
                    mutualQuestionCollection = ((LogicalMonitoringQuestion)question).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.OutOfStock:
                    mutualQuestionCollection = ((OutOfStockMonitoringQuestion)question).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.Distribution:
                    mutualQuestionCollection = ((DistributionMonitoringQuestion)question).MutualQuestions;
                    break;

                case MonitoringQuestionDataType.ShelfLevelCompliance:
                    mutualQuestionCollection = ((ShelfLevelComplianceMonitoringQuestion)question).MutualQuestions;
                    break;
            }

            if (mutualQuestionCollection != null)
            {
                if (!mutualQuestionCollection.IsLoaded)
                {
                    mutualQuestionCollection.LoadItems();
                }

                foreach (MonitoringQuestionDependency monitoringQuestionDependency in mutualQuestionCollection)
                {
                    switch (monitoringQuestionDependency.Question.DataType)
                    {
                        case MonitoringQuestionDataType.Logical:
                            LogicalMonitoringQuestion logicalMonitoringQuestion = (LogicalMonitoringQuestion)monitoringQuestionDependency.Question;
                            // Example: a source answer of true with an inverting definition gives
                            // false here, and false is written for every product.
                            string newAnswer = logicalMonitoringQuestion.AnswerToString(GetMutualAnswer(logicalMonitoringQuestion.StringToAnswer(answerString), monitoringQuestionDependency.DependencyDefinition));
                            UpdateAnswerAllProducts(monitoringQuestionDependency.Question, newAnswer, loadedProducts, false);
                            break;

                        case MonitoringQuestionDataType.OutOfStock:
                            OutOfStockMonitoringQuestion outOfStockMonitoringQuestion = (OutOfStockMonitoringQuestion)monitoringQuestionDependency.Question;
                            string newSOSAnswer = outOfStockMonitoringQuestion.AnswerToString(GetMutualAnswer(outOfStockMonitoringQuestion.StringToAnswer(answerString), monitoringQuestionDependency.DependencyDefinition));
                            UpdateAnswerAllProducts(monitoringQuestionDependency.Question, newSOSAnswer, loadedProducts, false);
                            break;

                        case MonitoringQuestionDataType.Distribution:
                            DistributionMonitoringQuestion distributionMonitoringQuestion = (DistributionMonitoringQuestion)monitoringQuestionDependency.Question;
                            string newDistributionAnswer = distributionMonitoringQuestion.AnswerToString(GetMutualAnswer(distributionMonitoringQuestion.StringToAnswer(answerString), monitoringQuestionDependency.DependencyDefinition));
                            UpdateAnswerAllProducts(monitoringQuestionDependency.Question, newDistributionAnswer, loadedProducts, false);
                            break;

                        case MonitoringQuestionDataType.ShelfLevelCompliance:
                            ShelfLevelComplianceMonitoringQuestion shelfLevelComplianceMonitoringQuestion = (ShelfLevelComplianceMonitoringQuestion)monitoringQuestionDependency.Question;
                            string newShelfLevelComplianceAnswer = shelfLevelComplianceMonitoringQuestion
                                .AnswerToString(GetMutualAnswer(shelfLevelComplianceMonitoringQuestion.StringToAnswer(answerString), monitoringQuestionDependency.DependencyDefinition));
                            UpdateAnswerAllProducts(monitoringQuestionDependency.Question, newShelfLevelComplianceAnswer, loadedProducts, false);
                            break;
                    }
                }
            }
        }

        private bool? GetMutualAnswer(bool? answer, MonitoringDependencyDefinition mutualQuestionDependencyDefinition)
        {
            bool? mutualAnswer = null;

            if (answer.HasValue)
            {
                // With SameAsSource, true stays true and false stays false; any other definition inverts
                // it. A null answer stays null, so clearing the source also clears the mutual
                // question.
                mutualAnswer = mutualQuestionDependencyDefinition == MonitoringDependencyDefinition.SameAsSource ? answer.Value : !answer.Value;
            }

            return mutualAnswer;
        }

        /// <summary>
        /// Now this only makes sense to be called for asortment rows with shares that are a category. (1-st bulk linearspace question)
        /// </summary>
        private void BulkUpdateCategoryShareOfShelf()
        {
            // Collects the distinct category ids reached by all products in the collection, then
            // recalculates share of shelf once per category. The HashSet means a category shared
            // by many products is recalculated only once. The queries and the recalculation run in
            // one transaction.
            var categoriesToUpdate = new HashSet<int>();
            Database database = DatabaseContext.Current.Database;

            database.ExecuteWithinTransaction(delegate
            {
                for (int index = 0; index < Count; index++)
                {
                    int productInternalId = GetPrimaryKeyOfIndex(index);

                    // Each product contributes its primary category and every category whose path
                    // is a prefix of that category's path.
                    using (DbDataReader reader = database.ExecuteQuery(GetCategoriesToUpdateSOS, true,
                                                    new DbIntParameter("productId", productInternalId)
                            ))
                        categoriesToUpdate.UnionWith(reader.Select(dbData => dbData.GetIntValue("CategoryId").Value));
                }

                foreach (int categoryInternalId in categoriesToUpdate)
                {
                    _editableMonitoringAnswerStorageProxy.UpdateRecalculateCategoryShareOfShelf(new ProductCategory(categoryInternalId), false);
                }
            }
            );
        }

        /// <summary>
        /// Now this only makes sense to be called for asortment rows with shares that are a brand.(1-st bulk linearspace question)
        /// </summary>
        private void BulkUpdateBrandShareOfShelf()
        {
            // Same pattern as for categories, applied to brand hierarchy nodes whose product
            // assignment is valid on the current date.
            var brandsToUpdate = new HashSet<int>();
            Database database = DatabaseContext.Current.Database;

            database.ExecuteWithinTransaction(delegate
            {
                for (int index = 0; index < Count; index++)
                {
                    int productInternalId = GetPrimaryKeyOfIndex(index);

                    // CurrentDateTime.Instance supplies the date used for the validity check; the
                    // query compares it by day only.
                    using (DbDataReader reader = database.ExecuteQuery(GetBrandsToUpdateSOS, true,
                                                    new DbIntParameter("productId", productInternalId),
                                                    new DbIntParameter("brandHierarchyIntType", ProductBrand.IntType),
                                                    new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())
                            ))
                        brandsToUpdate.UnionWith(reader.Select(dbData => dbData.GetIntValue("BrandId").Value));
                }

                foreach (int brandInternalId in brandsToUpdate)
                {
                    _editableMonitoringAnswerStorageProxy.UpdateRecalculateBrandShareOfShelf(new ProductBrand(brandInternalId), false);
                }
            }
            );
        }

        /// <summary>
        /// Now this only makes sense to be called for asortment rows with shares that are a codelist prod.(1-st bulk linearspace question)
        /// </summary>
        private void BulkUpdateCodelistShareOfShelf(MonitoringDefaultHierarchyType monitoringDefaultHierarchyType)
        {
            // Codelist variant: each item key found for any product is recalculated once, under
            // the codelist id derived from the hierarchy type.
            var codelistsToUpdate = new HashSet<int>();
            Database database = DatabaseContext.Current.Database;

            database.ExecuteWithinTransaction(delegate
            {
                // The codelist id depends only on the hierarchy type, so it is the same for every
                // product and is computed once, before the loop.
                int codelistInternalId = (int)monitoringDefaultHierarchyType.ToCodelistItemId();
                for (int index = 0; index < Count; index++)
                {
                    int productInternalId = GetPrimaryKeyOfIndex(index);
                    string productCodelistField = monitoringDefaultHierarchyType.ToProductCodelistColumn();

                    // The column name is written into the SQL text because a column cannot be a
                    // bind parameter; it comes from ToProductCodelistColumn on the hierarchy type.
                    string sql = GetCodelistsToUpdateSOS.Replace("%PRODUCT_CODELIST_FIELD%", productCodelistField);

                    using (DbDataReader reader = database.ExecuteQuery(sql, true,
                                                    new DbIntParameter("productId", productInternalId),
                                                    new DbIntParameter("codelistInternalId", codelistInternalId)
                            ))
                        codelistsToUpdate.UnionWith(reader.Select(dbData => dbData.GetIntValue("CodelistKey").Value));
                }

                foreach (int codelistItemInternalKey in codelistsToUpdate)
                {
                    _editableMonitoringAnswerStorageProxy.UpdateRecalculateCodelistShareOfShelf(new CodelistItem(codelistInternalId, codelistItemInternalKey));
                }
            }
            );
        }

        /// <summary>
        /// Registers the fixed set of named parameters that sorting SQL may reference. They are the
        /// sales team, customer, user, monitoring and campaign ids, the out of stock flag, the
        /// twelve product codelist ids, the current time, the assortment row status codelist, a
        /// hierarchy type and the answer's temporary id.
        /// </summary>
        private void AddSortingParameters()
        {
            AddSortingParameter(new DbIntParameter("@salesTeamIdForSorting",
                                            _editableMonitoringAnswer.MonitoringSalesTeamId));
            AddSortingParameter(new DbIntParameter("@customerIdForSorting",
                                            _editableMonitoringAnswer.Customer.CustomerInternalId));
            AddSortingParameter(new DbIntParameter("@userIdForSorting",
                                             _editableMonitoringAnswer.UserId));
            AddSortingParameter(new DbIntParameter("@monitoringIdForSorting",
                                            _editableMonitoringAnswer.MonitoringId));
            AddSortingParameter(new DbIntParameter("@campaignIdForSorting",
                                             _editableMonitoringAnswer.CampaignId));

            AddSortingParameter(new DbIntParameter("@productFlagForSorting", Product.FlagOutOfStock));

            AddSortingParameter(new DbIntParameter("@productCodelist1ForSorting", (int)CodelistItemId
                .ProductCodelist1));
            AddSortingParameter(new DbIntParameter("@productCodelist2ForSorting", (int)CodelistItemId
              .ProductCodelist2));
            AddSortingParameter(new DbIntParameter("@productCodelist3ForSorting", (int)CodelistItemId
              .ProductCodelist3));
            AddSortingParameter(new DbIntParameter("@productCodelist4ForSorting", (int)CodelistItemId
              .ProductCodelist4));
            AddSortingParameter(new DbIntParameter("@productCodelist5ForSorting", (int)CodelistItemId
              .ProductCodelist5));
            AddSortingParameter(new DbIntParameter("@productCodelist6ForSorting", (int)CodelistItemId
              .ProductCodelist6));
            AddSortingParameter(new DbIntParameter("@productCodelist7ForSorting", (int)CodelistItemId
               .ProductCodelist7));
            AddSortingParameter(new DbIntParameter("@productCodelist8ForSorting", (int)CodelistItemId
               .ProductCodelist8));
            AddSortingParameter(new DbIntParameter("@productCodelist9ForSorting", (int)CodelistItemId
               .ProductCodelist9));
            AddSortingParameter(new DbIntParameter("@productCodelist10ForSorting", (int)CodelistItemId
             .ProductCodelist10));
            AddSortingParameter(new DbIntParameter("@productCodelist11ForSorting", (int)CodelistItemId
             .ProductCodelist11));
            AddSortingParameter(new DbIntParameter("@productCodelist12ForSorting", (int)CodelistItemId
             .ProductCodelist12));
            AddSortingParameter(new DbDateTimeParameter("@currentDateTimeSorting",
                                              CurrentDateTime.Instance.Get()));
            AddSortingParameter(new DbIntParameter("@assortmentRowStatus", (int)CodelistItemId.AssortmentRowStatus));
            // hierarchyIntType follows the configured assortment mode: brand mode uses the brand
            // hierarchy type, assortment product hierarchy mode uses the assortment category type,
            // and any other mode binds null.
            bool isAssortmentProductHierarchyMode = Configuration.AssortmentMode == AssortmentMode.AssortmentProductHierarchy;
            bool isBrandHierarchyMode = Configuration.AssortmentMode == AssortmentMode.BrandHierarchy;
            int? hierarchyIntType = null;
            if (isBrandHierarchyMode)
            {
                hierarchyIntType = ProductBrand.IntType;
            }
            else if (isAssortmentProductHierarchyMode)
            {
                hierarchyIntType = AssortmentProductCategory.IntType;
            }
            AddSortingParameter(new DbIntParameter("@hierarchyIntType", hierarchyIntType));
            AddSortingParameter(new DbGuidParameter("@monitoringAnswerTemporaryId", _editableMonitoringAnswer.TemporaryAnswerInternalId));
        }
        /// <summary>
        /// Reads from storage through the proxy, so it needs a prior LoadItems; every before and
        /// after comparison in the cascade uses these strings.
        /// </summary>
        private string GetAnswerOrAutomaticAnswerFromDb(int productInternalKey, int questionInternalId)
        {
            return _editableMonitoringAnswerStorageProxy.GetAnswerOrAutomaticAnswerFromDb(productInternalKey, questionInternalId);
        }
        #endregion
    }
}
