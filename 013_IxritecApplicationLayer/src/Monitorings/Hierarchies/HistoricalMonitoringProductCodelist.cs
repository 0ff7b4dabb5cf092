/*
 * Wraps a business-layer historical codelist item with its historical answer, so that the answer's
 * products carrying that item can be loaded. The item's Type decides which of the twelve product
 * codelist filters is applied, and these match the ids
 * MonitoringHierarchyTypeExtension.ToCodelistItemId produces. The products are then loaded from a
 * clone of the answer's product collection inside CustomTaskScheduler.Schedule and returned as a
 * CollectionPresenter. Unlike brands and categories, no child items are loaded here.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Codelists;
    using Core.AyncSupport;
    using Core.Presenters;
    using BlMonitorings = Ixritec.BusinessLayer.Monitorings;

    internal class HistoricalMonitoringProductCodelist : CodelistItem
    {
        private readonly BusinessLayer.Monitorings.HistoricalMonitoringProductCodelist _blCodelist;
        /// <summary>
        /// Every product wrapper built here receives this same answer.
        /// </summary>
        private readonly HistoricalMonitoringAnswer _answer;

        internal HistoricalMonitoringProductCodelist(BusinessLayer.Monitorings.HistoricalMonitoringProductCodelist productCodelist, HistoricalMonitoringAnswer answer)
            : base(productCodelist)
        {
            this._blCodelist = productCodelist;
            this._answer = answer;
        }

        internal BusinessLayer.Monitorings.HistoricalMonitoringProductCodelist BlMonitoringProductCodelist => this._blCodelist;

        internal async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetDirectChildProductsAsync()
        {
            var products = new List<HistoricalMonitoringProduct>();

            var filters = new BlMonitorings.MonitoringProductCollectionFilterBuilder();

            // Example: an item of type ProductCodelist3 adds
            // FilterMonitoringProductsWhereCodelist3Is for this item. For a type outside
            // ProductCodelist1 to ProductCodelist12, no codelist filter is added.
            switch (this._blCodelist.Type)
            {
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist1:
                    filters.FilterMonitoringProductsWhereCodelist1Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist2:
                    filters.FilterMonitoringProductsWhereCodelist2Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist3:
                    filters.FilterMonitoringProductsWhereCodelist3Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist4:
                    filters.FilterMonitoringProductsWhereCodelist4Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist5:
                    filters.FilterMonitoringProductsWhereCodelist5Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist6:
                    filters.FilterMonitoringProductsWhereCodelist6Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist7:
                    filters.FilterMonitoringProductsWhereCodelist7Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist8:
                    filters.FilterMonitoringProductsWhereCodelist8Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist9:
                    filters.FilterMonitoringProductsWhereCodelist9Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist10:
                    filters.FilterMonitoringProductsWhereCodelist10Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist11:
                    filters.FilterMonitoringProductsWhereCodelist11Is(this._blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist12:
                    filters.FilterMonitoringProductsWhereCodelist12Is(this._blCodelist);
                    break;
                    
            }
            // Added after the switch in every case, so the result is always limited to products in
            // the monitoring.
            filters.FilterMonitoringProductsInMonitoring();

            await CustomTaskScheduler.Schedule(new System.Action(() =>
            {
                // The filter and default sorting are applied to the cloned collection, not to the
                // answer's own MonitoringProducts.
                var products1 = this._answer.BlHistoricalMonitoringAnswer.MonitoringProducts.Clone();
                products1.LoadItems(filters, new Ixritec.BusinessLayer.Monitorings.MonitoringProductSortingBuilder());
                foreach (var childProduct in products1)
                {
                    products.Add(new HistoricalMonitoringProduct(childProduct, this._answer));
                }
            }));
            
            return new CollectionPresenter<HistoricalMonitoringProduct>(products);
        }
    }
}
