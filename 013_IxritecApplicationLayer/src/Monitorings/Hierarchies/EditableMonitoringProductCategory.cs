/*
 * Wraps a business-layer product category so a hierarchy can reach its child categories and the
 * products filtered to it. Children are wrapped with the same answer and product-building
 * callback, so every level of the subtree reads products from one monitoring answer.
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

    internal class EditableMonitoringProductCategory : ProductCategory
    {
        private readonly Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCategory _blCategory;
        private readonly EditableMonitoringAnswer _answer;
        /// <summary>
        /// Builds the product presenters; it receives a start of 0, the loaded count and the
        /// filtered collection.
        /// </summary>
        private readonly Func<int, int, EditableMonitoringProductCollection, Task<List<EditableMonitoringProduct>>> _getProductCollectionInternalAsyncFunction;

        internal EditableMonitoringProductCategory(Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCategory productCategory,
            EditableMonitoringAnswer answer,
            Func<int, int, EditableMonitoringProductCollection, Task<List<EditableMonitoringProduct>>> getProductCollectionInternalAsyncFunction)
            : base(productCategory)
        {
            _blCategory = productCategory;
            _answer = answer;
            _getProductCollectionInternalAsyncFunction = getProductCollectionInternalAsyncFunction;
        }

        internal Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCategory BlMonitoringProductCategory => _blCategory;
        
        /// <summary>
        /// When MonitoringProductCategoryChildren is null the result is an empty collection, not
        /// null. Otherwise the children are loaded, then wrapped with the shared answer and
        /// callback inside the scheduled delegate.
        /// </summary>
        internal async Task<CollectionPresenter<EditableMonitoringProductCategory>> GetDirectChildrenAsync()
        {
            List<EditableMonitoringProductCategory> children = new List<EditableMonitoringProductCategory>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_blCategory.MonitoringProductCategoryChildren != null)
                {
                    _blCategory.MonitoringProductCategoryChildren.LoadItems();
                    children = _blCategory.MonitoringProductCategoryChildren
                        .Select(x => new EditableMonitoringProductCategory(x, _answer, _getProductCollectionInternalAsyncFunction)).ToList();
                }
            });
            return new CollectionPresenter<EditableMonitoringProductCategory>(children);
        }

        /// <summary>
        /// Filters are built before scheduling: products whose category is this one and that are in
        /// the monitoring.
        /// </summary>
        internal async Task<CollectionPresenter<EditableMonitoringProduct>> GetDirectChildProductsAsync()
        {
            EditableMonitoringProductCollection editableMonitoringProductCollection = null;

            MonitoringProductCollectionFilterBuilder monitoringProductCollectionFilterBuilder =
                new MonitoringProductCollectionFilterBuilder();
            monitoringProductCollectionFilterBuilder.FilterMonitoringProductsWhereCategoryIs(_blCategory);
            monitoringProductCollectionFilterBuilder.FilterMonitoringProductsInMonitoring();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Loading goes into the object returned by Clone, not into the answer's own
                // MonitoringProducts collection.
                editableMonitoringProductCollection = _answer.BlEditableMonitoringAnswer.MonitoringProducts.Clone();
                editableMonitoringProductCollection.LoadItems(monitoringProductCollectionFilterBuilder,
                    new MonitoringProductSortingBuilder());
            });
            // Passing 0 and the loaded Count asks the callback for every filtered product in one
            // call.
            return new CollectionPresenter<EditableMonitoringProduct>(
                await _getProductCollectionInternalAsyncFunction(0, editableMonitoringProductCollection.Count,
                    editableMonitoringProductCollection));
        }
    }
}
