/*
 * Exception that carries a BookingSheetConfigurationError in its read-only Error property. Only
 * this assembly can construct it, and the base Exception gets no message.
 */
using System;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations
{
    public class BookingSheetException : Exception
    {

        #region Constructors
        internal BookingSheetException(BookingSheetConfigurationError bookingSheetConfigurationError)
        {
            Error = bookingSheetConfigurationError;
        }
        #endregion Constructors

        #region Properties
        public BookingSheetConfigurationError Error { get; }
        #endregion Properties
    }
}
