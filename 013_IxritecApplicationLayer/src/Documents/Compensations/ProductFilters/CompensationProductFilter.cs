/*
 * Abstract contract that parallels the compensated filter base but is typed by
 * CompensationProductFilterType. It covers the type, the active flag, clearing, and an async
 * SetFilter that reports whether the builder was changed.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters
{
    public abstract class CompensationProductFilter
    {
        public abstract CompensationProductFilterType Type { get; }

        public abstract bool IsActive { get; }

        public abstract void ClearValue();

        internal abstract Task<bool> SetFilter(ProductCollectionFilterBuilder filter);

        internal abstract bool HasAvailableItems { get; }

        internal CompensationProductFilter()
        {
        }
    }
}
