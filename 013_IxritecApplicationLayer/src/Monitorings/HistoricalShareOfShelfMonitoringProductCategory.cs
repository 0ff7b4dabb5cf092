/*
 * Wraps one business-layer historical product category for a share-of-shelf category question,
 * following the same pattern as the out-of-stock category: each synchronous business-layer read
 * runs inside CustomTaskScheduler.Schedule and the captured value is returned after the await.
 * Values from another historical answer are found by looking up the category with the same
 * ProductCategoryInternalId in that answer's category list. Children become new wrappers sharing
 * this question, built through the repository's category-question path. The product list is always
 * empty.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Core.Presenters;
    using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
    using Ixritec.BusinessLayer.Monitorings;
    using ShareOfShelfMonitoringCategoryQuestion = Ixritec.ApplicationLayer.Monitorings.CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion;

    public class HistoricalShareOfShelfMonitoringProductCategory : HistoricalMonitoringProductCategory
    {
        /// <summary>
        /// Business-layer category that all reads go to; it is also passed to the base class.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory _historicalMonitoringProductCategory;
        /// <summary>
        /// Question whose BlShareOfShelfMonitoringCategoryQuestion is given to each business-layer
        /// call that takes a question.
        /// </summary>
        private readonly ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;
        /// <summary>
        /// Answer passed on to the repository when child categories are wrapped.
        /// </summary>
        private readonly HistoricalMonitoringAnswer             _historicalMonitoringAnswer;

        internal HistoricalShareOfShelfMonitoringProductCategory(Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory historicalMonitoringProductCategory, 
                                                                 ShareOfShelfMonitoringCategoryQuestion     shareOfShelfMonitoringCategoryQuestion, 
                                                                 HistoricalMonitoringAnswer                 historicalMonitoringAnswer) : 
            base(historicalMonitoringProductCategory, 
                 historicalMonitoringAnswer)
        {
            _historicalMonitoringProductCategory     = historicalMonitoringProductCategory;
            _shareOfShelfMonitoringCategoryQuestion = shareOfShelfMonitoringCategoryQuestion;
            _historicalMonitoringAnswer              = historicalMonitoringAnswer;
        }

        public async Task<decimal?> GetAnswerAsync()
        {
            decimal? result = null;

            // Null when the business layer returns no answer for this category.
            await CustomTaskScheduler.Schedule(() => result = _historicalMonitoringProductCategory.GetAnswer(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion));

            return result;
        }

        public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
        {
            var result = 0;

            await CustomTaskScheduler.Schedule(() => result = _historicalMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion));

            return result;
        }

        public async Task<MonitoringShareOfShelfTarget> GetTargetAsync()
        {
            MonitoringShareOfShelfTarget result = null;

            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                   // A null target gives a null result; a target with
                                                   // IsException set must be a
                                                   // ShareOfShelfMonitoringTargetException, otherwise
                                                   // the cast throws InvalidCastException.
                                                   var target = _historicalMonitoringProductCategory.GetTarget(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion);

                                                   if (target != null)
                                                   {
                                                       result = target.IsException
                                                                    ? new MonitoringShareOfShelfTargetException((ShareOfShelfMonitoringTargetException)target)
                                                                    : new MonitoringShareOfShelfTarget(target);
                                                   }
                                               });

            return result;
        }

        public async Task<MonitoringShareOfShelfTarget> GetHistoricalTargetAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            MonitoringShareOfShelfTarget result = null;

            // Fetches every category of the other answer for this question and picks the one with
            // this ProductCategoryInternalId; returns null when none matches.
            var historicalMonitoringProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_shareOfShelfMonitoringCategoryQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _historicalMonitoringProductCategory.ProductCategoryInternalId);

            if (historicalMonitoringProductCategory != null)
            {
                result = await historicalMonitoringProductCategory.GetTargetAsync();
            }

            return result;
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;

            // Called without the question, unlike the out-of-stock category.
            await CustomTaskScheduler.Schedule(() => result = _historicalMonitoringProductCategory.GetProductCountOfSubtree());

            return result;
        }

        public async Task<CollectionPresenter<HistoricalShareOfShelfMonitoringProductCategory>> GetChildrenAsync()
        {
            HistoricalMonitoringProductCategoryCollection monitoringProductCategoryChildren = null;

            // The child collection is read through the scheduler, then the repository's
            // category-question method turns each child into a wrapper via the factory lambda,
            // with this question and the answer the repository supplies.
            await CustomTaskScheduler.Schedule(() => monitoringProductCategoryChildren = _historicalMonitoringProductCategory.MonitoringProductCategoryChildren);

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForCategoryQuestionAsync<HistoricalShareOfShelfMonitoringProductCategory, ShareOfShelfMonitoringCategoryQuestion>(_historicalMonitoringAnswer, monitoringProductCategoryChildren, _shareOfShelfMonitoringCategoryQuestion,
                                                                                                                                                                                                          (category, answer) => new HistoricalShareOfShelfMonitoringProductCategory(category, _shareOfShelfMonitoringCategoryQuestion, answer));
        }

        public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;

            // Same match as GetHistoricalTargetAsync; yields the answer of the matched category,
            // or null when none matches or it has no answer.
            var historicalMonitoringProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_shareOfShelfMonitoringCategoryQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _historicalMonitoringProductCategory.ProductCategoryInternalId);

            if (historicalMonitoringProductCategory != null)
            {
                result = await historicalMonitoringProductCategory.GetAnswerAsync();
            }

            return result;
        }

        /// <summary>
        ///     Calculates the trend of <seealso cref="GetAnswerAsync" />.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var answer     = await GetAnswerAsync();
            var bHistorial = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);

            // Null on either side counts as 0, so current 18.5 against historical 20 gives -1.5.
            return (answer ?? 0) - (bHistorial ?? 0);
        }

        /// <summary>
        /// The filter builder, sorting builder and collection are ignored and the collection is
        /// never loaded, so callers always receive an empty sequence.
        /// </summary>
        protected override IEnumerable<Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProduct> GetHistoricalMonitoringProducts(MonitoringProductCollectionFilterBuilder  filterBuilder,
                                                                                                    MonitoringProductSortingBuilder          sortingBuilder,
                                                                                                    HistoricalMonitoringProductCollection    historicalMonitoringProductCollection)
        {
            // SOS has no Products
            return new Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProduct[] { };
        }
    }
}
