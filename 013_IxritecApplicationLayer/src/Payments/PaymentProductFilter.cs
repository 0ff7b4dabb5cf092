/*
 * Contract for a payment product filter: its type, whether it is active, clearing its value, and
 * applying it to a collection filter builder.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public abstract class PaymentProductFilter
    {
        public abstract PaymentProductFilterType Type { get; }
        public abstract bool IsActive { get; }
        internal abstract bool HasAvailableItems { get; }

        public abstract void ClearValue();

        /// <summary>
        /// Returns whether anything was applied to the builder.
        /// </summary>
        internal abstract Task<bool> SetFilter(IPaymentProductCollectionFilterBuilder filter);
    }
}
