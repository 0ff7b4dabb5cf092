/*
 * Abstract base that booking-sheet orders and logs share, exposing definition, creation date,
 * creator and item kind without the concrete type.
 */
using System;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public abstract class BookingSheetItem 
    {
        public abstract Definition.BookingSheetDefinition BookingSheetDefinition { get; }
        
        public abstract DateTime? CreationDate { get; }

        public abstract Users.User Creator { get; }

        public abstract BookingSheetItemType BookingSheetItemType { get; }

        internal virtual void InternalDispose() {}
    }
}
