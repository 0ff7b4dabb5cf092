/*
 * Abstract base for customer filters that apply themselves asynchronously to a collection filter
 * builder, restore from serialized values, and notify listeners through ValueChanged.
 */
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public abstract class CustomerFilter
    {
        public abstract CustomerFilterType Type { get; }

        public abstract bool IsActive { get; }

        internal abstract bool HasAvailableItems { get; }

        public abstract void ClearValue();

        internal abstract System.Threading.Tasks.Task<bool> SetFilter(CustomerCollectionFilterBuilder filter);

        internal abstract void SetNewValue(SerializedCustomerFilterValue value);

        /// <summary>
        /// The internal constructor keeps subclasses inside this assembly.
        /// </summary>
        internal CustomerFilter()
        {
        }

        public event System.EventHandler ValueChanged;

        protected void OnValueChanged()
        {
            // The null-conditional call makes raising the event with no subscribers do nothing.
            this.ValueChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
