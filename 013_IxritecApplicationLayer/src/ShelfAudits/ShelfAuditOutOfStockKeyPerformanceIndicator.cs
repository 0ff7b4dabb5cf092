/*
 * Computes the out-of-stock key performance indicator of a shelf audit from the monitoring answers
 * it was given and from the customer's earlier activities. Each public method gets its data
 * through base-class helpers, then loads questions, categories and products inside work passed to
 * CustomTaskScheduler.Schedule and awaited, and wraps the result in a CollectionPresenter. Only
 * questions whose DataType is OutOfStock are counted. An answer's IsReadOnly flag decides whether
 * it is handled as historical or editable. The category listing shares one list field between its
 * entry method and two recursive loaders, so the loaders rely on that entry method creating the
 * list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Activities;

using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;


using CustomerActivity = Ixritec.BusinessLayer.Activities.CustomerActivity;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class ShelfAuditOutOfStockKeyPerformanceIndicator : ShelfAuditKeyPerformanceIndicator
    {
        /// <summary>
        /// Holds the exception categories found by one GetExceptionProductCategoriesAsync run; it
        /// is replaced with a new list at the start of each run and filled by the two recursive
        /// loaders.
        /// </summary>
        private List<ExceptionOutOfStockProductCategory> _exceptionOutOfStockProductCategories;

        #region contructor

        /// <summary>
        /// Construktor
        /// </summary>
        internal ShelfAuditOutOfStockKeyPerformanceIndicator(CustomerActivity customerActivity, IEnumerable<IMonitoringAnswer> analysedMonitoringAnswer)
            : base(customerActivity, analysedMonitoringAnswer)
        {
        }

        #endregion
        #region properties

        public override KeyPerformanceIndicatorType Type
        {
            get { return KeyPerformanceIndicatorType.OutOfStock; }
        }

        #endregion
        #region public methods

        /// <summary>
        /// Builds the user actions offered for an out-of-stock exception by loading the
        /// AvailableUserActions codelist inside scheduled work and wrapping each entry as a
        /// CodelistItem, in the codelist's order; the list is only complete once the await returns.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            var userActions = new List<CodelistItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var actionTypes = OutOfStockMonitoringTargetException.AvailableUserActions;
                actionTypes.LoadItems();

                foreach (var item in actionTypes)
                {
                    userActions.Add(new CodelistItem(item));
                }
            });
            return new CollectionPresenter<CodelistItem>(userActions);
        }

        /// <summary>
        /// Produces one point per earlier activity: its start time paired with the total
        /// out-of-stock exception count over all its historical monitoring answers. Each activity
        /// is handled in its own awaited scheduled block, one after another, so points keep the
        /// order in which GetHistoricalActivities returns the activities.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalException>> GetHistoricalExceptionAsync()
        {
            var historicalExceptions = new List<HistoricalException>();
            foreach (var activity in await GetHistoricalActivities(false))
            {
                var customerActivity = activity;
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Activities without a start time are skipped entirely, so the result can hold
                    // fewer points than there are historical activities.
                    if (customerActivity.Start.HasValue)
                    {
                        int exceptionCount = 0;
                        foreach (var monitoringAnswer in GetHistoricalMonitoringAnswers(customerActivity))
                        {
                            var questions = monitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                            // The question collection is loaded only when it is not loaded yet, so
                            // an already loaded collection is not loaded again.
                            if (!questions.IsLoaded)
                            {
                                questions.LoadItems();
                            }

                            // The cast relies on every question with the OutOfStock DataType being
                            // an OutOfStockMonitoringQuestion. For example, two answers with 2 and
                            // 3 exceptions on their out-of-stock questions give a point with a
                            // count of 5.
                            foreach (var question in questions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)))
                            {
                                exceptionCount += monitoringAnswer.GetTargetExceptionCount((OutOfStockMonitoringQuestion)question);
                            }
                        }
                        
                        historicalExceptions.Add(new HistoricalException(customerActivity.Start.Value, exceptionCount));
                    }
                });
            }
            return new CollectionPresenter<HistoricalException>(historicalExceptions);
        }

        /// <summary>
        /// Returns the current total of out-of-stock exceptions minus the total of the first
        /// earlier activity. Example: 7 exceptions now and 4 then give 3; a negative result means
        /// fewer exceptions now. With no earlier activity the earlier total stays 0, so the trend
        /// equals the current count.
        /// </summary>
        public async Task<int> GetTrendAsync()
        {
            int lastActivityCountExceptions = 0;
            int currentActivityCountExceptions = 0;

            var activities = await GetHistoricalActivities(true);
            // The first activity returned by the call with true is the one compared against; null
            // when there is none.
            var lastActivity = activities.FirstOrDefault();

            var shelfAudits = await GetMonitoringAnswerAnalysedAsync();
            var monitoringAnswers = shelfAudits;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (lastActivity != null)
                {
                    foreach (var monitoringAnswer in GetHistoricalMonitoringAnswers(lastActivity))
                    {
                        var questions = monitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                        if (!questions.IsLoaded)
                        {
                            questions.LoadItems();
                        }

                        foreach (var question in questions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)))
                        {
                            lastActivityCountExceptions += monitoringAnswer.GetTargetExceptionCount((OutOfStockMonitoringQuestion)question);
                        }
                    }
                }

                // The current total is summed over the analysed answers; IsReadOnly decides
                // whether BlMonitoringAnswer is cast to the historical or the editable
                // business-layer type before its exception count is read.
                foreach (var shelfAudit in monitoringAnswers)
                {
                    var questions = shelfAudit.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                    if (!questions.IsLoaded)
                    {
                        questions.LoadItems();
                    }

                    foreach (var question in questions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)))
                    {
                        if (shelfAudit.BlMonitoringAnswer.IsReadOnly)
                        {
                            currentActivityCountExceptions += ((HistoricalMonitoringAnswer)shelfAudit.BlMonitoringAnswer).GetTargetExceptionCount((OutOfStockMonitoringQuestion)question);
                        }
                        else
                        {
                            currentActivityCountExceptions += ((EditableMonitoringAnswer)shelfAudit.BlMonitoringAnswer).GetTargetExceptionCount((OutOfStockMonitoringQuestion)question);
                        }
                    }
                }
            });

            return currentActivityCountExceptions - lastActivityCountExceptions;
        }

        /// <summary>
        /// Lists the out-of-stock exceptions on product categories across the analysed answers,
        /// sorted by Difference from largest to smallest. For each answer the category tree is
        /// walked once per out-of-stock question, with read-only answers walked as historical and
        /// the others as editable.
        /// </summary>
        public async Task<CollectionPresenter<ExceptionOutOfStockProductCategory>> GetExceptionProductCategoriesAsync()
        {
            // Reset on every call so that entries from an earlier call are not carried over; both
            // loaders add to this list.
            _exceptionOutOfStockProductCategories = new List<ExceptionOutOfStockProductCategory>();


            var shelfAudits = await GetMonitoringAnswerAnalysedAsync();
            var monitoringAnswers = shelfAudits;

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var monitoringAnswer in monitoringAnswers)
                {
                    var questions = monitoringAnswer.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                    if (!questions.IsLoaded)
                    {
                        questions.LoadItems();
                    }

                    if (monitoringAnswer.BlMonitoringAnswer.IsReadOnly)
                    {
                        // Read-only answers are cast to the application-layer historical type,
                        // whose business-layer answer supplies the category collection.
                        var histotyMonitoringAnswer = ((Ixritec.ApplicationLayer.Monitorings.HistoricalMonitoringAnswer)monitoringAnswer);
                        foreach (var question in questions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)).Cast<OutOfStockMonitoringQuestion>())
                        {
                            LoadHistoricalMonitoringProductCategories(
                                histotyMonitoringAnswer,
                                histotyMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCategories,
                                question);
                        }
                    }
                    else
                    {
                        var editableMonitoringAnswer = (Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer)monitoringAnswer;
                        // Edit is called on the business-layer answer before any of its categories
                        // are loaded and wrapped as editable exception categories.
                        editableMonitoringAnswer.BlEditableMonitoringAnswer.Edit();
                        foreach (var question in questions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)).Cast<OutOfStockMonitoringQuestion>())
                        {
                            LoadEditableMonitoringProductCategories(
                                editableMonitoringAnswer,
                                editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCategories,
                                question);
                        }
                    }
                }
            });
            // The presenter gets the sorted sequence together with the number of entries found.
            return new CollectionPresenter<ExceptionOutOfStockProductCategory>(_exceptionOutOfStockProductCategories.OrderByDescending(x => x.Difference), _exceptionOutOfStockProductCategories.Count);
        }

        /// <summary>
        /// Walks a historical category tree depth first. Each level is loaded with a filter that
        /// keeps categories whose subtree has a target for the question, so branches without
        /// targets are never entered. A category is added when its target for the question exists,
        /// is an exception and has a CurrentValue. The walk goes on into its children whether or
        /// not it was added, so a parent and its child can both appear.
        /// </summary>
        private void LoadHistoricalMonitoringProductCategories(
            Ixritec.ApplicationLayer.Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer, 
            HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection, 
            OutOfStockMonitoringQuestion question)
        {
            var filter = new MonitoringProductCategoryCollectionFilterBuilder();
            filter.FilterProductCategoriesWithTargetOfSubtreeIs(question, true);

            historicalMonitoringProductCategoryCollection.LoadItems(filter);

            foreach (var historicalMonitoringProductCategory in historicalMonitoringProductCategoryCollection)
            {
                var target = historicalMonitoringProductCategory.GetTarget(question);
                if (target != null && target.IsException)
                {
                    // Exceptions without a current value are left out of the list.
                    if (target.CurrentValue != null)
                    _exceptionOutOfStockProductCategories.Add(
                        new ExceptionOutOfStockProductCategory(
                            historicalMonitoringAnswer,
                            historicalMonitoringProductCategory,
                            (OutOfStockMonitoringTargetException)target));
                }

                LoadHistoricalMonitoringProductCategories(historicalMonitoringAnswer, historicalMonitoringProductCategory.MonitoringProductCategoryChildren, question);
            }
        }

        /// <summary>
        /// Same walk as the historical loader, over editable categories; each hit is wrapped as an
        /// EditableExceptionOutOfStockProductCategory and still goes into the shared list.
        /// </summary>
        private void LoadEditableMonitoringProductCategories(
            Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer editableMonitoringAnswer,
            EditableMonitoringProductCategoryCollection editableMonitoringProductCategoryCollection,
            OutOfStockMonitoringQuestion question)
        {
            var filter = new MonitoringProductCategoryCollectionFilterBuilder();
            filter.FilterProductCategoriesWithTargetOfSubtreeIs(question, true);
            editableMonitoringProductCategoryCollection.LoadItems(filter);

            foreach (var editableMonitoringProductCategory in editableMonitoringProductCategoryCollection)
            {
                var target = editableMonitoringProductCategory.GetTarget(question);
                if (target != null && target.IsException)
                {
                    if (target.CurrentValue != null)
                    _exceptionOutOfStockProductCategories.Add(
                        new EditableExceptionOutOfStockProductCategory(
                            editableMonitoringAnswer,
                            editableMonitoringProductCategory,
                            (OutOfStockMonitoringTargetException)target));
                }
                
                LoadEditableMonitoringProductCategories(editableMonitoringAnswer, editableMonitoringProductCategory.MonitoringProductCategoryChildren, question);
            }
        }

        /// <summary>
        /// Lists the products that have an answer for an out-of-stock question across all analysed
        /// answers, sorted by Name. PrepareMonitoringsForEditAsync is awaited before any loading.
        /// For each answer and each out-of-stock question, the answer's product collection is
        /// loaded again and its items are added to the result.
        /// </summary>
        public async Task<CollectionPresenter<OutOfStockProduct>> GetOnlyOutOfStockProductsAsync()
        {
            var outOfStockProducts = new List<OutOfStockProduct>();


            var shelfAudits = await GetMonitoringAnswerAnalysedAsync();
            var monitoringAnswers = shelfAudits;

            await PrepareMonitoringsForEditAsync(monitoringAnswers);
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var monitoringAnswer in monitoringAnswers)
                {
                    var questions = monitoringAnswer.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                    if (!questions.IsLoaded)
                    {
                        questions.LoadItems();
                    }

                    if (monitoringAnswer.BlMonitoringAnswer.IsReadOnly)
                    {
                        var histotyMonitoringAnswer = ((Ixritec.ApplicationLayer.Monitorings.HistoricalMonitoringAnswer)monitoringAnswer);
                        foreach (var question in questions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)).Cast<OutOfStockMonitoringQuestion>())
                        {
                            var productCollectionFilterBuilder = new MonitoringProductCollectionFilterBuilder();
                            // Keeps only products with an answer for this question, using the
                            // AnswerBeforeAnswerFromDigitalMerchandising preference.
                            productCollectionFilterBuilder.FilterProductsWithAnswer(question, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, true);

                            var productSortingBuilder = new MonitoringProductSortingBuilder();
                            // This sort only orders one load; the final list is sorted by Name
                            // again across all answers and questions.
                            productSortingBuilder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

                            var historicalMonitoringProducts = histotyMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts;
                            historicalMonitoringProducts.LoadItems(productCollectionFilterBuilder, productSortingBuilder);

                            foreach (var historicalMonitoringProduct in historicalMonitoringProducts)
                            {
                                outOfStockProducts.Add(new OutOfStockProduct(historicalMonitoringProduct, histotyMonitoringAnswer.MonitoringDefinition));
                            }
                        }
                        
                    }
                    else
                    {
                        var editableMonitoringAnswer = (Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer)monitoringAnswer;
        
                        foreach (var question in questions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)).Cast<OutOfStockMonitoringQuestion>())
                        {
                            var productCollectionFilterBuilder = new MonitoringProductCollectionFilterBuilder();
                            productCollectionFilterBuilder.FilterProductsWithAnswer(question, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, true);


                            var productSortingBuilder = new MonitoringProductSortingBuilder();
                            productSortingBuilder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

                            var editableMonitoringProducts = editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProducts;
                            editableMonitoringProducts.LoadItems(productCollectionFilterBuilder, productSortingBuilder);

                            foreach (var ediableMonitoringProduct in editableMonitoringProducts)
                            {
                                outOfStockProducts.Add(new OutOfStockProduct(ediableMonitoringProduct, editableMonitoringAnswer.MonitoringDefinition));
                            }
                        }
                    }
                }
            });
            return new CollectionPresenter<OutOfStockProduct>(outOfStockProducts.OrderBy(x => x.Name), outOfStockProducts.Count);
        }
        #endregion
    }
}
