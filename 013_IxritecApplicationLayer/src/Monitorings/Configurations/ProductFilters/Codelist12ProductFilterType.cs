/*
 * Builds the one codelist 12 product filter, in an editable form and in a historical form. Each
 * builder loads the possible values from the product type and wraps each one in a CodelistItem. It
 * then passes the label, the value list and the ExecuteSetFilter callback to a codelist filter
 * object. Through that callback, a chosen item narrows a MonitoringProductCollectionFilterBuilder
 * to products whose codelist 12 matches it.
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
    internal class Codelist12ProductFilterType : ConfigurationProductFilterType
    {
        internal Codelist12ProductFilterType() : base("ProductCodelist12")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter,
            Customer customer,
            SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            var codelistItems = Ixritec.BusinessLayer.Products.Product.Codelist12PossibleValues;
            // The shared static collection is loaded before it is read. Each call loads it again,
            // because nothing here keeps the result.
            codelistItems.LoadItems();

            // ToList runs the projection now, so the filter gets a fixed list and not a lazy query
            // over the static collection.
            var codelist12PossibleValues = codelistItems
                .Select(x => new CodelistItem(x))
                .ToList();

            // ExecuteSetFilter goes in as a delegate, which ties codelist 12's filtering rule to
            // the generic codelist filter.
            var codelist12ProductFilter = new EditableMonitoringProductCodelistFilter(
                EditableMonitoringProductFilterType.Codelist12,
                Ixritec.BusinessLayer.Products.Product.Codelist12Label,
                codelist12PossibleValues,
                ExecuteSetFilter);

            // The result always holds exactly one filter.
            return new List<EditableMonitoringProductFilter> {codelist12ProductFilter};
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter,
            Customer customer,
            SalesTeam salesTeam,
            IEnumerable<MonitoringQuestion> questions)
        {
            var codelistItems = Ixritec.BusinessLayer.Products.Product.Codelist12PossibleValues;
            // Same load and projection as the editable path. Only the filter class and its enum
            // value differ.
            codelistItems.LoadItems();

            var codelist12PossibleValues = codelistItems
                .Select(x => new CodelistItem(x))
                .ToList();

            var codelist12ProductFilter = new HistoricalMonitoringProductCodelistFilter(
                HistoricalMonitoringProductFilterType.Codelist12,
                Ixritec.BusinessLayer.Products.Product.Codelist12Label,
                codelist12PossibleValues,
                ExecuteSetFilter);

            return new List<HistoricalMonitoringProductFilter> {codelist12ProductFilter};
        }

        /// <summary>
        /// Works synchronously and returns an already completed task, which fits the task-returning
        /// callback that both filter classes take.
        /// </summary>
        private Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, CodelistItem codelistItem)
        {
            filter.FilterMonitoringProductsWhereCodelist12Is(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
