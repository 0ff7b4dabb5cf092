/*
 * Event data with the previous and new budget internal ids, either of which may be null.
 */
using System;

namespace Ixritec.ApplicationLayer.Payments
{
    internal class RequestBudgetValidationEventArgs : EventArgs
    {
        internal int? PreviousBudgetInternalId { get; set; }
        internal int? NewBudgetInternalId { get; set; }
    }
}
