/*
 * Abstract base for product filters: each reports its type and whether it is active, can clear its
 * value, and asynchronously applies itself to a business-layer collection filter builder.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public abstract class ProductFilter
    {
        public abstract ProductFilterType Type { get; }

        public abstract bool IsActive { get; }

        internal abstract bool HasAvailableItems { get; }

        public event EventHandler ValueChanged;

        public abstract void ClearValue();

        /// <summary>
        /// The internal constructor means only this assembly can derive filters.
        /// </summary>
        internal ProductFilter() { }

        internal abstract Task<bool> SetFilter(Ixritec.BusinessLayer.Products.ProductCollectionFilterBuilder filter);
    }
}
