/*
 * Event arguments holding several found items and an asynchronous callback that takes a single
 * item, both set at construction. FoundItems is kept as the sequence given, so a lazy sequence is
 * re-evaluated on each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    public class MultipleItemsDetectedArgs<T> : EventArgs
    {
        public MultipleItemsDetectedArgs(IEnumerable<T> foundItems, Func<T, Task> afterItemSelectedActionAsync)
        {
            FoundItems = foundItems;
            AfterItemSelectedActionAsync = afterItemSelectedActionAsync;
        }

        public IEnumerable<T> FoundItems { get; private set; }
        public Func<T, Task> AfterItemSelectedActionAsync { get; private set; }
    }
}
