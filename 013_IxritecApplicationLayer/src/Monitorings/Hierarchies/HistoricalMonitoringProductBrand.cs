/*
 * Wraps a business-layer historical brand together with the historical answer it belongs to, so
 * that its child brands and its products can be loaded for that answer. Each load runs inside
 * CustomTaskScheduler.Schedule, and its result is wrapped in a CollectionPresenter. Every child
 * wrapper gets the same answer, which keeps a whole brand subtree tied to one answer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using BlMonitorings = Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    internal class HistoricalMonitoringProductBrand : ProductBrand
    {
        private readonly BusinessLayer.Monitorings.HistoricalMonitoringProductBrand _blBrand;
        /// <summary>
        /// The answer whose monitoring products are searched for this brand. It is passed unchanged
        /// to child brands and products.
        /// </summary>
        private readonly HistoricalMonitoringAnswer _answer;

        internal HistoricalMonitoringProductBrand(BusinessLayer.Monitorings.HistoricalMonitoringProductBrand productBrand, HistoricalMonitoringAnswer answer)
            : base(productBrand)
        {
            this._blBrand = productBrand;
            this._answer = answer;
        }

        internal BusinessLayer.Monitorings.HistoricalMonitoringProductBrand BlMonitoringProductBrand => this._blBrand;
        
        internal async Task<CollectionPresenter<HistoricalMonitoringProductBrand>> GetDirectChildrenAsync()
        {
            var children = new List<HistoricalMonitoringProductBrand>();

            await CustomTaskScheduler.Schedule(new System.Action(() =>
            {
                // A null child collection yields an empty presenter instead of an exception.
                if (this._blBrand.MonitoringProductBrandChildren != null)
                {
                    // Items are loaded before the collection is enumerated and mapped into
                    // wrappers.
                    this._blBrand.MonitoringProductBrandChildren.LoadItems();
                    children = this._blBrand.MonitoringProductBrandChildren.Select(x => new HistoricalMonitoringProductBrand(x, this._answer)).ToList();
                }
            }));
            
            return new CollectionPresenter<HistoricalMonitoringProductBrand>(children);
        }

        internal async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetDirectChildProductsAsync()
        {
            var products = new List<HistoricalMonitoringProduct>();

            // The filter keeps products whose brand is this one and that are in the monitoring. It
            // is built before scheduling and only read inside the action.
            var filterBuilder = new BlMonitorings.MonitoringProductCollectionFilterBuilder();
            filterBuilder.FilterMonitoringProductsWhereBrandIs(this._blBrand);
            filterBuilder.FilterMonitoringProductsInMonitoring();

            await CustomTaskScheduler.Schedule(new System.Action(() =>
            {
                // The filter and a default sorting builder are applied to the object returned by
                // Clone, not to the answer's MonitoringProducts itself.
                var prods = this._answer.BlHistoricalMonitoringAnswer.MonitoringProducts.Clone();
                prods.LoadItems(filterBuilder, new Ixritec.BusinessLayer.Monitorings.MonitoringProductSortingBuilder());
                foreach (var childProduct in prods)
                {
                    products.Add(new HistoricalMonitoringProduct(childProduct, this._answer));
                }
            }));
            
            return new CollectionPresenter<HistoricalMonitoringProduct>(products);
        }
    }
}
