/*
 * Declares the abstract contract for a final-order filter: a type tag, an active flag, clearing
 * its value, and an asynchronous step that applies the filter to a
 * FinalOrderCollectionFilterBuilder and returns a bool.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public abstract class FinalOrderFilter
    {
        /// <summary>
        /// The internal constructor keeps subclasses inside this assembly and its friend
        /// assemblies.
        /// </summary>
        internal FinalOrderFilter()
        {
        }

        public abstract FinalOrderFilterType Type { get; }
        
        public abstract bool IsActive { get; }
        
        internal abstract bool HasAvailableItems { get; }
        
        public abstract void ClearValue();
        
        internal abstract Task<bool> SetFilter(FinalOrderCollectionFilterBuilder filter);
        
        public event EventHandler ValueChanged;
    }
}
