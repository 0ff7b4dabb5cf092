/*
 * Adapts a business-layer product codelist to IShareOfShelfMonitoringProductCodelist for one
 * share-of-shelf question. Current answers and product counts come from the business-layer
 * codelist through the task scheduler. The historical answer is found by loading all codelists of
 * a historical answer and picking the one equal to this instance, and the trend subtracts it from
 * the current answer.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;

namespace Ixritec.ApplicationLayer.Monitorings
{
    internal class EditableShareOfShelfMonitoringProductCodelist : IShareOfShelfMonitoringProductCodelist
    {
        /// <summary>
        /// Business-layer codelist that supplies the id, name, answer and product count, and serves
        /// as the identity used in EqualsProductCodelist.
        /// </summary>
        readonly BusinessLayer.Monitorings.EditableMonitoringProductCodelist _blCodelist;
        readonly ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;

        internal EditableShareOfShelfMonitoringProductCodelist(BusinessLayer.Monitorings.EditableMonitoringProductCodelist productCodelist, ShareOfShelfMonitoringCategoryQuestion sosQuestion)
        {
            _blCodelist = productCodelist;
            _shareOfShelfMonitoringCategoryQuestion = sosQuestion;
        }

        public int CodelistItemInternalId => _blCodelist.CodelistItemInternalId;

        public string Name => _blCodelist.Value;

        internal BusinessLayer.Monitorings.EditableMonitoringProductCodelist BlMonitoringProductCodelist => _blCodelist;

        /// <summary>
        /// Compares by business-layer codelist and accepts both the editable and the historical
        /// implementation; any other implementation, or null, gives false. The Equals of the other
        /// side's business-layer object is called with this instance's codelist.
        /// </summary>
        public bool EqualsProductCodelist(IShareOfShelfMonitoringProductCodelist productCodelist)
        {
            var result = false;
            var productCodelistFact = productCodelist as EditableShareOfShelfMonitoringProductCodelist;
            if (productCodelistFact != null)
            {
                result = productCodelistFact.BlMonitoringProductCodelist.Equals(_blCodelist);
            }
            else
            {
                var prodHistoricalMRPCodelistFact = productCodelist as HistoricalShareOfShelfMonitoringProductCodelist;
                if (prodHistoricalMRPCodelistFact != null)
                {
                    result = prodHistoricalMRPCodelistFact.BlMonitoringProductCodelist.Equals(_blCodelist);
                }
            }

            return result;
        }

        public async Task<decimal?> GetAnswerAsync()
        {
            decimal? result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _blCodelist.GetAnswer(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion); });

            return result;
        }

        /// <summary>
        /// Loads every codelist of the historical answer for this question and asks each to compare
        /// itself with this instance through EqualsProductCodelist. It takes the first match, and
        /// returns null when none matches or the match has no answer.
        /// </summary>
        public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;
            var actualCodelist = (await MonitoringProductCodelistRepository.GetAllProductCodelistAsync(_shareOfShelfMonitoringCategoryQuestion, historicalMonitoringAnswer)).FirstOrDefault(x => x.EqualsProductCodelist(this));
            if (actualCodelist != null)
            {
                result = await actualCodelist.GetAnswerAsync();
            }

            return result;
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _blCodelist.GetProductCountOfSubtree(); });

            return result;
        }

        /// <summary>
        /// Missing answers count as zero, so a current 10 with no historical value yields 10, and
        /// the reverse yields -10.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var currentAnswer = await GetAnswerAsync();
            var currentHistoricalResult = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);
            return (currentAnswer ?? 0) - (currentHistoricalResult ?? 0);
        }
    }
}
