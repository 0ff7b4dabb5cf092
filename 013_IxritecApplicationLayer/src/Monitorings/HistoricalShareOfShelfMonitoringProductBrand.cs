/*
 * Presents one business-layer historical product brand for a share-of-shelf category question.
 * Answers and product counts come from synchronous business-layer calls run through
 * CustomTaskScheduler.Schedule. The trend compares this answer with the same brand's answer in
 * another historical answer, found by fetching all brands for the question there and matching by
 * ProductBrandInternalId.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    using System.Linq;
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Core.Presenters;
    using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
    using Ixritec.BusinessLayer.Monitorings;
    using ShareOfShelfMonitoringCategoryQuestion = Ixritec.ApplicationLayer.Monitorings.CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion;

    internal class HistoricalShareOfShelfMonitoringProductBrand : IShareOfShelfMonitoringProductBrand
    {
        /// <summary>
        /// Business-layer brand; its ProductBrandInternalId identifies this wrapper both for
        /// equality and for finding the brand in other answers.
        /// </summary>
        private readonly HistoricalMonitoringProductBrand       _blBrand;
        private readonly ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;
        /// <summary>
        /// Historical answer the brand belongs to; GetChildrenAsync passes it to the repository
        /// when building subbrand wrappers.
        /// </summary>
        private readonly HistoricalMonitoringAnswer             _answer;

        internal HistoricalShareOfShelfMonitoringProductBrand(HistoricalMonitoringProductBrand productBrand, ShareOfShelfMonitoringCategoryQuestion sosQuestion, HistoricalMonitoringAnswer historicalAnswer)
        {
            _blBrand                           = productBrand;
            _shareOfShelfMonitoringCategoryQuestion = sosQuestion;
            _answer                                 = historicalAnswer;
        }

        public int ProductBrandInternalId => _blBrand.ProductBrandInternalId;

        public string Name => _blBrand.Name;

        internal HistoricalMonitoringProductBrand BlMonitoringProductBrand => _blBrand;

        /// <summary>
        /// Matches only the editable and historical brand wrappers, by ProductBrandInternalId; any
        /// other implementation of the interface, or null, yields false.
        /// </summary>
        public bool EqualsProductBrand(IShareOfShelfMonitoringProductBrand productBrand)
        {
            var result = false;
            if (productBrand is EditableShareOfShelfMonitoringProductBrand editable)
            {
                result = editable.BlMonitoringProductBrand.ProductBrandInternalId == _blBrand.ProductBrandInternalId;
            }
            else if (productBrand is HistoricalShareOfShelfMonitoringProductBrand historical)
            {
                result = historical.BlMonitoringProductBrand.ProductBrandInternalId == _blBrand.ProductBrandInternalId;
            }

            return result;
        }

        public async Task<decimal?> GetAnswerAsync()
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() => result = _blBrand.GetAnswer(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion));
            return result;
        }

        public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;

            // Each candidate tests itself against this instance, so a match needs an equal
            // ProductBrandInternalId; no match leaves the result null.
            var historicalMonitoringProductBrand = (await MonitoringProductBrandRepository.GetAllProductBrandsAsync(_shareOfShelfMonitoringCategoryQuestion, historicalMonitoringAnswer)).FirstOrDefault(x => x.EqualsProductBrand(this));

            if (historicalMonitoringProductBrand != null)
            {
                result = await historicalMonitoringProductBrand.GetAnswerAsync();
            }

            return result;
        }

        public async Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>> GetChildrenAsync()
        {
            // The children are handed over as a lambda, so reading MonitoringProductBrandChildren
            // is left to the repository to invoke.
            return await MonitoringProductBrandRepository.GetProductBrandSubbrandsAsync(_shareOfShelfMonitoringCategoryQuestion, _answer, () => BlMonitoringProductBrand.MonitoringProductBrandChildren);
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;
            // The count is asked without passing the question.
            await CustomTaskScheduler.Schedule(() => result = _blBrand.GetProductCountOfSubtree());
            return result;
        }

        /// <summary>
        ///     Calculates the trend of <seealso cref="GetAnswerAsync" />.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var answer     = await GetAnswerAsync();
            var bHistorial = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);

            // Missing values count as 0: current 30 and historical 25 give 5, and no current
            // answer with historical 10 gives -10.
            return (answer ?? 0) - (bHistorial ?? 0);
        }
    }
}
