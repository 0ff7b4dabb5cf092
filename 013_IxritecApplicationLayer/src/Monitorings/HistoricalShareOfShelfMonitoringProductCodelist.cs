/*
 * Presents one business-layer historical codelist item for a share-of-shelf category question. The
 * answer and product count come from synchronous business-layer calls run through
 * CustomTaskScheduler.Schedule. The trend subtracts the same item's answer in another historical
 * answer, found by fetching all codelist items for the question there and matching with
 * EqualsProductCodelist.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    using System.Linq;
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
    using Ixritec.BusinessLayer.Monitorings;
    using ShareOfShelfMonitoringCategoryQuestion = Ixritec.ApplicationLayer.Monitorings.CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion;

    internal class HistoricalShareOfShelfMonitoringProductCodelist : IShareOfShelfMonitoringProductCodelist
    {
        private readonly HistoricalMonitoringProductCodelist    _blCodelist;
        /// <summary>
        /// Only the question is kept and no answer, so this item offers no children lookup.
        /// </summary>
        private readonly ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;

        internal HistoricalShareOfShelfMonitoringProductCodelist(HistoricalMonitoringProductCodelist productCodelist,
                                                                 ShareOfShelfMonitoringCategoryQuestion sosQuestion)
        {
            _blCodelist                          = productCodelist;
            _shareOfShelfMonitoringCategoryQuestion = sosQuestion;
        }

        public int CodelistItemInternalId => _blCodelist.CodelistItemInternalId;

        /// <summary>
        /// The display name is the codelist item's Value.
        /// </summary>
        public string Name => _blCodelist.Value;

        internal HistoricalMonitoringProductCodelist BlMonitoringProductCodelist => _blCodelist;

        /// <summary>
        /// Compares the business-layer objects with Equals rather than by CodelistItemInternalId;
        /// only editable and historical wrappers can match, and anything else or null gives false.
        /// </summary>
        public bool EqualsProductCodelist(IShareOfShelfMonitoringProductCodelist productCodelist)
        {
            var result = false;
            if (productCodelist is EditableShareOfShelfMonitoringProductCodelist editable)
            {
                result = editable.BlMonitoringProductCodelist.Equals(_blCodelist);
            }
            else if (productCodelist is HistoricalShareOfShelfMonitoringProductCodelist historical)
            {
                result = historical.BlMonitoringProductCodelist.Equals(_blCodelist);
            }

            return result;
        }

        public async Task<decimal?> GetAnswerAsync()
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() => result = _blCodelist.GetAnswer(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion));
            return result;
        }

        public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;

            // Each candidate compares itself with this instance; the first match wins, and no
            // match leaves the result null.
            var historicalMonitoringProductCodelist = (await MonitoringProductCodelistRepository.GetAllProductCodelistAsync(_shareOfShelfMonitoringCategoryQuestion, historicalMonitoringAnswer)).FirstOrDefault(x => x.EqualsProductCodelist(this));

            if (historicalMonitoringProductCodelist != null)
            {
                result = await historicalMonitoringProductCodelist.GetAnswerAsync();
            }

            return result;
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;
            // Asked without passing the question.
            await CustomTaskScheduler.Schedule(() => result = _blCodelist.GetProductCountOfSubtree());
            return result;
        }

        /// <summary>
        ///     Calculates the trend of <seealso cref="GetAnswerAsync" />.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var answer     = await GetAnswerAsync();
            var bHistorial = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);

            // Missing values count as 0, so current 7 against historical 4 gives 3.
            return (answer ?? 0) - (bHistorial ?? 0);
        }
    }
}
