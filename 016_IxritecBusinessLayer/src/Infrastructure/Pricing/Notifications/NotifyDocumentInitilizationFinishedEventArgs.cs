/*
 * Carries the manual discounts available and a TaskCompletionSource along with the
 * initialization-finished event. Pricing forwards it to its own InitilizationFinished handlers,
 * which are left to complete the source. When no handler is attached, Pricing sets the result to
 * true itself.
 */
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications
{
    /// <summary>
    /// Notify document items are inicialized object
    /// </summary>
    internal class NotifyDocumentInitilizationFinishedEventArgs : EventArgs
    {

        internal NotifyDocumentInitilizationFinishedEventArgs(TaskCompletionSource<object> taskCompletion, IEnumerable<Discount> availableManualDiscounts)
        {
            TaskCompletion = taskCompletion;
            AvailableManualDiscounts = availableManualDiscounts;
        }

        /// <summary>
        /// Any wait on this source's Task stays pending until something completes it.
        /// </summary>
        internal TaskCompletionSource<object> TaskCompletion { get; }

        /// <summary>
        /// Available manual discounts
        /// </summary>
        internal IEnumerable<Discount> AvailableManualDiscounts { get; }
    }

}
