/*
 * Provides one filter on the product codelist-10 field. It loads the field's possible values,
 * wraps them as application-layer codelist items, and passes them with the field label and a
 * callback to an editable or a historical codelist filter. When an item is chosen later, the
 * callback narrows the monitoring products by adding a codelist-10 condition to the builder it
 * receives. None of the four input parameters is used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    using ApplicationCodelists = ApplicationLayer.Codelists;
    using BusinessCodelists = BusinessLayer.Codelists;
    using BusinessProducts = BusinessLayer.Products;
    using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;

    internal class Codelist10ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist10ProductFilterType() : base("ProductCodelist10")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            BusinessCodelists.CodelistItemCollection allItemsInCodelist = BusinessProducts.Product.Codelist10PossibleValues;
            // Items are loaded before they are enumerated, and the load runs on every request.
            allItemsInCodelist.LoadItems();

            // ToList fixes the items once. An empty codelist still produces a filter, just one
            // with no items to choose.
            IEnumerable<ApplicationCodelists.CodelistItem> relevantCodelistItems = allItemsInCodelist.Select(x => new ApplicationCodelists.CodelistItem(x)).ToList();

            // The enum value identifies the field, and the label comes from the business Product.
            // The same callback is shared with the historical filter.
            EditableMonitoringProductFilter filter = new EditableMonitoringProductCodelistFilter(EditableMonitoringProductFilterType.Codelist10,
                BusinessProducts.Product.Codelist10Label, relevantCodelistItems, ExecuteSetFilter);

            return new List<EditableMonitoringProductFilter> { filter };
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer,
            SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            BusinessCodelists.CodelistItemCollection allItemsInCodelist = BusinessProducts.Product.Codelist10PossibleValues;
            allItemsInCodelist.LoadItems();

            IEnumerable<ApplicationCodelists.CodelistItem> relevantCodelistItems = allItemsInCodelist.Select(x => new ApplicationCodelists.CodelistItem(x)).ToList();

            HistoricalMonitoringProductFilter filter = new HistoricalMonitoringProductCodelistFilter(
                HistoricalMonitoringProductFilterType.Codelist10, BusinessProducts.Product.Codelist10Label,
                relevantCodelistItems, ExecuteSetFilter);

            return new List<HistoricalMonitoringProductFilter> { filter };
        }

        /// <summary>
        /// Receives the builder and the chosen item and only adds the codelist-10 condition,
        /// finishing synchronously. A null item would throw when BlCodelistItem is read.
        /// </summary>
        private Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, ApplicationCodelists.CodelistItem codelistItem)
        {
            filter.FilterMonitoringProductsWhereCodelist10Is(codelistItem.BlCodelistItem);
            // Returns an already completed task so the method fits the asynchronous callback
            // signature without doing any asynchronous work.
            return Task.FromResult(0);
        }
    }
}
