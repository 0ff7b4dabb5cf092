/*
 * Event data for a quantity change, holding the new and old decimal values; both are set once by
 * the internal constructor, which takes new before old, and are read-only afterwards.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Compensations.Data
{
    public class ItemQuantityChangedEventArgs : EventArgs
    {
        private readonly decimal _newQuantity;
        private readonly decimal _oldQuantity;

        internal ItemQuantityChangedEventArgs(decimal newQuantity, decimal oldQuantity)
        {
            _newQuantity = newQuantity;
            _oldQuantity = oldQuantity;
        }

        public decimal NewQuantity
        {
            get { return _newQuantity; }
        }

        public decimal OldQuantity
        {
            get { return _oldQuantity; }
        }
    }
}
