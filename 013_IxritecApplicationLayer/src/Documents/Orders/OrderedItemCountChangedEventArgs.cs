/*
 * Event data holding an ordered item count before and after a change, set once in the constructor.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderedItemCountChangedEventArgs: EventArgs
    {
        public OrderedItemCountChangedEventArgs(int previousCount, int currentCount)
        {
            PreviousCount = previousCount;
            CurrentCount = currentCount;
        }

        public int PreviousCount { get; }

        public int CurrentCount { get; }
    }
}
