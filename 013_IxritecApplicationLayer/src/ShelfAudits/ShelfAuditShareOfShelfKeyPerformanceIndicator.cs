/*
 * Computes the share-of-shelf figures of a shelf audit: exception counts per past activity, the
 * trend between the latest past activity and the current answers, and the list of product
 * categories whose share-of-shelf target is an exception. Every figure looks only at monitoring
 * questions whose data type is ShareOfShelf, and loads each question collection first if needed.
 * The business-layer work runs inside delegates awaited through CustomTaskScheduler. Exception
 * product categories are gathered by two recursive loaders, one for read-only answers and one for
 * editable answers. Both append to a shared field that GetExceptionProductCategoriesAsync resets
 * before each run and sorts afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Monitorings;
using HistoricalMonitoringAnswer = Ixritec.ApplicationLayer.Monitorings.HistoricalMonitoringAnswer;
using EditableMonitoringAnswer = Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer;
using CustomerActivity = Ixritec.BusinessLayer.Activities.CustomerActivity;
using MonitoringCategoryQuestionDataType = Ixritec.BusinessLayer.Monitorings.MonitoringCategoryQuestionDataType;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class ShelfAuditShareOfShelfKeyPerformanceIndicator : ShelfAuditKeyPerformanceIndicator
    {
        /// <summary>
        /// Filled by the two recursive loaders during GetExceptionProductCategoriesAsync; it holds
        /// the result of the latest call only.
        /// </summary>
        private List<ExceptionShareOfShelfProductCategory> _exceptionShareOfShelfProductCategories;

        /// <summary>
        /// Passes the activity and the analysed answers through to the base class; this type adds
        /// no state of its own at construction.
        /// </summary>
        internal ShelfAuditShareOfShelfKeyPerformanceIndicator(
            CustomerActivity customerActivity,
            IEnumerable<IMonitoringAnswer> analysedMonitoringAnswer)
            : base(customerActivity, analysedMonitoringAnswer)
        {

        }

        public override KeyPerformanceIndicatorType Type
        {
            get { return KeyPerformanceIndicatorType.ShareOfShelf; }
        }


        /// <summary>
        /// Loads the business-layer user action codelist on every call and wraps each item as a
        /// CodelistItem.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            var userActions = new List<CodelistItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var userActionsCollection = Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringTargetException.AvailableUserActions;
                userActionsCollection.LoadItems();
                foreach (var blCodelistitem in userActionsCollection)
                    userActions.Add(new CodelistItem(blCodelistitem));
            });
            return new CollectionPresenter<CodelistItem>(userActions);
        }

        /// <summary>
        /// Produces one entry per past activity that has a start time, pairing that time with the
        /// summed target exception count over all ShareOfShelf questions of the activity's
        /// historical answers. Activities without a start are left out rather than counted as zero.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalException>> GetHistoricalExceptionAsync()
        {
            var historicalExceptions = new List<HistoricalException>();
            var blHistoricalActivities = await GetHistoricalActivities(false);

            foreach (CustomerActivity blHistoricalActivity in blHistoricalActivities)
            {
                var activity = blHistoricalActivity;

                // Each activity gets its own scheduled delegate, awaited before the next one, so
                // entries are added in the order of the activity list.
                await CustomTaskScheduler.Schedule(() =>
                {
                    if (activity.Start.HasValue)
                    {
                        var historicalExceptionCount = 0;
                        var blHistoricalMonitoringAnswers = GetHistoricalMonitoringAnswers(activity);

                        foreach (BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalAnswers in blHistoricalMonitoringAnswers)
                        {

                            var questions = historicalAnswers.MonitoringDefinition.MonitoringCategoryQuestions;

                            // Questions are loaded only once per collection; a collection that is
                            // already loaded is reused as is.
                            if (!questions.IsLoaded)                            
                                questions.LoadItems();

                            foreach (
                                MonitoringCategoryQuestion question in
                                    questions.Where(x => x.DataType.Equals(MonitoringCategoryQuestionDataType.ShareOfShelf))
                                     )
                            {

                                // Example: two answers, one with a question giving 2 exceptions
                                // and the other giving 1, yield a count of 3 for this activity.
                                // The cast relies on every question with the ShareOfShelf data
                                // type being a ShareOfShelfMonitoringCategoryQuestion.
                                historicalExceptionCount += historicalAnswers.GetTargetExceptionCount(
                                    (ShareOfShelfMonitoringCategoryQuestion) question);
                            }
                        }

                        historicalExceptions.Add(new HistoricalException(activity.Start.Value,
                            historicalExceptionCount));
                    }
                });
            }
            return new CollectionPresenter<HistoricalException>(historicalExceptions);
        }

        /// <summary>
        /// Returns the current exception count minus that of the first activity from
        /// GetHistoricalActivities(true); a positive result means more exceptions now than in that
        /// activity.
        /// </summary>
        public async Task<int> GetTrendAsync()
        {
            var lastActivityCountExceptions = 0;
            var currentActivityCountExceptions = 0;
            var blHistoricalActivities = await GetHistoricalActivities(true);
            // With no past activity this is null, so the past count stays 0 and the trend equals
            // the current count.
            var lastActivity = blHistoricalActivities.FirstOrDefault();
            var monitoringAnswers = await GetMonitoringAnswerAnalysedAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                if (lastActivity != null)
                {
                    var blHistoricalMonitoringAnswers = GetHistoricalMonitoringAnswers(lastActivity);
                    foreach (BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalAnswers in blHistoricalMonitoringAnswers)
                    {
                        var questions = historicalAnswers.MonitoringDefinition.MonitoringCategoryQuestions;

                        if (!questions.IsLoaded)                        
                            questions.LoadItems();

                        foreach (
                            MonitoringCategoryQuestion question in
                              questions.Where(x => x.DataType.Equals(MonitoringCategoryQuestionDataType.ShareOfShelf))
                            )
                        {
                            lastActivityCountExceptions += historicalAnswers.GetTargetExceptionCount(
                                (ShareOfShelfMonitoringCategoryQuestion) question);
                        }
                    }
                }

                // Current answers are summed over the same ShareOfShelf questions, so both sides
                // of the difference are counted alike.
                foreach (MonitoringAnswer monitoringAnswer in monitoringAnswers)
                {
                    var questions = monitoringAnswer.BlMonitoringAnswer.MonitoringDefinition.MonitoringCategoryQuestions;

                    if (!questions.IsLoaded)                    
                        questions.LoadItems();

                    foreach (
                        MonitoringCategoryQuestion question in
                        questions.Where(x => x.DataType.Equals(MonitoringCategoryQuestionDataType.ShareOfShelf))
                        )
                    {
                        // Read-only answers are counted through the historical business type and
                        // all others through the editable one, so each cast must match the flag.
                        if (monitoringAnswer.BlMonitoringAnswer.IsReadOnly)
                        {
                            currentActivityCountExceptions +=
                                ((BusinessLayer.Monitorings.HistoricalMonitoringAnswer)monitoringAnswer.BlMonitoringAnswer).GetTargetExceptionCount(
                                    (ShareOfShelfMonitoringCategoryQuestion) question);
                        }
                        else
                        {
                            currentActivityCountExceptions +=
                                ((BusinessLayer.Monitorings.EditableMonitoringAnswer)monitoringAnswer.BlMonitoringAnswer).GetTargetExceptionCount(
                                    (ShareOfShelfMonitoringCategoryQuestion) question);
                        }
                    }
                }
            });
            // Example: 5 current exceptions against 3 in the past activity gives 2; 1 against 4
            // gives -3.
            return currentActivityCountExceptions - lastActivityCountExceptions;
        }

        /// <summary>
        /// Lists every product category, at any depth, whose ShareOfShelf target is an exception
        /// with a current value, across all analysed answers. The result is sorted ascending by
        /// Difference.
        /// </summary>
        public async Task<CollectionPresenter<ExceptionShareOfShelfProductCategory>>
            GetExceptionProductCategoriesAsync()
        {
            // Reset first because the recursive loaders only append; without this, a second call
            // would repeat the earlier results.
            _exceptionShareOfShelfProductCategories = new List<ExceptionShareOfShelfProductCategory>();
            var monitoringAnswers = await GetMonitoringAnswerAnalysedAsync();

            // Runs before the scheduled loading, so the answers are prepared for editing by the
            // time their categories are read.
            await PrepareMonitoringsForEditAsync(monitoringAnswers);

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (MonitoringAnswer monitoringAnswer in monitoringAnswers)
                {
                    var blMonitoringCategoryQuestions =
                        monitoringAnswer.BlMonitoringAnswer.MonitoringDefinition.MonitoringCategoryQuestions;

                    if (!blMonitoringCategoryQuestions.IsLoaded)                    
                        blMonitoringCategoryQuestions.LoadItems();

                    // The read-only flag picks which application-layer answer type the answer is
                    // cast to and which loader walks its categories; a mismatch would fail the
                    // cast.
                    if (monitoringAnswer.BlMonitoringAnswer.IsReadOnly)
                    {
                        var historicalMonitoringAnswer = (HistoricalMonitoringAnswer)monitoringAnswer;

                        foreach (
                            ShareOfShelfMonitoringCategoryQuestion question in
                                blMonitoringCategoryQuestions.Where(
                                    x => x.DataType.Equals(MonitoringCategoryQuestionDataType.ShareOfShelf))
                                )
                        {
                            LoadHistoricalMonitoringProductCategories(historicalMonitoringAnswer,
                                historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCategories,
                                question);
                        }
                    }
                    else
                    {
                        var editableMonitoringAnswer = (EditableMonitoringAnswer)monitoringAnswer;
                        foreach (
                            ShareOfShelfMonitoringCategoryQuestion question in
                                blMonitoringCategoryQuestions.Where(
                                    x => x.DataType.Equals(MonitoringCategoryQuestionDataType.ShareOfShelf))
                            )
                        {
                            LoadEditableMonitoringProductCategories(editableMonitoringAnswer,
                                editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCategories,
                                question);
                        }
                    }
                }
            });
            // The presenter receives the list sorted by Difference plus its count, both taken
            // after loading completes.
            return new CollectionPresenter<ExceptionShareOfShelfProductCategory>(
                _exceptionShareOfShelfProductCategories.OrderBy(x => x.Difference),
                _exceptionShareOfShelfProductCategories.Count);
        }


        /// <summary>
        /// Walks a historical category tree depth first. It loads each level through a filter built
        /// for the question, adds the categories whose target is an exception with a current value,
        /// then recurses into each category's children. Recursion ends at a level with no items.
        /// </summary>
        private void LoadHistoricalMonitoringProductCategories(HistoricalMonitoringAnswer historicalMonitoringAnswer,
            HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection,
            ShareOfShelfMonitoringCategoryQuestion question)
        {

            var builder = new MonitoringProductCategoryCollectionFilterBuilder();
            builder.FilterProductCategoriesWithTargetOfSubtreeIs(question, true);
            historicalMonitoringProductCategoryCollection.LoadItems(builder);

            foreach (var historicalMonitoringProductCategory in historicalMonitoringProductCategoryCollection)
            {
                // A category without a target for this question gets null and adds nothing, but
                // its children are still visited.
                var target = historicalMonitoringProductCategory.GetTarget(question);

                if (target != null && target.IsException)
                {
                    // Never use a specific difference, just if it exists
                    if(target.CurrentValue.HasValue)
                    _exceptionShareOfShelfProductCategories.Add(new ExceptionShareOfShelfProductCategory(
                        historicalMonitoringAnswer, historicalMonitoringProductCategory,
                        (ShareOfShelfMonitoringTargetException)target));
                }
                // Children are visited whether or not the parent was added, so exceptions deep in
                // the tree are found under parents that are not exceptions.
                LoadHistoricalMonitoringProductCategories(historicalMonitoringAnswer,
                    historicalMonitoringProductCategory.MonitoringProductCategoryChildren, question);
            }
        }

        /// <summary>
        /// Performs the same depth-first walk as the historical loader, but over editable
        /// categories. It records EditableExceptionShareOfShelfProductCategory entries in the same
        /// shared list.
        /// </summary>
        private void LoadEditableMonitoringProductCategories(EditableMonitoringAnswer editableMonitoringAnswer,
           EditableMonitoringProductCategoryCollection editableMonitoringProductCategoryCollection,
            ShareOfShelfMonitoringCategoryQuestion question)
        {

            var builder = new MonitoringProductCategoryCollectionFilterBuilder();
            builder.FilterProductCategoriesWithTargetOfSubtreeIs(question, true);
            editableMonitoringProductCategoryCollection.LoadItems(builder);

            foreach (var editableMonitoringProductCategory in editableMonitoringProductCategoryCollection)
            {
                var target = editableMonitoringProductCategory.GetTarget(question);

                if (target != null && target.IsException)
                {
                    // Never use a specific difference, just if it exists
                    if(target.CurrentValue.HasValue)
                    _exceptionShareOfShelfProductCategories.Add(new EditableExceptionShareOfShelfProductCategory(
                        editableMonitoringAnswer, editableMonitoringProductCategory,
                        (ShareOfShelfMonitoringTargetException)target));
                }
                // Recurses into the child categories with the same answer and question.
                LoadEditableMonitoringProductCategories(editableMonitoringAnswer,
                    editableMonitoringProductCategory.MonitoringProductCategoryChildren, question);
            }
        }
    }
}
