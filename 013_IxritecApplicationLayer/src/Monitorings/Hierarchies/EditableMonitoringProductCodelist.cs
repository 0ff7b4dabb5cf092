/*
 * Wraps a business-layer product codelist item so a hierarchy node can list the monitoring
 * products assigned to it. The product filter is picked by the codelist's type, from
 * ProductCodelist1 to ProductCodelist12, and then limited to products in the monitoring. The
 * loaded collection is turned into presenters through a callback supplied by the creator.
 * EditableCodelistHierarchyNode uses this list to sum answers and reads and writes answers through
 * BlMonitoringProductCodelist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    internal class EditableMonitoringProductCodelist : CodelistItem
    {
        private readonly Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCodelist _blCodelist;
        private readonly EditableMonitoringAnswer _answer;
        /// <summary>
        /// Builds the product presenters; it receives a start of 0, the loaded count and the
        /// filtered collection.
        /// </summary>
        private readonly Func<int, int, EditableMonitoringProductCollection, Task<List<EditableMonitoringProduct>>> _getProductCollectionInternalAsyncFunction;

        internal EditableMonitoringProductCodelist(Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCodelist productCodelist,
            EditableMonitoringAnswer answer, 
            Func<int, int, EditableMonitoringProductCollection, Task<List<EditableMonitoringProduct>>> getProductCollectionInternalAsyncFunction) : base(productCodelist)
        {
            _blCodelist = productCodelist;
            _answer = answer;
            _getProductCollectionInternalAsyncFunction = getProductCollectionInternalAsyncFunction;
        }

        /// <summary>
        /// Business-layer object that EditableCodelistHierarchyNode uses for answers, validation
        /// and type mapping.
        /// </summary>
        internal Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCodelist BlMonitoringProductCodelist => _blCodelist;

        /// <summary>
        /// Always returns an empty collection and does no scheduled work, so a codelist has no
        /// child brands.
        /// </summary>
        internal async Task<CollectionPresenter<EditableMonitoringProductBrand>> GetDirectChildrenAsync()
        {
            return new CollectionPresenter<EditableMonitoringProductBrand>(new List<EditableMonitoringProductBrand>());
        }

        /// <summary>
        /// Order matters: the codelist-specific filter and the in-monitoring filter are both added
        /// before the scheduled load uses them.
        /// </summary>
        internal async Task<CollectionPresenter<EditableMonitoringProduct>> GetDirectChildProductsAsync()
        {
            EditableMonitoringProductCollection editableMonitoringProductCollection = null;

            MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder();

            // Each codelist type selects the filter for its own slot; for example, a
            // ProductCodelist3 item keeps products whose third codelist is this item. A type
            // outside the twelve cases adds no codelist filter, so only the in-monitoring filter
            // applies.
            switch (_blCodelist.Type)
            {
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist1:
                    filters.FilterMonitoringProductsWhereCodelist1Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist2:
                    filters.FilterMonitoringProductsWhereCodelist2Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist3:
                    filters.FilterMonitoringProductsWhereCodelist3Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist4:
                    filters.FilterMonitoringProductsWhereCodelist4Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist5:
                    filters.FilterMonitoringProductsWhereCodelist5Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist6:
                    filters.FilterMonitoringProductsWhereCodelist6Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist7:
                    filters.FilterMonitoringProductsWhereCodelist7Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist8:
                    filters.FilterMonitoringProductsWhereCodelist8Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist9:
                    filters.FilterMonitoringProductsWhereCodelist9Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist10:
                    filters.FilterMonitoringProductsWhereCodelist10Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist11:
                    filters.FilterMonitoringProductsWhereCodelist11Is(_blCodelist);
                    break;
                case BusinessLayer.Codelists.CodelistItemId.ProductCodelist12:
                    filters.FilterMonitoringProductsWhereCodelist12Is(_blCodelist);
                    break;
            }
            filters.FilterMonitoringProductsInMonitoring();

            // Loading goes into the object returned by Clone rather than the answer's
            // MonitoringProducts itself, with default sorting.
            await CustomTaskScheduler.Schedule(() =>
            {
                editableMonitoringProductCollection = _answer.BlEditableMonitoringAnswer.MonitoringProducts.Clone();
                editableMonitoringProductCollection.LoadItems(filters,
                    new MonitoringProductSortingBuilder());
            });
            // Passing 0 and the loaded Count asks the callback for the whole filtered set; an
            // empty result gives an empty presenter, which the hierarchy node sums to 0.
            return new CollectionPresenter<EditableMonitoringProduct>(
                await _getProductCollectionInternalAsyncFunction(0, editableMonitoringProductCollection.Count,
                    editableMonitoringProductCollection));
        }
    }
}
