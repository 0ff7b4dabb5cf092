/*
 * Presents one codelist item of a historical monitoring answer as a read-only hierarchy node. Its
 * own answers come from the business-layer codelist item through CustomTaskScheduler.Schedule. Its
 * totals are flat: no child items are loaded for a codelist item, so a sum only adds the answers
 * of the products that HistoricalMonitoringProductCodelist.GetDirectChildProductsAsync returns.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Questions;

    internal class HistoricalCodelistHierarchyNode : IReadOnlyHierarchyNode
    {
        private readonly HistoricalMonitoringProductCodelist _codelist;

        public HistoricalCodelistHierarchyNode(HistoricalMonitoringProductCodelist codelist, int prodCount, int subNodeCount)
        {
            this._codelist = codelist;
            this.ProductCount = prodCount;
            this.SubNodeCount = subNodeCount;
        }

        /// <summary>
        /// Id and name come from the item's CodelistItemInternalId and Value, not from any product
        /// data.
        /// </summary>
        public int InternalId => this._codelist.CodelistItemInternalId;

        public string Name => this._codelist.Value;

        public int ProductCount { get; }

        public int SubNodeCount { get; }

        public MonitoringHierarchyNodeType NodeType => MonitoringHierarchyNodeType.Category;

        internal HistoricalMonitoringProductCodelist Codelist => this._codelist;

        public async Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question)
        {
            decimal? result = null;

            await CustomTaskScheduler.Schedule(new System.Action(() => result = this._codelist.BlMonitoringProductCodelist.GetAnswer(question.BlLinearSpaceMonitoringQuestion)));

            return result;
        }

        public async Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question)
        {
            int? result = null;

            // The result stays null when the business layer has no facings answer for this item.
            await CustomTaskScheduler.Schedule(new System.Action(() => result = this._codelist.BlMonitoringProductCodelist.GetAnswer(question.BlFacingsMonitoringQuestion)));

            return result;
        }

        /// <summary>
        /// Ignores the item's own answer and returns the sum over its products. With no matching
        /// products the result is 0.
        /// </summary>
        public async Task<decimal> GetSumOfLinearSpaceAsync(LinearSpaceMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNode(this._codelist, question);
        }

        public async Task<int> GetSumOfFacingsAsync(FacingsMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNode(this._codelist, question);
        }

        /// <summary>
        /// Example: products answering 4.5, null and 1.5 give 6.0, because the null answer adds
        /// nothing.
        /// </summary>
        private async Task<decimal> GetTotalSpaceSumForNode(HistoricalMonitoringProductCodelist codelist, LinearSpaceMonitoringQuestion question)
        {
            decimal productsResult = 0;
            var children = await codelist.GetDirectChildProductsAsync();
            foreach (var childProduct in children)
            {
                var answer = await childProduct.GetAnswerAsync(question);
                if (answer.HasValue)
                {
                    productsResult += answer.Value;
                }
            }

            return productsResult;
        }

        /// <summary>
        /// Same flat sum over products, in int facings.
        /// </summary>
        private async Task<int> GetTotalSpaceSumForNode(HistoricalMonitoringProductCodelist codelist, FacingsMonitoringQuestion question)
        {
            var productsResult = 0;
            var children = await codelist.GetDirectChildProductsAsync();
            foreach (var childProduct in children)
            {
                var answer = await childProduct.GetAnswerAsync(question);
                if (answer.HasValue)
                {
                    productsResult += answer.Value;
                }
            }

            return productsResult;
        }
    }
}
