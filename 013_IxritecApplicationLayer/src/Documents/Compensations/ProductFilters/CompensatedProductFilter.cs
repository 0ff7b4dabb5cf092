/*
 * Abstract contract for a compensation product filter: a type, whether a value is chosen, a way to
 * clear it, and an async SetFilter that reports whether it applied conditions to the builder.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public abstract class CompensatedProductFilter
    {
        public abstract CompensatedProductFilterType Type { get; }

        public abstract bool IsActive { get; }

        public abstract void ClearValue();

        internal abstract Task<bool> SetFilter(ProductCollectionFilterBuilder filter);

        internal abstract bool HasAvailableItems { get; }

        internal CompensatedProductFilter()
        {
        }
    }
}
