/*
 * Single-choice filter, typed by CompensationProductFilterType, over three validation result
 * kinds: warnings, errors, or either. The public constructor fixes those three values, while the
 * internal one takes any set. Any non-null value counts as chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensationProductValidationFilter : CompensationProductOneFromManyFilter<ValidationResultFilterType?>
    {
        public CompensationProductValidationFilter()
            : this(new List<ValidationResultFilterType?>()
            {
                ValidationResultFilterType.WarningsOnly,
                ValidationResultFilterType.ErrorsOnly,
                ValidationResultFilterType.WarningsOrErrors
            })
        {
        }

        internal CompensationProductValidationFilter(IEnumerable<ValidationResultFilterType?> availableValues)
            : base(
                CompensationProductFilterType.ValidationItem,
                availableValues,
                GetIsActive,
                ExecuteSetFilter)
        {
        }

        /// <summary>
        /// Yields the same constant the constructor passed to the base, so both paths agree.
        /// </summary>
        public override CompensationProductFilterType Type
        {
            get { return CompensationProductFilterType.ValidationItem; }
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Finishes at once and changes nothing in the builder. SetFilter still returns true for
        /// any non-null value.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder productCollectionFilterBuilder,
            ValidationResultFilterType? validationResultType)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Null, which ClearValue produces, is the only inactive value.
        /// </summary>
        private static bool GetIsActive(ValidationResultFilterType? validationResultType)
        {
            return validationResultType != null;
        }
    }
}
