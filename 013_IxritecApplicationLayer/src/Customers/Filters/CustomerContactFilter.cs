/*
 * Abstract base for customer contact filters: subclasses report their state, clear their value,
 * apply themselves asynchronously to a collection filter builder, and announce value changes
 * through ValueChanged.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public abstract class CustomerContactFilter
    {
        public abstract CustomerContactFilterType Type { get; }

        public abstract bool IsActive { get; }
        internal abstract bool HasAvailableItems { get; }

        public abstract void ClearValue();

        internal abstract Task<bool> SetFilter(CustomerContactCollectionFilterBuilder filter);

        /// <summary>
        /// The internal constructor limits subclasses to this assembly.
        /// </summary>
        internal CustomerContactFilter()
        {
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// Subclasses call this after their value changes; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
