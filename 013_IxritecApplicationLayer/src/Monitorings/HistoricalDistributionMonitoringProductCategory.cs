/*
 * Presents one product category of a historical monitoring answer for a distribution question.
 * Values are read from the business-layer category inside CustomTaskScheduler.Schedule delegates,
 * with results captured into locals that are returned after the await. Comparisons against another
 * historical answer locate the same category there by ProductCategoryInternalId and subtract its
 * percentage answer from this one. Children are created through
 * MonitoringProductCategoryRepository with the same question. The product list is restricted by an
 * answer filter in the GetHistoricalMonitoringProducts override.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class HistoricalDistributionMonitoringProductCategory : HistoricalMonitoringProductCategory
    {
        /// <summary>
        /// Business-layer category behind every value here; the base constructor gets the same
        /// object.
        /// </summary>
        readonly BusinessLayer.Monitorings.HistoricalMonitoringProductCategory _historicalMonitoringProductCategory;
        /// <summary>
        /// Distribution question whose business-layer counterpart is passed to each answer, target
        /// and count call, and which is shared with every child.
        /// </summary>
        readonly DistributionMonitoringQuestion _distributionMonitoringQuestion;
        /// <summary>
        /// Historical answer this category was read from, handed to the repository when children
        /// are built.
        /// </summary>
        readonly HistoricalMonitoringAnswer _historicalMonitoringAnswer;

        internal HistoricalDistributionMonitoringProductCategory(BusinessLayer.Monitorings.HistoricalMonitoringProductCategory historicalMonitoringProductCategory, DistributionMonitoringQuestion distributionMonitoringQuestion, HistoricalMonitoringAnswer historicalMonitoringAnswer)
            : base(historicalMonitoringProductCategory, historicalMonitoringAnswer)
        {
            _historicalMonitoringProductCategory = historicalMonitoringProductCategory;
            _distributionMonitoringQuestion = distributionMonitoringQuestion;
            _historicalMonitoringAnswer = historicalMonitoringAnswer;
        }

        /// <summary>
        /// Percentage answer stored for this question in this historical answer; it stays null if
        /// the business-layer value is null.
        /// </summary>
        public async Task<decimal?> GetPercentageAnswerAsync()
        {
            decimal? result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _historicalMonitoringProductCategory.GetAnswer(_distributionMonitoringQuestion.BlDistributionMonitoringQuestion); });

            return result;
        }

        /// <summary>
        /// Number of target exceptions in this category's subtree for this question, computed by
        /// the business layer.
        /// </summary>
        public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
        {
            var result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _historicalMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_distributionMonitoringQuestion.BlDistributionMonitoringQuestion); });

            return result;
        }

        /// <summary>
        /// A target with IsException set is cast to DistributionMonitoringTargetException and
        /// wrapped as MonitoringDistributionTargetException. Any other target becomes a plain
        /// MonitoringDistributionTarget, and a null target gives null.
        /// </summary>
        public async Task<MonitoringDistributionTarget> GetTargetAsync()
        {
            MonitoringDistributionTarget result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate
            {
                var blMonitoringDistributionTarget = _historicalMonitoringProductCategory.GetTarget(_distributionMonitoringQuestion.BlDistributionMonitoringQuestion);
                if (blMonitoringDistributionTarget != null)
                {
                    result = blMonitoringDistributionTarget.IsException ? new MonitoringDistributionTargetException((BusinessLayer.Monitorings.DistributionMonitoringTargetException)blMonitoringDistributionTarget) : new MonitoringDistributionTarget(blMonitoringDistributionTarget);
                }
            });

            return result;
        }

        /// <summary>
        /// Finds the category with the same ProductCategoryInternalId in the given historical
        /// answer and returns the first match's target. The result is null if the answer has no
        /// such category.
        /// </summary>
        public async Task<MonitoringDistributionTarget> GetHistoricalTargetAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            MonitoringDistributionTarget result = null;
            var historicalProduct = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_distributionMonitoringQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _historicalMonitoringProductCategory.ProductCategoryInternalId);
            if (historicalProduct != null)
            {
                result = await historicalProduct.GetTargetAsync();
            }

            return result;
        }

        /// <summary>
        /// Reads the child collection on the scheduler, then lets the repository wrap each child
        /// with the factory. The factory reuses this question and takes the answer the repository
        /// passes in.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalDistributionMonitoringProductCategory>> GetChildrenAsync()
        {
            BusinessLayer.Monitorings.HistoricalMonitoringProductCategoryCollection monitoringProductCategoryChildren = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { monitoringProductCategoryChildren = _historicalMonitoringProductCategory.MonitoringProductCategoryChildren; });

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForQuestionAsync<HistoricalDistributionMonitoringProductCategory, DistributionMonitoringQuestion>(_historicalMonitoringAnswer, monitoringProductCategoryChildren, _distributionMonitoringQuestion, (category, answer) => new HistoricalDistributionMonitoringProductCategory(category, _distributionMonitoringQuestion, answer));
        }

        /// <summary>
        /// Percentage answer that another historical answer holds for this category, matched by
        /// ProductCategoryInternalId. The result is null when the category is absent or has no
        /// answer.
        /// </summary>
        public async Task<decimal?> GetHistoricalPercentageAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;
            var historicalProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_distributionMonitoringQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _historicalMonitoringProductCategory.ProductCategoryInternalId);
            if (historicalProductCategory != null)
            {
                result = await historicalProductCategory.GetPercentageAnswerAsync();
            }

            return result;
        }

        /// <summary>
        /// This answer's percentage minus the other answer's, with either side missing counted as
        /// zero. For example, 55.0 here and 40.0 there give 15.0, and a missing value here with
        /// 40.0 there gives -40.0.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var currentAnswer = await GetPercentageAnswerAsync();
            var currentHistoricalResult = await GetHistoricalPercentageAnswerAsync(historicalMonitoringAnswer);
            return (currentAnswer ?? 0) - (currentHistoricalResult ?? 0);
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _historicalMonitoringProductCategory.GetProductCountOfSubtree(true, _distributionMonitoringQuestion.BlDistributionMonitoringQuestion); });

            return result;
        }

        public async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetProductsAsync()
        {
            return await GetHistoricalMonitoringProductsAsync();
        }

        /// <summary>
        /// Adds a filter on the builder it receives, keeping only products whose answer to this
        /// distribution question is true. It then loads the collection with that filter and the
        /// given sorting and returns the same collection object. The filter is added before
        /// LoadItems so that the load receives it.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<BusinessLayer.Monitorings.HistoricalMonitoringProduct> GetHistoricalMonitoringProducts(BusinessLayer.Monitorings.MonitoringProductCollectionFilterBuilder filterBuilder, BusinessLayer.Monitorings.MonitoringProductSortingBuilder sortingBuilder, BusinessLayer.Monitorings.HistoricalMonitoringProductCollection historicalMonitoringProductCollection)
        {
            filterBuilder.FilterMonitoringProductsWhereAnswerIs(true, _distributionMonitoringQuestion.BlDistributionMonitoringQuestion);
            historicalMonitoringProductCollection.LoadItems(filterBuilder, sortingBuilder);
            return historicalMonitoringProductCollection;
        }
    }
}
