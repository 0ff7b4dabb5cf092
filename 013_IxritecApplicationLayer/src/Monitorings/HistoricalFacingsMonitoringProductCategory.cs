/*
 * Presents one product category of a historical monitoring answer for a facings question, with
 * counts as integers. Values come from the business-layer category through
 * CustomTaskScheduler.Schedule delegates that fill captured locals read after the await. The
 * facings sum is requested with the AnswerBeforeAnswerFromDigitalMerchandising preference.
 * Comparison with another historical answer finds the same ProductCategoryInternalId there and
 * subtracts its sum. Children share this question, and the product list is filtered to products
 * whose answer is true.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class HistoricalFacingsMonitoringProductCategory : HistoricalMonitoringProductCategory
    {
        /// <summary>
        /// Business-layer category behind every value here; the base constructor gets the same
        /// object.
        /// </summary>
        readonly BusinessLayer.Monitorings.HistoricalMonitoringProductCategory _historicalMonitoringProductCategory;
        readonly FacingsMonitoringQuestion _facingsMonitoringQuestion;
        /// <summary>
        /// Historical answer this category was read from, handed to the repository when children
        /// are built.
        /// </summary>
        readonly HistoricalMonitoringAnswer _historicalMonitoringAnswer;

        internal HistoricalFacingsMonitoringProductCategory(BusinessLayer.Monitorings.HistoricalMonitoringProductCategory historicalMonitoringProductCategory, FacingsMonitoringQuestion facingsMonitoringQuestion, HistoricalMonitoringAnswer historicalMonitoringAnswer) : base(historicalMonitoringProductCategory, historicalMonitoringAnswer)
        {
            _historicalMonitoringProductCategory = historicalMonitoringProductCategory;
            _facingsMonitoringQuestion = facingsMonitoringQuestion;
            _historicalMonitoringAnswer = historicalMonitoringAnswer;
        }

        /// <summary>
        /// Sum of facings answers for this question across the category, requested with the
        /// AnswerBeforeAnswerFromDigitalMerchandising preference; the result stays null if the
        /// business layer returns null.
        /// </summary>
        public async Task<int?> GetAnswerSumAsync()
        {
            int? result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _historicalMonitoringProductCategory.GetAnswerSum(_facingsMonitoringQuestion.BlFacingsMonitoringQuestion, BusinessLayer.Monitorings.PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising); });

            return result;
        }

        public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
        {
            var result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _historicalMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_facingsMonitoringQuestion.BlFacingsMonitoringQuestion); });

            return result;
        }

        /// <summary>
        /// Reads the child collection on the scheduler and lets the repository wrap each child. The
        /// factory reuses this facings question and the answer the repository supplies.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalFacingsMonitoringProductCategory>> GetChildrenAsync()
        {
            BusinessLayer.Monitorings.HistoricalMonitoringProductCategoryCollection monitoringProductCategoryChildren = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { monitoringProductCategoryChildren = _historicalMonitoringProductCategory.MonitoringProductCategoryChildren; });

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForQuestionAsync<HistoricalFacingsMonitoringProductCategory, FacingsMonitoringQuestion>(_historicalMonitoringAnswer, monitoringProductCategoryChildren, _facingsMonitoringQuestion, (category, answer) => new HistoricalFacingsMonitoringProductCategory(category, _facingsMonitoringQuestion, answer));
        }

        /// <summary>
        /// Returns the facings sum that the given historical answer holds for the category with the
        /// same ProductCategoryInternalId, taking the first match. The result is null when that
        /// answer has no such category.
        /// </summary>
        public async Task<int?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            int? result = null;
            var historicalProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_facingsMonitoringQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _historicalMonitoringProductCategory.ProductCategoryInternalId);
            if (historicalProductCategory != null)
            {
                result = await historicalProductCategory.GetAnswerSumAsync();
            }

            return result;
        }

        /// <summary>
        /// Integer difference with missing sums counted as zero. For example, 12 facings here
        /// against 9 in the other answer give 3, and a null here against 9 gives -9.
        /// </summary>
        public async Task<int> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var currentAnswer = await GetAnswerSumAsync();
            var currentHistoricalResult = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);
            return (currentAnswer ?? 0) - (currentHistoricalResult ?? 0);
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _historicalMonitoringProductCategory.GetProductCountOfSubtree(true, _facingsMonitoringQuestion.BlFacingsMonitoringQuestion); });

            return result;
        }

        public async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetProductsAsync()
        {
            return await GetHistoricalMonitoringProductsAsync();
        }

        /// <summary>
        /// Adds a filter on the given builder that keeps only products whose answer to this facings
        /// question is true, before LoadItems runs with that filter and the given sorting. It then
        /// returns the loaded collection object itself.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<BusinessLayer.Monitorings.HistoricalMonitoringProduct> GetHistoricalMonitoringProducts(BusinessLayer.Monitorings.MonitoringProductCollectionFilterBuilder filterBuilder, BusinessLayer.Monitorings.MonitoringProductSortingBuilder sortingBuilder, BusinessLayer.Monitorings.HistoricalMonitoringProductCollection historicalMonitoringProductCollection)
        {
            filterBuilder.FilterMonitoringProductsWhereAnswerIs(true, _facingsMonitoringQuestion.BlFacingsMonitoringQuestion);
            historicalMonitoringProductCollection.LoadItems(filterBuilder, sortingBuilder);
            return historicalMonitoringProductCollection;
        }
    }
}
