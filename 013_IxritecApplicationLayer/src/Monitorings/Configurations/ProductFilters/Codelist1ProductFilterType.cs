/*
 * Builds the one codelist 1 product filter, in both the editable and the historical form that a
 * monitoring configuration uses. Each builder loads the values of codelist 1 from the product
 * type, turns each into a CodelistItem and gives them to a codelist filter object along with the
 * label. The ExecuteSetFilter callback goes in with them; called with a chosen item, it restricts
 * a MonitoringProductCollectionFilterBuilder to products whose codelist 1 is that item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    internal class Codelist1ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist1ProductFilterType() : base("ProductCodelist1")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter,
            Customer customer,
            SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            var codelistItems = Ixritec.BusinessLayer.Products.Product.Codelist1PossibleValues;
            // Loads the static value collection before it is projected. This happens on every
            // call, because no result is cached here.
            codelistItems.LoadItems();

            // ToList forces the projection right away, so the filter holds a materialised list of
            // wrapped items.
            var codelist1PossibleValues = codelistItems
                .Select(x => new CodelistItem(x))
                .ToList();

            // The method group ExecuteSetFilter becomes the filter's callback for applying the
            // selected item.
            var codelist1ProductFilter = new EditableMonitoringProductCodelistFilter(
                EditableMonitoringProductFilterType.Codelist1,
                Ixritec.BusinessLayer.Products.Product.Codelist1Label,
                codelist1PossibleValues,
                ExecuteSetFilter);

            return new List<EditableMonitoringProductFilter> {codelist1ProductFilter};
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter,
            Customer customer,
            SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            var codelistItems = Ixritec.BusinessLayer.Products.Product.Codelist1PossibleValues;
            // Repeats the editable path's load and projection; only the historical filter class
            // and enum value change.
            codelistItems.LoadItems();

            var codelist1PossibleValues = codelistItems
                .Select(x => new CodelistItem(x))
                .ToList();

            var codelist1ProductFilter = new HistoricalMonitoringProductCodelistFilter(
                HistoricalMonitoringProductFilterType.Codelist1,
                Ixritec.BusinessLayer.Products.Product.Codelist1Label,
                codelist1PossibleValues,
                ExecuteSetFilter);

            return new List<HistoricalMonitoringProductFilter> {codelist1ProductFilter};
        }

        /// <summary>
        /// The filtering is synchronous, so a completed task is returned to satisfy the callback's
        /// Task return type.
        /// </summary>
        private Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, CodelistItem codelistItem)
        {
            filter.FilterMonitoringProductsWhereCodelist1Is(codelistItem.BlCodelistItem);

            return Task.FromResult(0);
        }
    }
}
