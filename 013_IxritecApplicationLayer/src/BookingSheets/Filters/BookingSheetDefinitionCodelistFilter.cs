/*
 * A single-choice booking sheet filter over codelist items that also carries a codelist label for
 * display. It counts as active whenever a non-null item is selected, and reports available items
 * when the supplied sequence has at least one element.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Filters
{
    public class BookingSheetDefinitionCodelistFilter : BookingSheetOneFromManyFilter<CodelistItem>
    {
        private readonly string _codelistLabel;
        internal BookingSheetDefinitionCodelistFilter(
            BookingSheetFilterType filterType,
            string codelistLabel,
            System.Collections.Generic.IEnumerable<CodelistItem> availableValues,
            Func<BookingSheetDefinitionCollectionFilterBuilder, CodelistItem, System.Threading.Tasks.Task> executeSetFilter)
            : base(filterType, availableValues, GetIsActive, executeSetFilter)
        {
            _codelistLabel = codelistLabel;
        }
        public string CodelistLabel => _codelistLabel;
        /// <summary>
        /// Any() runs over the sequence on each read, because the base keeps the sequence as it was
        /// passed in.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();
        /// <summary>
        /// Passed to the base as its activity test: any non-null selection makes the filter active,
        /// and no other property of the item is checked.
        /// </summary>
        private static bool GetIsActive(Codelists.CodelistItem codelistItem)
        {
            return codelistItem != null;
        }
    }
}
