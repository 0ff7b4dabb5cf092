/*
 * Abstract application-layer view of one product category inside a historical monitoring answer.
 * It exposes the category's id and name and compares it with a product category by internal id.
 * GetHistoricalMonitoringProductsAsync prepares a filter on this category and a product-name sort,
 * then a subclass applies them to the answer's product collection on CustomTaskScheduler. Each
 * business product returned is wrapped together with the same answer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public abstract class HistoricalMonitoringProductCategory
    {
        /// <summary>
        /// Business category that supplies the id and name and is the target of the category
        /// filter.
        /// </summary>
        private readonly BusinessLayer.Monitorings.HistoricalMonitoringProductCategory _historicalMonitoringProductCategory;
        /// <summary>
        /// Answer whose product collection is searched; it is also handed to every product wrapper
        /// created here.
        /// </summary>
        private readonly HistoricalMonitoringAnswer _historicalMonitoringAnswer;

        internal HistoricalMonitoringProductCategory(BusinessLayer.Monitorings.HistoricalMonitoringProductCategory historicalMonitoringProductCategory, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            _historicalMonitoringProductCategory = historicalMonitoringProductCategory;
            _historicalMonitoringAnswer = historicalMonitoringAnswer;
        }

        public int ProductCategoryInternalId => _historicalMonitoringProductCategory.ProductCategoryInternalId;
        public string Name => _historicalMonitoringProductCategory.Name;

        internal BusinessLayer.Monitorings.HistoricalMonitoringProductCategory BlHistoricalMonitoringProductCategory => _historicalMonitoringProductCategory;

        /// <summary>
        /// A null argument gives false rather than throwing. Otherwise only internal ids are
        /// compared, and names play no part.
        /// </summary>
        public bool EqualsProductCategory(Products.ProductCategory productCategory)
        {
            bool answer = false;

            if (productCategory != null)
            {
                answer = _historicalMonitoringProductCategory.ProductCategoryInternalId == productCategory.BlProductCategory.ProductCategoryInternalId;
            }

            return answer;
        }

        protected async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetHistoricalMonitoringProductsAsync()
        {
            List<HistoricalMonitoringProduct> products = new List<HistoricalMonitoringProduct>();

            // Built before scheduling and captured by the lambda, while the sorting builder is
            // created inside it.
            MonitoringProductCollectionFilterBuilder filterBuilder = new MonitoringProductCollectionFilterBuilder();
            filterBuilder.FilterMonitoringProductsWhereCategoryIs(_historicalMonitoringProductCategory);

            await CustomTaskScheduler.Schedule(() =>
            {
                HistoricalMonitoringProductCollection pr = _historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProducts;
     
                MonitoringProductSortingBuilder sortingBuilder = new MonitoringProductSortingBuilder();
                // Descending by product name, so names starting with Z come before those starting
                // with A. The subclass receives this sort and the filter as builders, not yet
                // applied.
                sortingBuilder.AddSortingByProductName(SortingDirection.Descending);

                IEnumerable<BusinessLayer.Monitorings.HistoricalMonitoringProduct> historicalProducts = GetHistoricalMonitoringProducts(filterBuilder, sortingBuilder, pr);

                foreach (BusinessLayer.Monitorings.HistoricalMonitoringProduct historicalMonitoringProduct in historicalProducts)
                {
                    products.Add(new HistoricalMonitoringProduct(historicalMonitoringProduct, _historicalMonitoringAnswer));
                }
            });
            return new CollectionPresenter<HistoricalMonitoringProduct>(products);
        }
        /// <summary>
        /// Implemented by subclasses to pick and order products from the collection using both
        /// builders. It runs inside the scheduled lambda, and the wrapper list keeps the order of
        /// what it returns.
        /// </summary>
        protected abstract IEnumerable<BusinessLayer.Monitorings.HistoricalMonitoringProduct> GetHistoricalMonitoringProducts(MonitoringProductCollectionFilterBuilder filterBuilder, MonitoringProductSortingBuilder sortingBuilder, HistoricalMonitoringProductCollection historicalMonitoringProductCollection);
    }
}
