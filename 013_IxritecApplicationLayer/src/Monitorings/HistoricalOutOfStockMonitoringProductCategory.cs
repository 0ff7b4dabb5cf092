/*
 * Wraps one business-layer historical product category for a single out-of-stock question and
 * exposes its values as awaitable calls. Each synchronous business-layer read runs inside
 * CustomTaskScheduler.Schedule, with the value written into a local captured by the lambda and
 * returned after the await. Comparison with another answer works by finding the category with the
 * same ProductCategoryInternalId in that answer's category list, and the trend subtracts that
 * value from the current one. Child categories are wrapped as new instances that share this
 * question, and the product list is limited to products whose answer to the question is true.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Core.Presenters;
    using Ixritec.ApplicationLayer.Monitorings.Questions;
    using Ixritec.BusinessLayer.Monitorings;
    using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;

    public class HistoricalOutOfStockMonitoringProductCategory : HistoricalMonitoringProductCategory
    {
        /// <summary>
        /// Business-layer category that every query is delegated to; the same object is also handed
        /// to the base class.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory _historicalMonitoringProductCategory;
        /// <summary>
        /// Question that every answer, target and count is asked for; its
        /// BlOutOfStockMonitoringQuestion is what the business layer receives.
        /// </summary>
        private readonly OutOfStockMonitoringQuestion        _outOfStockMonitoringQuestion;
        /// <summary>
        /// Answer this category belongs to; GetChildrenAsync passes it on so the child wrappers are
        /// built against the same answer.
        /// </summary>
        private readonly HistoricalMonitoringAnswer          _historicalMonitoringAnswer;

        internal HistoricalOutOfStockMonitoringProductCategory(Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory historicalMonitoringProductCategory, OutOfStockMonitoringQuestion outOfStockMonitoringQuestion, HistoricalMonitoringAnswer historicalMonitoringAnswer) :
            base(historicalMonitoringProductCategory, historicalMonitoringAnswer)
        {
            _historicalMonitoringProductCategory = historicalMonitoringProductCategory;
            _outOfStockMonitoringQuestion        = outOfStockMonitoringQuestion;
            _historicalMonitoringAnswer          = historicalMonitoringAnswer;
        }

        public async Task<decimal?> GetPercentageAnswerAsync()
        {
            decimal? result = null;

            // Stays null when the business layer has no answer for this category, so callers must
            // handle a missing percentage.
            await CustomTaskScheduler.Schedule(() => result = _historicalMonitoringProductCategory.GetAnswer(_outOfStockMonitoringQuestion.BlOutOfStockMonitoringQuestion));

            return result;
        }

        public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
        {
            var result = 0;

            await CustomTaskScheduler.Schedule(() => result = _historicalMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_outOfStockMonitoringQuestion.BlOutOfStockMonitoringQuestion));

            return result;
        }

        public async Task<MonitoringOutOfStockTarget> GetTargetAsync()
        {
            MonitoringOutOfStockTarget result = null;

            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                   // A null target leaves the result null; otherwise a
                                                   // target flagged IsException must be an
                                                   // OutOfStockMonitoringTargetException, or the cast
                                                   // throws InvalidCastException.
                                                   var target = _historicalMonitoringProductCategory.GetTarget(_outOfStockMonitoringQuestion.BlOutOfStockMonitoringQuestion);

                                                   if (target != null)
                                                   {
                                                       result = target.IsException
                                                                    ? new MonitoringOutOfStockTargetException((OutOfStockMonitoringTargetException)target)
                                                                    : new MonitoringOutOfStockTarget(target);
                                                   }
                                               });

            return result;
        }

        public async Task<MonitoringOutOfStockTarget> GetHistoricalTargetAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            MonitoringOutOfStockTarget result = null;

            // Finds this same category inside the other answer by ProductCategoryInternalId; if
            // that answer lacks it, the method returns null instead of throwing.
            var historicalMonitoringProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_outOfStockMonitoringQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _historicalMonitoringProductCategory.ProductCategoryInternalId);

            if (historicalMonitoringProductCategory != null)
            {
                result = await historicalMonitoringProductCategory.GetTargetAsync();
            }

            return result;
        }

        public async Task<CollectionPresenter<HistoricalOutOfStockMonitoringProductCategory>> GetChildrenAsync()
        {
            HistoricalMonitoringProductCategoryCollection monitoringProductCategoryChildren = null;

            // Only the read of the child collection goes through the scheduler; the repository
            // then builds one wrapper per child with the factory lambda, reusing this question and
            // the answer the repository supplies.
            await CustomTaskScheduler.Schedule(() => monitoringProductCategoryChildren = _historicalMonitoringProductCategory.MonitoringProductCategoryChildren);

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForQuestionAsync<HistoricalOutOfStockMonitoringProductCategory, OutOfStockMonitoringQuestion>(_historicalMonitoringAnswer, monitoringProductCategoryChildren, _outOfStockMonitoringQuestion,
                                                                                                                                                                                                  (category, answer) => new HistoricalOutOfStockMonitoringProductCategory(category, _outOfStockMonitoringQuestion, answer));
        }

        public async Task<decimal?> GetHistoricalPercentageAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;

            // Same lookup as GetHistoricalTargetAsync, but reads the percentage of the matched
            // category; the result is null if the category or its answer is missing.
            var historicalMonitoringProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_outOfStockMonitoringQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _historicalMonitoringProductCategory.ProductCategoryInternalId);

            if (historicalMonitoringProductCategory != null)
            {
                result = await historicalMonitoringProductCategory.GetPercentageAnswerAsync();
            }

            return result;
        }

        /// <summary>
        ///     Calculates the trend of <seealso cref="GetPercentageAnswerAsync" />.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var answer     = await GetPercentageAnswerAsync();
            var bHistorial = await GetHistoricalPercentageAnswerAsync(historicalMonitoringAnswer);

            // A missing value counts as 0, so current 40 and historical 35 give 5, while current
            // 12.5 with no historical value gives 12.5.
            return (answer ?? 0) - (bHistorial ?? 0);
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;

            // Unlike the share-of-shelf category, the count here is asked with true and this
            // question.
            await CustomTaskScheduler.Schedule(() => result = _historicalMonitoringProductCategory.GetProductCountOfSubtree(true, _outOfStockMonitoringQuestion.BlOutOfStockMonitoringQuestion));

            return result;
        }

        public async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetProductsAsync()
        {
            // Returns what the inherited GetHistoricalMonitoringProductsAsync builds; the
            // protected override below is the product-list step this class supplies.
            return await GetHistoricalMonitoringProductsAsync();
        }

        protected override IEnumerable<Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProduct> GetHistoricalMonitoringProducts(MonitoringProductCollectionFilterBuilder  filterBuilder,
                                                                                                    MonitoringProductSortingBuilder          sortingBuilder,
                                                                                                    HistoricalMonitoringProductCollection    historicalMonitoringProductCollection)
        {
            // Adds a filter to the caller's builder so only products whose answer to this question
            // is true remain; it has to be added before LoadItems, which reads the builder.
            filterBuilder.FilterMonitoringProductsWhereAnswerIs(true, _outOfStockMonitoringQuestion.BlOutOfStockMonitoringQuestion);

            historicalMonitoringProductCollection.LoadItems(filterBuilder, sortingBuilder);

            // Returns the same collection object the caller passed in, now loaded.
            return historicalMonitoringProductCollection;
        }
    }
}
