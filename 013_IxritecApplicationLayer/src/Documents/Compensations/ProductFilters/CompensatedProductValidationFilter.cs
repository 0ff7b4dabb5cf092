/*
 * Single-choice filter over validation result kinds: warnings only, errors only, or either. The
 * public constructor supplies those three values, and the internal one accepts any set. A null
 * value means nothing is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public class CompensatedProductValidationFilter : CompensatedProductOneFromManyFilter<ValidationResultFilterType?>
    {
        public CompensatedProductValidationFilter()
            : this(new List<ValidationResultFilterType?>()
            {
                ValidationResultFilterType.WarningsOnly,
                ValidationResultFilterType.ErrorsOnly,
                ValidationResultFilterType.WarningsOrErrors
            })
        {
        }

        internal CompensatedProductValidationFilter(IEnumerable<ValidationResultFilterType?> availableValues)
            : base(
                CompensatedProductFilterType.ValidationItem,
                availableValues,
                GetIsActive,
                ExecuteSetFilter)
        {
        }

        /// <summary>
        /// Returns the same constant given to the base, so the result is the same either way.
        /// </summary>
        public override CompensatedProductFilterType Type
        {
            get { return CompensatedProductFilterType.ValidationItem; }
        }

        internal override bool HasAvailableItems
        {
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Completes at once and leaves the builder as it is. SetFilter still returns true whenever
        /// a non-null value is chosen.
        /// </summary>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder productCollectionFilterBuilder,
            ValidationResultFilterType? validationResultType)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// The nullable parameter lets ClearValue's default, null, mark the filter as inactive.
        /// </summary>
        private static bool GetIsActive(ValidationResultFilterType? validationResultType)
        {
            return validationResultType != null;
        }
    }
}
