/*
 * Presents one brand of a historical monitoring answer as a read-only hierarchy node and answers
 * linear-space and facings questions for it. The brand's own answers come from the business-layer
 * brand, run through CustomTaskScheduler.Schedule. Totals walk the brand tree. Each child brand
 * contributes its own answer or, when it has none, the recursive total of its subtree, and the
 * brand's direct products add their answers. Every visited level loads its child brands and
 * products through HistoricalMonitoringProductBrand.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Questions;

    internal class HistoricalBrandHierarchyNode : IReadOnlyHierarchyNode
    {
        private readonly HistoricalMonitoringProductBrand _brand;

        /// <summary>
        /// ProductCount and SubNodeCount are stored as passed in. Nothing here counts them, so they
        /// stay whatever the caller computed.
        /// </summary>
        public HistoricalBrandHierarchyNode(HistoricalMonitoringProductBrand brand, int productCount, int subNodeCount)
        {
            this._brand = brand;
            this.ProductCount = productCount;
            this.SubNodeCount = subNodeCount;
        }

        public int InternalId => this._brand.ProductBrandInternalId;

        public string Name => this._brand.Name;

        public int ProductCount { get; }

        public int SubNodeCount { get; }

        public MonitoringHierarchyNodeType NodeType => MonitoringHierarchyNodeType.Brand;

        internal HistoricalMonitoringProductBrand Brand => this._brand;

        public async Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question)
        {
            decimal? result = null;

            // The lambda writes into the captured local, which is read only after the scheduled
            // action has been awaited. Null means the business layer gave no linear-space answer
            // for this brand.
            await CustomTaskScheduler.Schedule(new System.Action(() => result = this._brand.BlMonitoringProductBrand.GetAnswer(question.BlLinearSpaceMonitoringQuestion)));

            return result;
        }

        public async Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question)
        {
            int? result = null;

            await CustomTaskScheduler.Schedule(new System.Action(() => result = this._brand.BlMonitoringProductBrand.GetAnswer(question.BlFacingsMonitoringQuestion)));

            return result;
        }

        /// <summary>
        /// Unlike GetAnswerAsync, this never reads the brand's own answer and always sums over its
        /// child brands and direct products.
        /// </summary>
        public async Task<decimal> GetSumOfLinearSpaceAsync(LinearSpaceMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNodeAsync(this._brand, question);
        }

        public async Task<int> GetSumOfFacingsAsync(FacingsMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNodeAsync(this._brand, question);
        }

        /// <summary>
        /// Example: child brand A answers 5, and child B answers null while B's subtree sums to 3.
        /// The direct products answer 2 and null. The result is 5 + 3 + 2 = 10.
        /// </summary>
        private async Task<decimal> GetTotalSpaceSumForNodeAsync(HistoricalMonitoringProductBrand brand, LinearSpaceMonitoringQuestion question)
        {
            decimal subNodesresult = 0;
            decimal productsResult = 0;

            var directChildren = await brand.GetDirectChildrenAsync();
            foreach (var child in directChildren)
            {
                decimal? childAnswer = null;
                await CustomTaskScheduler.Schedule(new System.Action(() => childAnswer = child.BlMonitoringProductBrand.GetAnswer(question.BlLinearSpaceMonitoringQuestion)));

                // A child that has its own answer is not descended into, so its products are
                // counted once, through that answer. Only unanswered children are summed from
                // below.
                if (!childAnswer.HasValue)
                {
                    childAnswer = await this.GetTotalSpaceSumForNodeAsync(child, question);
                }

                // After the recursive call childAnswer always has a value, because the sum is a
                // non-nullable decimal. A child brand with no children and no products adds 0.
                subNodesresult += childAnswer.HasValue ? childAnswer.Value : 0;
            }

            var children = await brand.GetDirectChildProductsAsync();
            foreach (var childProduct in children)
            {
                var answer = await childProduct.GetAnswerAsync(question);
                // Products with no answer add nothing to the total.
                if (answer.HasValue)
                {
                    productsResult += answer.Value;
                }
            }

            return subNodesresult + productsResult;
        }

        /// <summary>
        /// Same walk as the linear-space overload, summing int facings instead of decimal space.
        /// </summary>
        private async Task<int> GetTotalSpaceSumForNodeAsync(HistoricalMonitoringProductBrand brand, FacingsMonitoringQuestion question)
        {
            var subNodesresult = 0;
            var productsResult = 0;

            var directChildren = await brand.GetDirectChildrenAsync();
            foreach (var child in directChildren)
            {
                int? childAnswer = null;
                await CustomTaskScheduler.Schedule(new System.Action(() => childAnswer = child.BlMonitoringProductBrand.GetAnswer(question.BlFacingsMonitoringQuestion)));

                if (!childAnswer.HasValue)
                {
                    childAnswer = await this.GetTotalSpaceSumForNodeAsync(child, question);
                }

                subNodesresult += childAnswer.HasValue ? childAnswer.Value : 0;
            }

            var children = await brand.GetDirectChildProductsAsync();
            foreach (var childProduct in children)
            {
                var answer = await childProduct.GetAnswerAsync(question);
                if (answer.HasValue)
                {
                    productsResult += answer.Value;
                }
            }

            return subNodesresult + productsResult;
        }
    }
}
