/*
 * Presents one product category of a historical monitoring answer as a read-only hierarchy node.
 * The category's own linear-space and facings answers come from the business-layer category
 * through CustomTaskScheduler.Schedule. Totals recurse down the category tree. A child category
 * with an answer contributes that answer, a child without one contributes the sum of its own
 * subtree, and the category's direct products add whatever answers they have. Child categories and
 * products are loaded level by level through HistoricalMonitoringProductCategory.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Questions;

    internal class HistoricalCategoryHierarchyNode : IReadOnlyHierarchyNode
    {
        private readonly HistoricalMonitoringProductCategory _category;

        /// <summary>
        /// The product and sub-node counts are taken as given and never recomputed from the loaded
        /// children.
        /// </summary>
        public HistoricalCategoryHierarchyNode(HistoricalMonitoringProductCategory category, int prodCount, int subNodeCount)
        {
            this._category = category;
            this.ProductCount = prodCount;
            this.SubNodeCount = subNodeCount;
        }

        public int InternalId => this._category.ProductCategoryInternalId;

        public string Name => this._category.Name;

        public int ProductCount { get; }

        public int SubNodeCount { get; }

        public MonitoringHierarchyNodeType NodeType => MonitoringHierarchyNodeType.Category;

        internal HistoricalMonitoringProductCategory Category => this._category;

        public async Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question)
        {
            decimal? result = null;

            // The scheduled lambda fills the captured local, and the value is returned only after
            // the await completes. It stays null when the business layer has no answer.
            await CustomTaskScheduler.Schedule(new System.Action(() => result = this._category.BlMonitoringProductCategory.GetAnswer(question.BlLinearSpaceMonitoringQuestion)));

            return result;
        }

        public async Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question)
        {
            int? result = null;

            await CustomTaskScheduler.Schedule(new System.Action(() => result = this._category.BlMonitoringProductCategory.GetAnswer(question.BlFacingsMonitoringQuestion)));

            return result;
        }

        /// <summary>
        /// Sums the subtree rather than returning the category's own answer, so it yields a number
        /// even when GetAnswerAsync yields null.
        /// </summary>
        public async Task<decimal> GetSumOfLinearSpaceAsync(LinearSpaceMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNode(this._category, question);
        }

        public async Task<int> GetSumOfFacingsAsync(FacingsMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNode(this._category, question);
        }

        /// <summary>
        /// Example: two child categories answer 7 and null, and the unanswered one sums to 4 from
        /// its own products. One direct product answers 1.5. The total is 7 + 4 + 1.5 = 12.5.
        /// </summary>
        private async Task<decimal> GetTotalSpaceSumForNode(HistoricalMonitoringProductCategory category, LinearSpaceMonitoringQuestion question)
        {
            decimal subNodesresult = 0;
            decimal productsResult = 0;

            var directChildren = await category.GetDirectChildrenAsync();
            foreach (var child in directChildren)
            {
                decimal? childAnswer = null;
                await CustomTaskScheduler.Schedule(new System.Action(() => childAnswer = child.BlMonitoringProductCategory.GetAnswer(question.BlLinearSpaceMonitoringQuestion)));

                // Recursion happens only for children without an answer, so an answered child's
                // products are not added a second time.
                if (!childAnswer.HasValue)
                { 
                    childAnswer = await this.GetTotalSpaceSumForNode(child, question); 
                }

                // The recursive sum is never null, so the zero fallback only applies in type
                // terms. An empty child category adds 0.
                subNodesresult += childAnswer.HasValue ? childAnswer.Value : 0;
            }

            var children = await category.GetDirectChildProductsAsync();
            foreach (var childProduct in children)
            {
                var answer = await childProduct.GetAnswerAsync(question);
                // Unanswered products are skipped, not treated as an error.
                if (answer.HasValue)
                {
                    productsResult += answer.Value;
                }
            }

            return subNodesresult + productsResult;
        }

        /// <summary>
        /// Facings counterpart of the linear-space sum above, with the same recursion but int
        /// arithmetic.
        /// </summary>
        private async Task<int> GetTotalSpaceSumForNode(HistoricalMonitoringProductCategory category, FacingsMonitoringQuestion question)
        {
            var subNodesresult = 0;
            var productsResult = 0;

            var directChildren = await category.GetDirectChildrenAsync();
            foreach (var child in directChildren)
            {
                int? childAnswer = null;
                await CustomTaskScheduler.Schedule(new System.Action(() => childAnswer = child.BlMonitoringProductCategory.GetAnswer(question.BlFacingsMonitoringQuestion)));

                if (!childAnswer.HasValue)
                {
                    childAnswer = await this.GetTotalSpaceSumForNode(child, question);
                }

                subNodesresult += childAnswer.HasValue ? childAnswer.Value : 0;
            }

            var children = await category.GetDirectChildProductsAsync();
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
