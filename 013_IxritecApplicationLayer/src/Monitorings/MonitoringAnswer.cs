/*
 * Wraps a business-layer monitoring answer and its monitoring definition for the application
 * layer. It loads the questions, category questions, additional columns and product sortings that
 * a view of that answer needs on first use, then caches them. Business-layer work on customers,
 * tasks, print templates and question availability runs inside CustomTaskScheduler.Schedule and is
 * awaited, and results come back through captured locals. Sorting state is kept in
 * ProductSortingBuilder, which every Set*Sorting method replaces with a fresh builder, and in the
 * current product sorting, which SortingByProductField records. The enum-based sorting overloads
 * match against the cached available sortings, so GetAvailableSortingsAsync must run first or they
 * fall back to product name ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Configurations.ProductListItem;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
using Ixritec.ApplicationLayer.Monitorings.Questions.ActionColumns;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Dir;
using Task = System.Threading.Tasks.Task;
using ActionColumn = Ixritec.BusinessLayer.Monitorings.ActionColumn;
using MonitoringPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.MonitoringPrintTemplate;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
using DateMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DateMonitoringQuestion;
using LogicalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LogicalMonitoringQuestion;
using IntegerMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.IntegerMonitoringQuestion;
using DecimalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DecimalMonitoringQuestion;
using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;
using DistributionMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DistributionMonitoringQuestion;
using ShelfLevelComplianceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.ShelfLevelComplianceMonitoringQuestion;
using PriceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.PriceMonitoringQuestion;
using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;
using LinearSpaceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LinearSpaceMonitoringQuestion;
using PrintTemplate = Ixritec.BusinessLayer.PrintTemplates.PrintTemplate;
using ShareOfShelfMonitoringCategoryQuestion = Ixritec.ApplicationLayer.Monitorings.CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion;
using TaskSorting = Ixritec.BusinessLayer.Tasks.TaskSorting;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// Derived types decide read-only state, customer lookup, printing, target exception counts and
    /// product list configuration. This base class holds the shared caching and sorting logic that
    /// builds on those abstract members.
    /// </summary>
    public abstract class MonitoringAnswer
    {
        /// <summary>
        /// Business-layer answer that all lookups, availability checks and custom sorting are made
        /// against. It is cast to the historical or the editable answer type depending on its
        /// IsReadOnly flag.
        /// </summary>
        private readonly IMonitoringAnswer _monitoringAnswer;
        /// <summary>
        /// Source of the customer and of every question and column collection this class caches.
        /// </summary>
        private readonly MonitoringDefinition _monitoringDefinition;

        /// <summary>
        /// Last product sorting applied through SortingByProductField or picked by
        /// SetCurrentSortingAsync. It is null until one of those runs.
        /// </summary>
        private IMonitoringProductSorting? _currentSorting;
        /// <summary>
        /// Questions cached by GetQuestionsAsync. Like the other nullable collection fields below,
        /// it is filled on first request and reused after that.
        /// </summary>
        private CollectionPresenter<MonitoringQuestion>? _questions;

        private CollectionPresenter<AdditionalColumn>? _independentAdditionalColumnColumns;
        private CollectionPresenter<MonitoringQuestion>? _questionsWithStaticColumns;
        private CollectionPresenter<CategoryQuestions.MonitoringCategoryQuestion>? _categoryQuestions;
        /// <summary>
        /// Static column assignment loaded once by QuestionAdditionalColumnsInternalAsync and
        /// reused for every question asked about later.
        /// </summary>
        private MonitoringStaticColumnAssignment? _monitoringStaticColumnAssignment;
        /// <summary>
        /// Sortings loaded by GetAvailableSortingsAsync. While this is null, the enum overloads of
        /// the sorting setters cannot match a sorting and use their built-in fallback.
        /// </summary>
        private List<IMonitoringProductSorting>? _availableSortings;

        public abstract bool IsReadOnly { get; }

        protected abstract BusinessLayer.Customers.Customer GetBlCustomer();
        public abstract Task<DigitalProcessStatus> GetDigitalProcessStatusAsync();
        public abstract Task<MonitoringConfigurationAndCustomizationError> GetConfigurationAndCustomizationErrorAsync();
        public abstract Task<Infrastructure.Printing.PrintFile> PrintAsync(MonitoringPrintTemplate printTemplate, Infrastructure.Printing.PrintEngineExportType printEngineExportType);
        public abstract Task<int> GetTargetExceptionCountAsync(DistributionMonitoringQuestion question);
        public abstract Task<int> GetTargetExceptionCountAsync(OutOfStockMonitoringQuestion question);
        public abstract Task<int> GetTargetExceptionCountAsync(FacingsMonitoringQuestion question);
        public abstract Task<int> GetTargetExceptionCountAsync(ShareOfShelfMonitoringCategoryQuestion question);
        public abstract Task<MonitoringResultSceneType> GetMonitoringResultSceneTypeAsync();
        
        internal abstract Task<ProductListConfiguration> GetProductListConfigurationAsync();

        public abstract Task ReloadDigitalDataAsync();

        /// <summary>
        /// Stores both objects unchanged. Nothing is loaded here; every collection is fetched on
        /// first request.
        /// </summary>
        internal MonitoringAnswer(IMonitoringAnswer monitoringAnswer, MonitoringDefinition monitoringDefinition)
        {
            _monitoringAnswer = monitoringAnswer;
            _monitoringDefinition = monitoringDefinition;
        }

        /// <summary>
        /// Builder that holds the active product and question sort order. Every sorting setter
        /// swaps in a newly built instance rather than adding to the existing one.
        /// </summary>
        protected MonitoringProductSortingBuilder? ProductSortingBuilder { get; set; }

        public IMonitoringAnswer BlMonitoringAnswer => _monitoringAnswer;

        /// <summary>
        /// A read-only answer is cast to HistoricalMonitoringAnswer and any other to
        /// EditableMonitoringAnswer. The id can be null, and callers such as
        /// MarkMonitoringDirProgressAsSeen check for that before use.
        /// </summary>
        public int? MonitoringAnswerInternalId => _monitoringAnswer.IsReadOnly
                                                        ? ((BusinessLayer.Monitorings.HistoricalMonitoringAnswer)_monitoringAnswer).MonitoringAnswerInternalId
                                                        : ((BusinessLayer.Monitorings.EditableMonitoringAnswer)_monitoringAnswer).MonitoringAnswerInternalId;

        /// <summary>
        /// A new presenter is built around the definition's customer on every read, so two reads do
        /// not return the same instance.
        /// </summary>
        public Customer Customer => new Customer(_monitoringDefinition.Customer);

        public MonitoringDefinition MonitoringDefinition => _monitoringDefinition;

        /// <summary>
        /// Returns the cached current sorting if there is one. Otherwise it adopts the first
        /// available sorting, and First throws if that list is empty.
        /// </summary>
        protected async Task<IMonitoringProductSorting> SetCurrentSortingAsync()
        {
            if (_currentSorting != null)
            {
                return _currentSorting;
            }

            IMonitoringProductSorting sorting = (await GetAvailableSortingsAsync()).First();

            _currentSorting = sorting;

            // If a builder already exists, for example one set by SetQuestionColumnSorting, it is
            // kept, and only the current sorting is recorded. Without a builder, SetProductSorting
            // builds one and records the same sorting again through SortingByProductField.
            if (ProductSortingBuilder == null)
                SetProductSorting(sorting);

            return sorting;
        }

        /// <summary>
        /// Clears the stored progress for this answer, but only after both a start and an end have
        /// been recorded and the answer has an internal id. While the process is unfinished, the
        /// entry is left in place.
        /// </summary>
        public void MarkMonitoringDirProgressAsSeen()
        {
            if (DigitalProcessStart == null || DigitalProcessEnd == null)
                return;

            if (MonitoringAnswerInternalId == null)
                return;

            DigitalProcessDuration.Instance.Discard(MonitoringAnswerInternalId.Value);
        }

        /// <summary>
        /// Passes false, so each historical answer info column yields one static column for its
        /// position rather than a column for every historical answer.
        /// </summary>
        public async Task<CollectionPresenter<AdditionalColumn>> GetQuestionAdditionalColumnsAsync(MonitoringQuestion monitoringQuestion)
        {
            return await QuestionAdditionalColumnsInternalAsync(monitoringQuestion, false);
        }
        
        /// <summary>
        /// Passes true, so each historical answer info column expands into all columns built from
        /// its historical answers.
        /// </summary>
        public async Task<CollectionPresenter<AdditionalColumn>> GetQuestionAllAdditionalColumnsAsync(MonitoringQuestion monitoringQuestion)
        {
            return await QuestionAdditionalColumnsInternalAsync(monitoringQuestion, true);
        }

        /// <summary>
        /// Runs the abstract GetBlCustomer through the scheduler and returns null when it yields no
        /// customer, instead of wrapping one.
        /// </summary>
        public async Task<Customer?> GetCustomerAsync()
        {
            Customer? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Customers.Customer? blCustomer = GetBlCustomer();


                if (blCustomer != null)
                    result = new Customer(blCustomer);
            });

            return result;
        }

        /// <summary>
        /// Loads the definition's static column assignment on the first call only. It then builds
        /// presenter columns for the business-layer columns assigned to the given question.
        /// </summary>
        private async Task<CollectionPresenter<AdditionalColumn>> QuestionAdditionalColumnsInternalAsync(MonitoringQuestion monitoringQuestion, bool allHistoricalAnswerColumns)
        {
            if (_monitoringStaticColumnAssignment == null)
                _monitoringStaticColumnAssignment = await MonitoringDefinition.GetAdditionalColumsAsync();

            return new CollectionPresenter<AdditionalColumn>(await CreateStaticColumns(_monitoringStaticColumnAssignment.GetAssignedStaticColumns(monitoringQuestion.BlMonitoringQuestion), allHistoricalAnswerColumns));
        }

        /// <summary>
        /// Turns business-layer static columns into presenter columns, one scheduled step per
        /// column, in list order. Columns whose type is not product info, historical answer info or
        /// action are skipped.
        /// </summary>
        private async Task<List<AdditionalColumn>> CreateStaticColumns(List<BusinessLayer.Monitorings.MonitoringQuestion> columns, bool allHistoricalAnswerColumns)
        {
            var result = new List<AdditionalColumn>();
            // Read once before the loop so that every product info column shares the same decimal
            // place setting.
            var numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();

            for (var c = 0; c < columns.Count; c++)
            {
                var question = columns[c];

                // The closure captures the loop variable c itself. Awaiting each scheduled step
                // before c is incremented keeps the index it reads equal to this column's
                // position.
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (question.Type == BusinessLayer.Monitorings.MonitoringQuestionType.ProductInfo)
                        result.Add(StaticColumn.CreateProductInfoStaticColumn(question, numberOfDecimalPlaces));
                    else if (question.Type == BusinessLayer.Monitorings.MonitoringQuestionType.HistoricalAnswerInfo)
                    {
                        // With allHistoricalAnswerColumns false, c is passed as the column's
                        // index. For example, a historical column at position 2 in the assigned
                        // list gets index 2, which the historical branch of
                        // SortingByMonitoringQuestion passes on.
                        if (allHistoricalAnswerColumns)
                            result.AddRange(StaticColumn.CreateStaticColumnsFromHistoricalAnswers(question));
                        else
                            result.Add(StaticColumn.CreateHistoricalAnswerInfoStaticColumn(question, c));
                    }
                    else if (question.Type == BusinessLayer.Monitorings.MonitoringQuestionType.Action)
                    {
                        var blAction = (ActionColumn)question;

                        // In preview mode, the two complete-monitoring action types are left out
                        // and all other actions are kept. Outside preview mode, every action
                        // column is added.
                        if (!MonitoringDefinition.PreviewMode || (blAction.ActionType != BusinessLayer.Monitorings.ActionColumnType.CompleteMonitoring
                                                                  && blAction.ActionType != BusinessLayer.Monitorings.ActionColumnType.CompleteMonitoringWithoutConfirmation))
                        {
                            result.Add(Questions.ActionColumns.ActionColumn.CreateActionColumn(blAction));
                        }
                    }
                });
            }

            return result;
        }
        /// <summary>
        /// Both values are looked up in the shared DigitalProcessDuration instance under this
        /// answer's internal id, which may be null.
        /// </summary>
        internal DateTime? DigitalProcessStart => DigitalProcessDuration.Instance.GetStart(MonitoringAnswerInternalId);
        internal DateTime? DigitalProcessEnd => DigitalProcessDuration.Instance.GetEnd(MonitoringAnswerInternalId);

        public async Task<IMonitoringProductSorting> GetCurrentSortingAsync() => await SetCurrentSortingAsync();

        /// <summary>
        /// Loads the sortings once and caches the list. Later calls return the same list without
        /// touching the configuration again.
        /// </summary>
        public async Task<IEnumerable<IMonitoringProductSorting>> GetAvailableSortingsAsync()
        {
            if (_availableSortings == null)
            {
                // The result of this call is discarded. It is awaited before the product list
                // configuration is requested.
                await GetConfigurationAndCustomizationErrorAsync();
                // GetBlCustomer is passed as a method group, so the configuration can call it when
                // it needs the customer rather than receiving a customer object.
                _availableSortings = await (await GetProductListConfigurationAsync()).GetAvailableProductSortingsAsync(GetBlCustomer, _monitoringAnswer);
            }

            return _availableSortings;
        }
        

        /// <summary>
        /// Finds the newest standard task with an editable task log that is linked to this answer,
        /// and wraps it as an existing linked task. It returns null when no task matches.
        /// </summary>
        public virtual async Task<TaskLinkedToMonitoring?> GetSourceTaskAsync()
        {
            TaskLinkedToMonitoring? task = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Customers.Customer? blCustomer = GetBlCustomer();
                TaskCollection tasks = blCustomer.GetAllTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var taskFilter = new TaskCollectionFilterBuilder();
                taskFilter.FilterOnlyStandardTasks();
                taskFilter.FilterOnlyWithEditableTaskLog();
                taskFilter.FilterOnlyTaskLinkedToSpecificMonitoring(_monitoringAnswer);

                // Sorts newest creation date first, then by highest task number and highest line
                // item id. The First call below therefore takes the most recent match, with ties
                // broken by those numbers.
                tasks.LoadItems(taskFilter, TaskSorting.CreationDateDescending, TaskSorting.TaskNumberDescending, TaskSorting.TaskLineItemIdDescending);

                if (tasks.Count > 0)
                {
                    BusinessLayer.Tasks.Task blTask = tasks.First();
                    EditableTaskLog blTaskLog = blTask.GetEditableTaskLog();

                    // IsNew is set to false because the task already exists in the business layer.
                    task = new TaskLinkedToMonitoring(blTask, blTaskLog, new Customer(blCustomer), null, null, null, null) { IsNew = false };
                }
            });

            return task;
        }

        /// <summary>
        /// Returns null when the uploader reports no photo status for this answer's internal id.
        /// </summary>
        public async Task<DigitalProcessUploadPhotos?> GetDigitalProcessUploadPhotosAsync()
        {
            DigitalProcessUploadPhotos? retVal = null;

            DirMetaDataPhotosStatus? status = (await ApplicationSessionContext.Instance.DirUploader.GetDirMetaDataPhotosStatuesAsync()).FirstOrDefault(x => x.MonitoringAnsId == MonitoringAnswerInternalId);
            
            if (status != null)
            {
                // The third value is TotalPhotos when UploadPhotos is 0, and TotalPhotos -
                // UploadPhotos + 1 otherwise. For example, total 10 with 3 uploaded gives 8, total
                // 10 with 0 uploaded gives 10, and total 10 with 10 uploaded gives 1.
                retVal = new DigitalProcessUploadPhotos(status.MonitoringAnsId, status.TotalPhotos, status.UploadPhotos == 0 ? status.TotalPhotos : (status.TotalPhotos - status.UploadPhotos + 1));
            }
            
            return retVal;
        }

        /// <summary>
        /// The ??= caches the first non-null result. A null result is fetched again on the next
        /// call, and two overlapping first calls each fetch before either stores its result. The
        /// same holds for the three getters below.
        /// </summary>
        public async Task<CollectionPresenter<CategoryQuestions.MonitoringCategoryQuestion>> GetCategoryQuestionsAsync()
        {
            return _categoryQuestions ??= await _monitoringDefinition.GetCategoryQuestionsAsync();;
        }

        public async Task<CollectionPresenter<MonitoringQuestion>> GetQuestionsAsync()
        {
            return _questions ??= await _monitoringDefinition.GetQuestionsAsync();
        }

        public async Task<CollectionPresenter<MonitoringQuestion>> GetQuestionsWithAdditionalColumnsAsync()
        {
            return _questionsWithStaticColumns ??= await _monitoringDefinition.GetQuestionsWithAdditionalColumnsAsync();
        }

        public async Task<CollectionPresenter<AdditionalColumn>> GetIndependantAdditionalColumnsAsync()
        {
            return _independentAdditionalColumnColumns ??= await _monitoringDefinition.GetIndependantAdditionalColumnsAsync();
        }

        /// <summary>
        /// Not cached: templates are reloaded on every call, filtered to monitoring templates in
        /// the formats the session supports.
        /// </summary>
        public async Task<CollectionPresenter<MonitoringPrintTemplate>> GetAvailablePrintTemplates()
        {
            var printtemplates = new List<MonitoringPrintTemplate>();
            var filter = new PrintTemplateCollectionFilterBuilder();
            filter.FilterMonitoringPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                var printtemplateCollection = new PrintTemplateCollection();
                printtemplateCollection.LoadItems(filter);

                foreach (PrintTemplate printTemplate in printtemplateCollection)
                {
                    // The cast relies on the filter above having limited the collection to
                    // monitoring print templates.
                    printtemplates.Add(new MonitoringPrintTemplate((BusinessLayer.PrintTemplates.MonitoringPrintTemplate)printTemplate));
                }
            });

            return new CollectionPresenter<MonitoringPrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Maps each question's UniqueIdentifier to whether it applies to the product.
        /// Dictionary.Add throws if two questions share an identifier.
        /// </summary>
        public async Task<Dictionary<string, bool>> GetAvailableQuestionsForMonitoringProductAsync(List<MonitoringQuestion> questions, HistoricalMonitoringProduct product)
        {
            var result = new Dictionary<string, bool>();

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var question in questions)
                {
                    var isAvailable = _monitoringAnswer.GetQuestionIsAvailableForMonitoringProduct(question.BlMonitoringQuestion, product.MonitoringProduct);
                    result.Add(question.UniqueIdentifier, isAvailable);
                }
            });

            return result;
        }

        /// <summary>
        /// When products is null, null is passed on through the null-conditional Select, and the
        /// business layer decides what that means. The returned list comes straight from the
        /// business layer.
        /// </summary>
        public async Task<List<int>?> GetQuestionIsAvailableForMonitoringProductsAsync(MonitoringQuestion question, List<HistoricalMonitoringProduct>? products = null)
        {
            List<int>? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = _monitoringAnswer.GetQuestionIsAvailableForMonitoringProducts(question.BlMonitoringQuestion, products?.Select(x => x.BlProduct).ToList());
            });

            return result;
        }

        /// <summary>
        /// Single-product check. Unlike the dictionary version above, this one passes
        /// product.BlProduct.
        /// </summary>
        public async Task<bool> GetQuestionIsAvailableForMonitoringProductAsync(MonitoringQuestion question, HistoricalMonitoringProduct product)
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = _monitoringAnswer.GetQuestionIsAvailableForMonitoringProduct(question.BlMonitoringQuestion, product.BlProduct);
            });

            return result;
        }

        /// <summary>
        /// Builds a new builder with the question column as the primary sort key when one is given,
        /// then the product field keys. The previous builder is discarded.
        /// </summary>
        public void SetProductAndQuestionColumnSorting(IMonitoringProductSorting productSorting, MonitoringQuestionSorting? questionSorting)
        {
            MonitoringProductSortingBuilder sorting = new MonitoringProductSortingBuilder();

            if (questionSorting != null)
                SortingByMonitoringQuestion(questionSorting, sorting);

            SortingByProductField(productSorting, sorting);

            ProductSortingBuilder = sorting;
        }

        /// <summary>
        /// Resolves the enum against the cached available sortings. If those are not loaded yet, or
        /// the value is not among them, it uses a built-in product name ascending sorting with 1 as
        /// its first argument.
        /// </summary>
        public void SetProductAndQuestionColumnSorting(MonitoringProductSorting productSorting, MonitoringQuestionSorting? questionSorting)
        {
            MonitoringProductSortingBuilder sorting = new MonitoringProductSortingBuilder();

            if (questionSorting != null)
                SortingByMonitoringQuestion(questionSorting, sorting);

            IMonitoringProductSorting? productSortingType = _availableSortings?.FirstOrDefault(x => x.SortingType == productSorting);
            SortingByProductField(productSortingType ?? new BuiltInMonitoringProductSorting(1, MonitoringProductSorting.ProductNameAscending), sorting);

            ProductSortingBuilder = sorting;
        }

        /// <summary>
        /// Replaces any question column sorting with the product field sorting alone, and records
        /// productSorting as current.
        /// </summary>
        public void SetProductSorting(IMonitoringProductSorting productSorting)
        {
            MonitoringProductSortingBuilder sorting = new MonitoringProductSortingBuilder();

            SortingByProductField(productSorting, sorting);

            ProductSortingBuilder = sorting;
        }

        /// <summary>
        /// Uses the same lookup and fallback as the enum overload of
        /// SetProductAndQuestionColumnSorting, but without a question key.
        /// </summary>
        public void SetProductSorting(MonitoringProductSorting productSorting)
        {
            MonitoringProductSortingBuilder sorting = new MonitoringProductSortingBuilder();
            IMonitoringProductSorting? productSortingType = _availableSortings?.FirstOrDefault(x => x.SortingType == productSorting);
            SortingByProductField(productSortingType ?? new BuiltInMonitoringProductSorting(1, MonitoringProductSorting.ProductNameAscending), sorting);

            ProductSortingBuilder = sorting;
        }

        /// <summary>
        /// The new builder holds only the question key, so any product field keys are dropped. The
        /// current sorting is not changed, because SortingByProductField is not called.
        /// </summary>
        public void SetQuestionColumnSorting(MonitoringQuestionSorting questionSorting)
        {
            MonitoringProductSortingBuilder sorting = new MonitoringProductSortingBuilder();

            if (questionSorting != null)
                SortingByMonitoringQuestion(questionSorting, sorting);

            ProductSortingBuilder = sorting;
        }

        /// <summary>
        /// Two answers are equal when both have internal ids and the ids match. When neither has an
        /// id, they are equal only if they are the same instance. When only one has an id, they are
        /// not equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var result = false;

            if (obj is MonitoringAnswer answer)
            {
                var internalIds = GetInternalId(_monitoringAnswer);
                var answerInternalIds = GetInternalId(answer.BlMonitoringAnswer);

                if (internalIds.HasValue && answerInternalIds.HasValue)
                {
                    result = internalIds.Value == answerInternalIds.Value;
                }
                else if (!internalIds.HasValue && !answerInternalIds.HasValue)
                {
                    result = ReferenceEquals(this, answer);
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches the product list configuration on every call and asks it for the item
        /// configuration. Nothing is cached here.
        /// </summary>
        public async Task<MonitoringProductListItemConfiguration> GetProductListItemConfigurationAsync() => await (await GetProductListConfigurationAsync()).GetProductListItemConfigurationAsync();

        /// <summary>
        /// Uses the same read-only versus editable cast as MonitoringAnswerInternalId, but works on
        /// any answer passed in so Equals can compare two answers.
        /// </summary>
        private int? GetInternalId(IMonitoringAnswer monitoringAnswer)
        {
            return monitoringAnswer.IsReadOnly
                ? ((BusinessLayer.Monitorings.HistoricalMonitoringAnswer)monitoringAnswer).MonitoringAnswerInternalId
                : ((BusinessLayer.Monitorings.EditableMonitoringAnswer)monitoringAnswer).MonitoringAnswerInternalId;
        }

        /// <summary>
        /// Adds the builder keys for the chosen product sorting. Every case except id and name adds
        /// product name ascending as a secondary key to order ties. An unlisted sorting type adds
        /// no keys but is still recorded as current.
        /// </summary>
        private void SortingByProductField(IMonitoringProductSorting productSorting, MonitoringProductSortingBuilder sorting)
        {
            switch (productSorting.SortingType)
            {
                case MonitoringProductSorting.ProductIdAscending :
                    sorting.AddSortingByProductId(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductIdDescending :
                    sorting.AddSortingByProductId(BusinessLayer.Infrastructure.SortingDirection.Descending);
                    break;

                case MonitoringProductSorting.ProductNameAscending :
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductNameDescending :
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Descending);
                    break;

                case MonitoringProductSorting.ProductSequenceNumberAscending :
                    sorting.AddSortingByProductSequenceNumber(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductSequenceNumberDescending :
                    sorting.AddSortingByProductSequenceNumber(BusinessLayer.Infrastructure.SortingDirection.Descending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductListingSequenceNumberAscending :
                    sorting.AddSortingByProductListingSequenceNumber(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductListingSequenceNumberDescending :
                    sorting.AddSortingByProductListingSequenceNumber(BusinessLayer.Infrastructure.SortingDirection.Descending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                // The power sequence number sorting is built on the minimum-must-list sequence
                // number key.
                case MonitoringProductSorting.ProductPowerSequenceNumberAscending :
                    sorting.AddSortingByProductMinimumMustListSequenceNumber(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductPowerSequenceNumberDescending :
                    sorting.AddSortingByProductMinimumMustListSequenceNumber(BusinessLayer.Infrastructure.SortingDirection.Descending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductCategoryNameAscending :
                    sorting.AddSortingByProductCategoryName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                case MonitoringProductSorting.ProductCategoryNameDescending :
                    sorting.AddSortingByProductCategoryName(BusinessLayer.Infrastructure.SortingDirection.Descending);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;

                // Custom sorting needs the business-layer answer as well as the wrapped custom
                // definition. The cast requires productSorting to be a
                // CustomMonitoringProductSorting.
                case MonitoringProductSorting.CustomSorting :
                    sorting.AddSortingByCustom(_monitoringAnswer, ((CustomMonitoringProductSorting)productSorting).BlCustomMonitoringProductSorting);
                    sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
            }

            // Every path through this method ends here, so whichever setter calls it also updates
            // what GetCurrentSortingAsync returns.
            _currentSorting = productSorting;
        }

        /// <summary>
        /// Adds one sort key for a question column. It picks the key first by the business-layer
        /// question type, then by the presenter data type, and casts both the presenter and
        /// business-layer questions to the matching concrete types. Data types not listed under a
        /// branch add no key.
        /// </summary>
        protected static void SortingByMonitoringQuestion(MonitoringQuestionSorting questionSorting, MonitoringProductSortingBuilder sorting)
        {
            BusinessLayer.Monitorings.MonitoringQuestionType questionType = questionSorting.Question.BlMonitoringQuestion.Type;

            switch (questionType)
            {
                // Regular answer columns add a key for the concrete business-layer question type
                // that matches the data type.
                case BusinessLayer.Monitorings.MonitoringQuestionType.Question : {
                    
                        SortingDirection sortingDirection = questionSorting.SortingType;

                        switch (questionSorting.Question.DataType)
                        {
                            case MonitoringQuestionDataType.Date:
                            {
                                var question = (DateMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.DateMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Logical:
                            {
                                var question = (LogicalMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.LogicalMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Integer:
                            {
                                var question = (IntegerMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.IntegerMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Decimal:
                            {
                                var question = (DecimalMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.DecimalMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.OutOfStock:
                            {
                                var question = (OutOfStockMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.OutOfStockMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Distribution:
                            {
                                var question = (DistributionMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.DistributionMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.ShelfLevelCompliance:
                            {
                                var question = (ShelfLevelComplianceMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.ShelfLevelComplianceMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Price:
                            {
                                var question = (PriceMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.PriceMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Facings:
                            {
                                var question = (FacingsMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.FacingsMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.LinearSpace:
                            {
                                var question = (LinearSpaceMonitoringQuestion)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.LinearSpaceMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                        }

                        break;
                    }

                // Action columns cannot be sorted, and asking for it throws NotSupportedException.
                case BusinessLayer.Monitorings.MonitoringQuestionType.Action:
                    throw new NotSupportedException();

                // Historical answer columns also pass the column's Index, the position assigned in
                // CreateStaticColumns, so the builder sorts by that one historical answer.
                case BusinessLayer.Monitorings.MonitoringQuestionType.HistoricalAnswerInfo:
                {
                    SortingDirection sortingDirection = questionSorting.SortingType;

                    switch (questionSorting.Question.DataType)
                    {
                        case MonitoringQuestionDataType.Date:
                        {
                            var question = (HistoricalAnswerInfoDateStaticColumn)questionSorting.Question;
                            sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.DateHistoricalAnswerMonitoringQuestion)question.BlMonitoringQuestion, question.Index, sortingDirection);
                            break;
                        }
                        case MonitoringQuestionDataType.Decimal:
                        {
                            var question = (HistoricalAnswerInfoDecimalStaticColumn)questionSorting.Question;
                            sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.DecimalHistoricalAnswerMonitoringQuestion)question.BlMonitoringQuestion, question.Index, sortingDirection);
                            break;
                        }
                        case MonitoringQuestionDataType.Integer:
                        {
                            var question = (HistoricalAnswerInfoIntegerStaticColumn)questionSorting.Question;
                            sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.IntegerHistoricalAnswerMonitoringQuestion)question.BlMonitoringQuestion, question.Index, sortingDirection);
                            break;
                        }
                        case MonitoringQuestionDataType.Logical:
                        {
                            var question = (HistoricalAnswerInfoLogicalStaticColumn)questionSorting.Question;
                            sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.LogicalHistoricalAnswerMonitoringQuestion)question.BlMonitoringQuestion, question.Index, sortingDirection);
                            break;
                        }
                        case MonitoringQuestionDataType.OneFromMany:
                        {
                            var question = (HistoricalAnswerInfoOneFromManyStaticColumn)questionSorting.Question;
                            sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.OneFromManyHistoricalAnswerMonitoringQuestion)question.BlMonitoringQuestion, question.Index, sortingDirection);
                            break;
                        }
                        case MonitoringQuestionDataType.Text:
                        {
                            var question = (HistoricalAnswerInfoTextStaticColumn)questionSorting.Question;
                            sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.TextHistoricalAnswerMonitoringQuestion)question.BlMonitoringQuestion, question.Index, sortingDirection);
                            break;
                        }
                    }

                    break;
                }

                // Product info columns are cast to the regular business-layer question types for
                // their data type, with no index.
                case BusinessLayer.Monitorings.MonitoringQuestionType.ProductInfo: {
                    
                        SortingDirection sortingDirection = questionSorting.SortingType;

                        switch (questionSorting.Question.DataType)
                        {
                            case MonitoringQuestionDataType.Date:
                            {
                                var question = (ProductInfoDateStaticColumn)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.DateMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Decimal:
                            {
                                var question = (ProductInfoDecimalStaticColumn)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.DecimalMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Integer:
                            {
                                var question = (ProductInfoIntegerStaticColumn)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.IntegerMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Logical:
                            {
                                var question = (ProductInfoLogicalStaticColumn)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.LogicalMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.OneFromMany:
                            {
                                var question = (ProductInfoOneFromManyStaticColumn)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.OneFromManyMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                            case MonitoringQuestionDataType.Text:
                            {
                                var question = (ProductInfoTextStaticColumn)questionSorting.Question;
                                sorting.AddSortingByQuestionAnswer((BusinessLayer.Monitorings.TextMonitoringQuestion)question.BlMonitoringQuestion, sortingDirection);
                                break;
                            }
                        }

                        break;
                    }
            }
        }
    }
}
