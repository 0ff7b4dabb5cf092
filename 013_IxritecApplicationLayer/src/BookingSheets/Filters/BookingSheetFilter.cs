using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Filters
{
    /// <summary>
    /// Class that identifies a filter that can be applied on BookingSheets.
    /// </summary>
    public abstract class BookingSheetFilter
    {
        /// <summary>
        /// Raised when the filter value changes..
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Type of the filter.
        /// </summary>
        public abstract BookingSheetFilterType Type { get; }

        /// <summary>
        /// Indicates if a value was set for the filter.
        /// </summary>
        public abstract bool IsActive { get; }

        /// <summary>
        /// Indicates if the filter has choices available. 
        /// Choices are loaded when the <see cref="SetFilter"/> is called.
        /// </summary>
        internal abstract bool HasAvailableItems { get; }

        /// <summary>
        /// Initializes a new instance; only filters of this assembly can derive from this class.
        /// </summary>
        internal BookingSheetFilter()
        {
        }

        /// <summary>
        /// Clears the value of the filter.
        /// <para>
        /// Accessing the value after calling this method will throw <see cref="InvalidOperationException"/>
        /// </para>
        /// </summary>
        public abstract void ClearValue();

        /// <summary>
        /// Sets the filter into the definition builder instance so it will be applied at the next search.
        /// </summary>
        /// <param name="filter">The <see cref="BookingSheetDefinitionCollectionFilterBuilder"/> instance representing the filter that will be applied at the next search.</param>
        internal abstract Task<bool> SetFilter(BookingSheetDefinitionCollectionFilterBuilder filter);
    }
}
