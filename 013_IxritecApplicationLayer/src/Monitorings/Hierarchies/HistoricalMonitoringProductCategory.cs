/*
 * Wraps a business-layer historical category with the historical answer it came from, so its child
 * categories and its products can be loaded for that answer. Loading runs inside
 * CustomTaskScheduler.Schedule, and results come back as CollectionPresenter instances. Child
 * categories and products receive the same answer, so recursion over the tree stays within one
 * answer.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Core.Presenters;
    using Products;
    using BlMonitorings = Ixritec.BusinessLayer.Monitorings;

    internal class HistoricalMonitoringProductCategory : ProductCategory
    {
        private readonly BusinessLayer.Monitorings.HistoricalMonitoringProductCategory _blCategory;
        /// <summary>
        /// Shared with every child category and product created here.
        /// </summary>
        private readonly HistoricalMonitoringAnswer _answer;

        internal HistoricalMonitoringProductCategory(BusinessLayer.Monitorings.HistoricalMonitoringProductCategory productCategory, HistoricalMonitoringAnswer answer)
            : base(productCategory)
        {
            this._blCategory = productCategory;
            this._answer = answer;
        }

        internal BusinessLayer.Monitorings.HistoricalMonitoringProductCategory BlMonitoringProductCategory => this._blCategory;

        internal async Task<CollectionPresenter<HistoricalMonitoringProductCategory>> GetDirectChildrenAsync()
        {
            var children = new List<HistoricalMonitoringProductCategory>();

            await CustomTaskScheduler.Schedule(new System.Action(() =>
            {
                // Without a child collection the method returns an empty presenter.
                if (this._blCategory.MonitoringProductCategoryChildren != null)
                {
                    // The children are loaded first, then each is wrapped with the same answer.
                    this._blCategory.MonitoringProductCategoryChildren.LoadItems();
                    children = this._blCategory.MonitoringProductCategoryChildren.Select(x => new HistoricalMonitoringProductCategory(x, this._answer)).ToList();
                }
            }));
            
            return new CollectionPresenter<HistoricalMonitoringProductCategory>(children);
        }

        internal async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetDirectChildProductsAsync()
        {
            var products = new List<HistoricalMonitoringProduct>();

            // Keeps only products in this category that are also in the monitoring. The builder is
            // filled before the scheduled action reads it.
            var filterBuilder = new BlMonitorings.MonitoringProductCollectionFilterBuilder();
            filterBuilder.FilterMonitoringProductsWhereCategoryIs(this._blCategory);
            filterBuilder.FilterMonitoringProductsInMonitoring();

            await CustomTaskScheduler.Schedule(new System.Action(() =>
            {
                // Filtering and default sorting are applied to the cloned collection rather than
                // to the answer's own MonitoringProducts.
                var products1 = this._answer.BlHistoricalMonitoringAnswer.MonitoringProducts.Clone();
                products1.LoadItems(filterBuilder, new Ixritec.BusinessLayer.Monitorings.MonitoringProductSortingBuilder());
                foreach (var childProduct in products1)
                {
                    products.Add(new HistoricalMonitoringProduct(childProduct, this._answer));
                }
            }));
            
            return new CollectionPresenter<HistoricalMonitoringProduct>(products);
        }
    }
}
