/*
 * Event arguments carrying one found item of type T, set at construction.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Barcodes
{
    public class ItemDetectedArgs<T> : EventArgs
    {
        public ItemDetectedArgs(T foundItem)
        {
            FoundItem = foundItem;
        }

        public T FoundItem { get; private set; }
    }
}
