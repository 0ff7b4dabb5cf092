/*
 * Builds the distribution key performance indicator of a shelf audit from monitoring answers: the
 * list of possible user actions, exception counts per past activity, a trend against the latest
 * past activity, the product categories in exception and the products not distributed. Each public
 * method first awaits the base-class loaders, then does its blocking item loading inside one or
 * more CustomTaskScheduler.Schedule calls and wraps the collected list in a CollectionPresenter.
 * Only questions whose DataType is Distribution are counted or walked. Read-only answers take the
 * historical branch and the rest take the editable branch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Monitorings;
using HistoricalMonitoringAnswer = Ixritec.ApplicationLayer.Monitorings.HistoricalMonitoringAnswer;
using EditableMonitoringAnswer = Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer;
using MonitoringQuestionDataType = Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class ShelfAuditDistributionKeyPerformanceIndicator : ShelfAuditKeyPerformanceIndicator
    {
        /// <summary>
        /// Filled only by GetExceptionProductCategoriesAsync through the two recursive Load
        /// helpers, which append to it. It is replaced with a new list at the start of each call,
        /// so entries from earlier calls are not carried over.
        /// </summary>
        private List<ExceptionDistributionProductCategory> _exceptionDistributionProductCategories;

        /// <summary>
        /// Passes the activity and the analysed answers to the base class, whose loaders the
        /// methods below use.
        /// </summary>
        internal ShelfAuditDistributionKeyPerformanceIndicator(CustomerActivity customerActivity, IEnumerable<IMonitoringAnswer> analysedMonitoringAnswer) : base(customerActivity, analysedMonitoringAnswer)
        {
        }

        public override KeyPerformanceIndicatorType Type => KeyPerformanceIndicatorType.Distribution;

        /// <summary>
        /// Wraps each entry of DistributionMonitoringTargetException.AvailableUserActions in a
        /// CodelistItem. The list is filled inside the scheduled lambda and is read only after the
        /// await returns.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            var userActions = new List<CodelistItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var possibleValues = DistributionMonitoringTargetException.AvailableUserActions;

                // The collection is loaded here before the loop enumerates it.
                possibleValues.LoadItems();

                foreach (var x in possibleValues)
                {
                    userActions.Add(new CodelistItem(x));
                }
            });

            return new CollectionPresenter<CodelistItem>(userActions);
        }


        /// <summary>
        /// Returns one HistoricalException per past activity that has a start time. Its count is
        /// the sum of target exceptions over every distribution question of every historical answer
        /// of that activity. Example: two answers whose distribution questions report 3 and 2
        /// exceptions give HistoricalException(start, 5).
        /// </summary>
        public async Task<CollectionPresenter<HistoricalException>> GetHistoricalExceptionAsync()
        {

            var historicalExceptions = new List<HistoricalException>();

            // Passes false, whereas GetTrendAsync passes true and uses only the first activity.
            var customerActivity = await GetHistoricalActivities(false);

            foreach (var activity in customerActivity)
            {
                // Each activity runs in its own scheduled job, awaited one after another, so the
                // result keeps the order of the activities returned.
                await CustomTaskScheduler.Schedule(() =>
                {

                    // This return leaves only the current lambda, so an activity without a start
                    // is skipped and the loop goes on to the next one.
                    if (activity.Start == null) return;

                    var exceptions = 0;
                    foreach (var monitoringAnswer in GetHistoricalMonitoringAnswers(activity))
                    {
                        var monitoringQuestions = monitoringAnswer.MonitoringDefinition.MonitoringQuestions;

                        // Questions are loaded only when not yet loaded, so a definition shared by
                        // several answers is not reloaded.
                        if (!monitoringQuestions.IsLoaded)
                        {
                            monitoringQuestions.LoadItems();
                        }

                        foreach (var monitoringQuestion in monitoringQuestions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                        {
                            // The cast relies on every question with the Distribution data type
                            // being a DistributionMonitoringQuestion.
                            exceptions += monitoringAnswer.GetTargetExceptionCount((DistributionMonitoringQuestion)monitoringQuestion);
                        }
                    }

                    historicalExceptions.Add(new HistoricalException(activity.Start.Value, exceptions));

                });
            }

            return new CollectionPresenter<HistoricalException>(historicalExceptions);
        }

        /// <summary>
        /// Returns the current exception count minus the count of the first past activity. Example:
        /// 7 exceptions last time and 4 now give -3, so a negative trend means fewer exceptions.
        /// With no past activity the subtraction uses 0 and the trend equals the current count.
        /// </summary>
        public async Task<int> GetTrendAsync()
        {
            var lastActivityCountExceptions = 0;
            var currentActivityCountExceptions = 0;

            var activities = await GetHistoricalActivities(true);
            // Only the first activity is compared; FirstOrDefault yields null on an empty result,
            // which the null check below handles.
            var activity = activities.FirstOrDefault();

            var answers = await GetMonitoringAnswerAnalysedAsync();

            var monitoringAnswers = answers;
            // Both sums are built inside this one job and read only after it is awaited.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (activity != null)
                {
                    foreach (var monitoringAnswer in GetHistoricalMonitoringAnswers(activity))
                    {
                        var monitoringQuestions = monitoringAnswer.MonitoringDefinition.MonitoringQuestions;

                        if (!monitoringQuestions.IsLoaded)
                        {
                            monitoringQuestions.LoadItems();
                        }

                        foreach (var monitoringQuestion in monitoringQuestions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                        {
                            lastActivityCountExceptions += monitoringAnswer.GetTargetExceptionCount((DistributionMonitoringQuestion)monitoringQuestion);
                        }
                    }
                }

                // The current side counts the analysed answers of this indicator instead of a past
                // activity.
                foreach (var answer in monitoringAnswers)
                {
                    var monitoringQuestions = answer.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;

                    if (!monitoringQuestions.IsLoaded)
                    {
                        monitoringQuestions.LoadItems();
                    }

                    foreach (var monitoringQuestion in monitoringQuestions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                    {
                        // IsReadOnly decides which business-layer type the answer is cast to.
                        // Read-only answers are treated as historical and the rest as editable,
                        // and both types provide GetTargetExceptionCount.
                        if (answer.BlMonitoringAnswer.IsReadOnly)
                        {
                            currentActivityCountExceptions += ((Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer)answer.BlMonitoringAnswer).GetTargetExceptionCount((DistributionMonitoringQuestion)monitoringQuestion);
                        }
                        else
                        {
                            currentActivityCountExceptions += ((Ixritec.BusinessLayer.Monitorings.EditableMonitoringAnswer)answer.BlMonitoringAnswer).GetTargetExceptionCount((DistributionMonitoringQuestion)monitoringQuestion);
                        }
                    }
                }
            });

            return currentActivityCountExceptions - lastActivityCountExceptions;
        }

        /// <summary>
        /// Collects every product category in exception across all analysed answers and
        /// distribution questions. The result is sorted ascending by Difference and carries the
        /// total count.
        /// </summary>
        public async Task<CollectionPresenter<ExceptionDistributionProductCategory>> GetExceptionProductCategoriesAsync()
        {
            _exceptionDistributionProductCategories = new List<ExceptionDistributionProductCategory>();

            var answers = await GetMonitoringAnswerAnalysedAsync();

            var monitoringAnswers = answers;
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var answer in monitoringAnswers)
                {
                    var monitoringQuestions = answer.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;

                    if (!monitoringQuestions.IsLoaded)
                    {
                        monitoringQuestions.LoadItems();
                    }

                    if (answer.BlMonitoringAnswer.IsReadOnly)
                    {
                        var historicalMonitoringAnswer = (HistoricalMonitoringAnswer)answer;
                        foreach (var monitoringQuestion in monitoringQuestions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                        {
                            LoadHistoricalMonitoringProductCategories(historicalMonitoringAnswer, historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCategories, (DistributionMonitoringQuestion)monitoringQuestion);
                        }
                    }
                    else
                    {
                        var editableMonitoringAnswer = (EditableMonitoringAnswer)answer;
                        // Edit is called on the business-layer answer before its categories are
                        // loaded and wrapped as editable exception entries; the historical branch
                        // makes no such call.
                        editableMonitoringAnswer.BlEditableMonitoringAnswer.Edit();
                        foreach (var monitoringQuestion in monitoringQuestions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                        {
                            // The tree walk starts at the top-level category collection of the
                            // answer and recurses into children, appending to the shared field.
                            LoadEditableMonitoringProductCategories(editableMonitoringAnswer, editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCategories, (DistributionMonitoringQuestion)monitoringQuestion);
                        }
                    }
                }
            });

            // The ordering is applied here, after all answers and questions have appended, so
            // entries from different answers are interleaved by Difference.
            return new CollectionPresenter<ExceptionDistributionProductCategory>(_exceptionDistributionProductCategories.OrderBy(x => x.Difference), _exceptionDistributionProductCategories.Count);
        }

        /// <summary>
        /// Lists the products returned by FilterProductsWithAnswer with the
        /// answer-before-digital-merchandising preference and false, for every distribution
        /// question of every analysed answer. Results are merged into one list sorted by Name.
        /// </summary>
        public async Task<CollectionPresenter<NotDistributedProduct>> GetOnlyNotDistributedProductsAsync()
        {
            var notDistributedProducts = new List<NotDistributedProduct>();

            var answers = await GetMonitoringAnswerAnalysedAsync();

            var monitoringAnswers = answers;

            // The answers are prepared for editing before any product collection is loaded, unlike
            // the category method, which calls Edit itself.
            await PrepareMonitoringsForEditAsync(monitoringAnswers);

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var answer in monitoringAnswers)
                {
                    var monitoringQuestions = answer.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;

                    if (!monitoringQuestions.IsLoaded)
                    {
                        monitoringQuestions.LoadItems();
                    }

                    if (answer.BlMonitoringAnswer.IsReadOnly)
                    {
                        var historicalMonitoringAnswer = (HistoricalMonitoringAnswer)answer;
                        foreach (var monitoringQuestion in monitoringQuestions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                        {
                            // New filter and sorting builders are made for each question, because
                            // the filter is tied to that question.
                            var filter = new MonitoringProductCollectionFilterBuilder();
                            filter.FilterProductsWithAnswer((DistributionMonitoringQuestion)monitoringQuestion, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, false);
                            var sorting = new MonitoringProductSortingBuilder();
                            sorting.AddSortingByProductName(SortingDirection.Ascending);
                            var historicalMonitoringProducts = historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts;
                            // The collection is reloaded for each question, so a product that
                            // matches several distribution questions of one answer is added once
                            // per question.
                            historicalMonitoringProducts.LoadItems(filter, sorting);

                            foreach (var monitoringProduct in historicalMonitoringProducts)
                            {
                                // Each product is paired with the answer's monitoring definition.
                                notDistributedProducts.Add(new NotDistributedProduct(monitoringProduct, answer.MonitoringDefinition));
                            }
                        }
                    }
                    else
                    {
                        var editableMonitoringAnswer = (EditableMonitoringAnswer)answer;
                        foreach (var monitoringQuestion in monitoringQuestions.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                        {
                            var filter = new MonitoringProductCollectionFilterBuilder();
                            filter.FilterProductsWithAnswer((DistributionMonitoringQuestion)monitoringQuestion, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising, false);
                            var sorting = new MonitoringProductSortingBuilder();
                            sorting.AddSortingByProductName(SortingDirection.Ascending);
                            var editableMonitoringProducts = editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProducts;
                            // Same load as the historical branch, run against the editable
                            // answer's product collection.
                            editableMonitoringProducts.LoadItems(filter, sorting);

                            foreach (var editableMonitoringProduct in editableMonitoringProducts)
                            {
                                notDistributedProducts.Add(new NotDistributedProduct(editableMonitoringProduct, answer.MonitoringDefinition));
                            }
                        }
                    }
                }
            });

            // Each load is sorted by product name, but the list joins several loads, so the whole
            // list is sorted again by Name.
            return new CollectionPresenter<NotDistributedProduct>(notDistributedProducts.OrderBy(x => x.Name), notDistributedProducts.Count);
        }

        /// <summary>
        /// Walks the historical category tree depth-first. Each level is loaded with a filter that
        /// keeps categories whose subtree has a target for the question. A category is added when
        /// its target exists, is an exception and has a non-null current value. Its children are
        /// walked whether or not it was added, and the walk stops at a level whose collection loads
        /// no items.
        /// </summary>
        private void LoadHistoricalMonitoringProductCategories(HistoricalMonitoringAnswer historicalMonitoringAnswer, HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection, DistributionMonitoringQuestion question)
        {
            var filterBuilder = new MonitoringProductCategoryCollectionFilterBuilder();
            filterBuilder.FilterProductCategoriesWithTargetOfSubtreeIs(question, true);
            historicalMonitoringProductCategoryCollection.LoadItems(filterBuilder);

            foreach (var monitoringProductCategory in historicalMonitoringProductCategoryCollection)
            {
                var target = monitoringProductCategory.GetTarget(question);
                if (target != null)
                {
                    if (target.IsException)
                    {
                        if (target.CurrentValue != null)
                        {
                            // The cast to DistributionMonitoringTargetException follows the
                            // IsException check on the same target.
                            this._exceptionDistributionProductCategories.Add(new ExceptionDistributionProductCategory(historicalMonitoringAnswer, monitoringProductCategory, (DistributionMonitoringTargetException)target));
                        }
                    }
                }

                // The recursion passes the same answer and question down, so every level is
                // filtered against that question.
                LoadHistoricalMonitoringProductCategories(historicalMonitoringAnswer, monitoringProductCategory.MonitoringProductCategoryChildren, question);
            }
        }

        /// <summary>
        /// Same walk as the historical version, but it appends
        /// EditableExceptionDistributionProductCategory entries built from the editable answer to
        /// the same shared list.
        /// </summary>
        private void LoadEditableMonitoringProductCategories(EditableMonitoringAnswer editableMonitoringAnswer, EditableMonitoringProductCategoryCollection editableMonitoringProductCategoryCollection, DistributionMonitoringQuestion question)
        {
            var filterBuilder = new MonitoringProductCategoryCollectionFilterBuilder();
            filterBuilder.FilterProductCategoriesWithTargetOfSubtreeIs(question, true);
            editableMonitoringProductCategoryCollection.LoadItems(filterBuilder);

            foreach (var monitoringProductCategory in editableMonitoringProductCategoryCollection)
            {
                var target = monitoringProductCategory.GetTarget(question);
                if (target != null)
                {
                    if (target.IsException)
                    {
                        if (target.CurrentValue != null)
                        {
                            this._exceptionDistributionProductCategories.Add(new EditableExceptionDistributionProductCategory(editableMonitoringAnswer, monitoringProductCategory, (DistributionMonitoringTargetException)target));
                        }
                    }
                }

                // Descends into the children of every category whether or not the category was
                // added.
                LoadEditableMonitoringProductCategories(editableMonitoringAnswer, monitoringProductCategory.MonitoringProductCategoryChildren, question);
            }
        }
    }
}
