/*
 * Builds the facings figures for a shelf audit from the base class's analysed and historical
 * monitoring answers. It supplies the user-action choices, a per-visit count of target exceptions,
 * a trend, and a list of exception products. Every data-layer step runs inside a
 * CustomTaskScheduler.Schedule lambda, which fills a local or field that is read after the await.
 * The counting methods sum GetTargetExceptionCount over the Facings questions of each answer.
 * GetExceptionProductsAsync resets the shared _exceptionFacingsProduct list, and its two private
 * loaders append to that list.
 */
namespace Ixritec.ApplicationLayer.ShelfAudits
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BusinessLayer.Activities;
    using BusinessLayer.Infrastructure;
    using BusinessLayer.Monitorings;
    using Codelists;
    using Core.AyncSupport;
    using Core.Presenters;
    using Monitorings;
    using MonitoringQuestionDataType = Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType;

    public class ShelfAuditFacingsKeyPerformanceIndicator : ShelfAuditKeyPerformanceIndicator
    {
        /// <summary>
        /// Holds the result list for GetExceptionProductsAsync; that method assigns a new empty
        /// list on every call, and the two loader methods only append to it, so they must run after
        /// that assignment.
        /// </summary>
        private List<ExceptionFacingsProduct> _exceptionFacingsProduct;

        internal ShelfAuditFacingsKeyPerformanceIndicator(CustomerActivity customerActivity,
            IEnumerable<IMonitoringAnswer> analysedMonitoringAnswer) : base(customerActivity, analysedMonitoringAnswer)
        {
        }

        public override KeyPerformanceIndicatorType Type => KeyPerformanceIndicatorType.Facings;

        /// <summary>
        /// Wraps each available facings user action in a CodelistItem; the list is filled inside
        /// the scheduled lambda and is only wrapped in a presenter after the await completes.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            var userActions = new List<CodelistItem>();

            await
                CustomTaskScheduler.Schedule(() =>
            {
                var facingsUserActions = FacingsMonitoringTargetException.AvailableUserActions;
                facingsUserActions.LoadItems();
                foreach (var item in facingsUserActions)
                {
                    userActions.Add(new CodelistItem(item));
                }
            });

            return new CollectionPresenter<CodelistItem>(userActions);
        }

        /// <summary>
        /// Produces one entry per earlier closed visit, newest first, pairing the visit's start
        /// with the total facings exceptions recorded on it; visits without a Start are skipped,
        /// while visits with no exceptions still appear with 0.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalException>> GetHistoricalExceptionAsync()
        {
            var historicalExceptions = new List<HistoricalException>();

            // Each visit gets its own scheduled task, and these are awaited one after another, so
            // entries are added in the order GetHistoricalActivities returns them.
            foreach (var customerActivity in await GetHistoricalActivities(false))
            {
                await
                    CustomTaskScheduler.Schedule(() =>
                {
                    if (customerActivity.Start != null)
                    {
                        // Sums across every historical answer filled on this visit; for example,
                        // two answers with 3 and 1 exceptions give an entry of 4.
                        var numberOfExceptions = 0;
                        foreach (var historicalMonitoring in GetHistoricalMonitoringAnswers(customerActivity))
                        {
                            var monitoringQuestionCollection = historicalMonitoring.MonitoringDefinition.MonitoringQuestions;
                            // Questions are loaded on demand; only Facings questions
                            // contribute, and each one adds its own target exception count.
                            if (!monitoringQuestionCollection.IsLoaded)
                            {
                                monitoringQuestionCollection.LoadItems();
                            }

                            foreach (var question in monitoringQuestionCollection.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Facings)))
                            {
                                numberOfExceptions += historicalMonitoring.GetTargetExceptionCount((FacingsMonitoringQuestion) question);
                            }
                        }

                        historicalExceptions.Add(new HistoricalException(customerActivity.Start.Value, numberOfExceptions));
                    }
                });
            }

            return new CollectionPresenter<HistoricalException>(historicalExceptions);
        }

        /// <summary>
        /// Returns the current exception count minus the previous visit's; for example, 5 last time
        /// and 3 now gives -2, and with no previous visit the last count stays 0, so the trend
        /// equals the current count.
        /// </summary>
        public async Task<int> GetTrendAsync()
        {
            var lastActivityCountExceptions = 0;
            var currentActivityCountExceptions = 0;

            var historicalActivities = await GetHistoricalActivities(true);
            // With onlyFirst set to true, the list holds at most the most recent earlier visit, so
            // this is null when there is none.
            var historicalActivity = historicalActivities.FirstOrDefault();
            var monitoringAnswers = await GetMonitoringAnswerAnalysedAsync();
            await
                CustomTaskScheduler.Schedule(() =>
            {
                if (historicalActivity != null)
                {
                    foreach (var historicalMonitoring in GetHistoricalMonitoringAnswers(historicalActivity))
                    {
                        var monitoringQuestionCollection = historicalMonitoring.MonitoringDefinition.MonitoringQuestions;
                        if (!monitoringQuestionCollection.IsLoaded)
                        {
                            monitoringQuestionCollection.LoadItems();
                        }

                        foreach (var question in monitoringQuestionCollection.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Facings)))
                        {
                            lastActivityCountExceptions += historicalMonitoring.GetTargetExceptionCount((FacingsMonitoringQuestion) question);
                        }
                    }
                }

                foreach (var monitoringAnswer in monitoringAnswers)
                {
                    var monitoringQuestionCollection = monitoringAnswer.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                    if (!monitoringQuestionCollection.IsLoaded)
                    {
                        monitoringQuestionCollection.LoadItems();
                    }
                    foreach (var question in monitoringQuestionCollection.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Facings)))
                    {
                        // IsReadOnly decides which business-layer answer type to cast to before
                        // counting; read-only answers are treated as historical and the rest as
                        // editable.
                        if (monitoringAnswer.BlMonitoringAnswer.IsReadOnly)
                        {
                            currentActivityCountExceptions += ((BusinessLayer.Monitorings.HistoricalMonitoringAnswer) monitoringAnswer.BlMonitoringAnswer).GetTargetExceptionCount((FacingsMonitoringQuestion) question);
                        }
                        else
                        {
                            currentActivityCountExceptions += ((BusinessLayer.Monitorings.EditableMonitoringAnswer) monitoringAnswer.BlMonitoringAnswer).GetTargetExceptionCount((FacingsMonitoringQuestion) question);
                        }
                    }

                }
            });

            return currentActivityCountExceptions - lastActivityCountExceptions;
        }

        /// <summary>
        /// The answers come from the base-class cache, editable ones are prepared before any
        /// products are read, and then every Facings question of each answer loads its exception
        /// products into the shared list.
        /// </summary>
        public async Task<CollectionPresenter<ExceptionFacingsProduct>> GetExceptionProductsAsync()
        {
            _exceptionFacingsProduct = new List<ExceptionFacingsProduct>();
            var monitoringAnswers = await GetMonitoringAnswerAnalysedAsync();
            // Preparation finishes for all editable answers before the scheduled loading starts
            // reading their product collections.
            await PrepareMonitoringsForEditAsync(monitoringAnswers);

            await
                CustomTaskScheduler.Schedule(() =>
            {
                foreach (var monitoringAnswer in monitoringAnswers)
                {
                    var monitoringQuestionCollection = monitoringAnswer.BlMonitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                    if (!monitoringQuestionCollection.IsLoaded)
                    {
                        monitoringQuestionCollection.LoadItems();
                    }

                    if (monitoringAnswer.BlMonitoringAnswer.IsReadOnly)
                    {
                        // This casts the application-layer wrapper, not BlMonitoringAnswer;
                        // GetMonitoringAnswerAnalysedAsync creates a HistoricalMonitoringAnswer
                        // wrapper exactly when IsReadOnly is true, so the cast matches.
                        var historicalMonitoringAnswer = (Monitorings.HistoricalMonitoringAnswer) monitoringAnswer;
                        foreach (var question in monitoringQuestionCollection.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Facings)))
                        {
                            LoadHistoricalMonitoringProducts(historicalMonitoringAnswer, historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts, (FacingsMonitoringQuestion) question);
                        }
                    }
                    else
                    {
                        var editableMonitoringAnswer = (Monitorings.EditableMonitoringAnswer) monitoringAnswer;
                        foreach (var question in monitoringQuestionCollection.Where(x => x.DataType.Equals(MonitoringQuestionDataType.Facings)))
                        {
                            LoadEditableMonitoringProducts(editableMonitoringAnswer, editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProducts, (FacingsMonitoringQuestion) question);
                        }
                    }
                }
            });

            // Sorts in ascending order of Difference, so products with differences of -4, -1 and 2
            // appear in that order; the count is passed separately as the total.
            return new CollectionPresenter<ExceptionFacingsProduct>(_exceptionFacingsProduct.OrderBy(x => x.Difference), _exceptionFacingsProduct.Count);
        }

        /// <summary>
        /// A product with several Facings questions can be added once per question it missed.
        /// </summary>
        private void LoadHistoricalMonitoringProducts(Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer, HistoricalMonitoringProductCollection historicalMonitoringProductCollection, FacingsMonitoringQuestion question)
        {
            // The collection is filtered to products with a target exception for this question and
            // sorted by name before loading, so additions keep product-name order within each
            // question.
            var monitoringProductCollectionFilterBuilder = new MonitoringProductCollectionFilterBuilder();
            monitoringProductCollectionFilterBuilder.FilterProductsWithTargetException(question);
            var monitoringProductSortingBuilder = new MonitoringProductSortingBuilder();
            monitoringProductSortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
            historicalMonitoringProductCollection.LoadItems(monitoringProductCollectionFilterBuilder, monitoringProductSortingBuilder);

            foreach (var products in historicalMonitoringProductCollection)
            {
                var target = products.GetTarget(question);
                // The target is checked again after filtering, and a product whose exception
                // target has no CurrentValue is left out.
                if (target != null && target.IsException)
                {
                    if (target.CurrentValue != null)
                    {
                        _exceptionFacingsProduct.Add(new ExceptionFacingsProduct( historicalMonitoringAnswer, products, (FacingsMonitoringTargetException)target));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the historical loader, but it wraps each hit in an
        /// EditableExceptionFacingsProduct tied to the editable answer; these go into the same list
        /// as historical hits.
        /// </summary>
        private void LoadEditableMonitoringProducts(Monitorings.EditableMonitoringAnswer editableMonitoringAnswer, EditableMonitoringProductCollection editableMonitoringProductCollection, FacingsMonitoringQuestion question)
        {
            var monitoringProductCollectionFilterBuilder = new MonitoringProductCollectionFilterBuilder();
            monitoringProductCollectionFilterBuilder.FilterProductsWithTargetException(question);
            var monitoringProductSortingBuilder = new MonitoringProductSortingBuilder();
            monitoringProductSortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
            editableMonitoringProductCollection.LoadItems(monitoringProductCollectionFilterBuilder, monitoringProductSortingBuilder);

            foreach (var editableProducts in editableMonitoringProductCollection)
            {
                var target = editableProducts.GetTarget(question);
                if (target != null && target.IsException)
                {
                    if (target.CurrentValue != null)
                    {
                        _exceptionFacingsProduct.Add(new EditableExceptionFacingsProduct( editableMonitoringAnswer, editableProducts, (FacingsMonitoringTargetException) target));
                    }
                }
            }
        }
    }
}
