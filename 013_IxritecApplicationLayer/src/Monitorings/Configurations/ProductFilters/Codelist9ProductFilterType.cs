/*
 * Builds the monitoring filter for the ninth product codelist. Both methods fetch
 * Product.Codelist9PossibleValues, load them and wrap each as a CodelistItem. The items,
 * Product.Codelist9Label and ExecuteSetFilter then go into one editable or historical codelist
 * filter. Running the callback for a chosen item limits the
 * MonitoringProductCollectionFilterBuilder to products whose ninth codelist equals it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    class Codelist9ProductFilterType : ConfigurationProductFilterType
    {
        /// <summary>
        /// The name "ProductCodelist9" identifies this type in the ConfigurationProductFilterType
        /// registry and is what Parse matches, ignoring case.
        /// </summary>
        internal Codelist9ProductFilterType()
            : base("ProductCodelist9")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, Customer customer, SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            var codelistItems = Product.Codelist9PossibleValues;

            codelistItems.LoadItems();

            var apCodelistItems = codelistItems.Select(x => new CodelistItem(x)).ToList();
            var monitoringFilter = new EditableMonitoringProductCodelistFilter(EditableMonitoringProductFilterType.Codelist9, Product.Codelist9Label, apCodelistItems,
                ExecuteSetFilter);
            return new List<EditableMonitoringProductFilter> { monitoringFilter };
        }

        /// <summary>
        /// Same steps as the editable path, yielding a list with exactly one
        /// HistoricalMonitoringProductCodelistFilter. The filter parameter, customer, sales team
        /// and questions are unused.
        /// </summary>
        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, Customer customer, SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            var codelistItems = Product.Codelist9PossibleValues;

            codelistItems.LoadItems();

            var apCodelistItems = codelistItems.Select(x => new CodelistItem(x)).ToList();
            var monitoringFilter = new HistoricalMonitoringProductCodelistFilter(HistoricalMonitoringProductFilterType.Codelist9, Product.Codelist9Label, apCodelistItems,
                ExecuteSetFilter);
            return new List<HistoricalMonitoringProductFilter> { monitoringFilter };
        }

        /// <summary>
        /// Completes synchronously: the condition is applied immediately and Task.FromResult(0)
        /// satisfies the Task return type.
        /// </summary>
        private Task ExecuteSetFilter(MonitoringProductCollectionFilterBuilder filter, CodelistItem codelistItem)
        {
            filter.FilterMonitoringProductsWhereCodelist9Is(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }
    }
}
