/*
 * Abstract contract for warehouse product filters: a type tag, an activity flag, a reset, and an
 * internal step that applies the filter to a product query builder.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public abstract class WarehouseProductFilter
    {
        internal WarehouseProductFilter()
        { }

        public abstract WarehouseProductFilterType Type { get; }

        public abstract bool IsActive { get; }

        public abstract void ClearValue();

        internal abstract Task<bool> SetFilter(ProductCollectionFilterBuilder filter);
    }
}
