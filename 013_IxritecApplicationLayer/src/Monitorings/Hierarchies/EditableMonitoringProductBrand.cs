/*
 * Wraps a business-layer product brand so a hierarchy can reach its child brands and the products
 * filtered to it. Each child brand is wrapped with the same answer and product-building callback,
 * so the whole subtree works from one monitoring answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    internal class EditableMonitoringProductBrand : ProductBrand
    {
        private readonly Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductBrand _blBrand;
        private readonly EditableMonitoringAnswer _answer;
        /// <summary>
        /// Builds the product presenters; it is called with a start of 0, the loaded count and the
        /// filtered collection.
        /// </summary>
        private readonly Func<int, int, EditableMonitoringProductCollection, Task<List<EditableMonitoringProduct>>> _getProductCollectionInternalAsyncFunction;

        internal EditableMonitoringProductBrand(Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductBrand productBrand,
            EditableMonitoringAnswer answer,
            Func<int, int, EditableMonitoringProductCollection, Task<List<EditableMonitoringProduct>>> getProductCollectionInternalAsyncFunction)
            : base(productBrand)
        {
            _blBrand = productBrand;
            _answer = answer;
            _getProductCollectionInternalAsyncFunction = getProductCollectionInternalAsyncFunction;
        }

        internal Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductBrand BlMonitoringProductBrand => _blBrand;
        
        /// <summary>
        /// When MonitoringProductBrandChildren is null the result is an empty collection, not null.
        /// Otherwise the children are loaded first and then wrapped, all inside the scheduled
        /// delegate.
        /// </summary>
        internal async Task<CollectionPresenter<EditableMonitoringProductBrand>> GetDirectChildrenAsync()
        {
            List<EditableMonitoringProductBrand> children = new List<EditableMonitoringProductBrand>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_blBrand.MonitoringProductBrandChildren != null)
                {
                    _blBrand.MonitoringProductBrandChildren.LoadItems();
                    children = _blBrand.MonitoringProductBrandChildren
                        .Select(x => new EditableMonitoringProductBrand(x, _answer, _getProductCollectionInternalAsyncFunction)).ToList();
                }
            });
            return new CollectionPresenter<EditableMonitoringProductBrand>(children);
        }

        /// <summary>
        /// Both filters are set up before scheduling: products of this brand that are in the
        /// monitoring.
        /// </summary>
        internal async Task<CollectionPresenter<EditableMonitoringProduct>> GetDirectChildProductsAsync()
        {
            EditableMonitoringProductCollection editableMonitoringProductCollection = null;

            MonitoringProductCollectionFilterBuilder monitoringProductCollectionFilterBuilder =
                new MonitoringProductCollectionFilterBuilder();
            monitoringProductCollectionFilterBuilder.FilterMonitoringProductsWhereBrandIs(_blBrand);
            monitoringProductCollectionFilterBuilder.FilterMonitoringProductsInMonitoring();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Loading goes into the object returned by Clone, not into the answer's own
                // MonitoringProducts collection.
                editableMonitoringProductCollection = _answer.BlEditableMonitoringAnswer.MonitoringProducts.Clone();
                editableMonitoringProductCollection.LoadItems(monitoringProductCollectionFilterBuilder,
                    new MonitoringProductSortingBuilder());
            });
            // Passing 0 and the loaded Count asks the callback for the whole filtered set at once,
            // not a single page.
            return new CollectionPresenter<EditableMonitoringProduct>(
                await _getProductCollectionInternalAsyncFunction(0, editableMonitoringProductCollection.Count,
                    editableMonitoringProductCollection));
        }
    }
}
