/*
 * Single-choice payment product filter backed by a codelist. It adds the codelist's display label
 * and treats any chosen item as active.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Payments;
using Task = System.Threading.Tasks.Task;

namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentProductCodelistFilter : PaymentProductOneFromManyFilter<CodelistItem>
    {
        private readonly string _codelistLabel;
        internal PaymentProductCodelistFilter(PaymentProductFilterType filterType, string codelistLabel, IEnumerable<CodelistItem> availableValues, System.Func<IPaymentProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter)
            : base(filterType, availableValues, GetIsActive, executeSetFilter)
        {
            _codelistLabel = codelistLabel;
        }

        public string CodelistLabel => _codelistLabel;

        /// <summary>
        /// Enumerates the available items on each read; an empty list makes the filter report no
        /// available items.
        /// </summary>
        internal override bool HasAvailableItems => AvailableValues.Any();

        /// <summary>
        /// Active exactly when an item is selected; ClearValue resets Value to null, which makes
        /// the filter inactive.
        /// </summary>
        private static bool GetIsActive(CodelistItem codelistItem)
        {
            return codelistItem != null;
        }
    }
}
