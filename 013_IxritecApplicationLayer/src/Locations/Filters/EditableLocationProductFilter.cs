/*
 * Shared contract for location product filters: each reports its type and whether it is active,
 * can be cleared, and writes its condition into a product filter builder.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Locations.Filters
{
    public abstract class EditableLocationProductFilter
    {
        internal EditableLocationProductFilter()
        {
        }

        public abstract EditableLocationProductFilterType Type { get; }

        public abstract bool IsActive { get; }

        internal abstract bool HasAvailableItems { get; }

        public abstract void ClearValue();

        internal abstract Task<bool> SetFilter(ProductCollectionFilterBuilder filter);
    }
}
