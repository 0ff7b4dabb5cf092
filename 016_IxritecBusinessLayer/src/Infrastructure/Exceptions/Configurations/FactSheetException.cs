/*
 * Exception holding a FactSheetExceptionError in Error, assigned only by the internal constructor.
 * The base Exception is built without any message.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations
{
    public class FactSheetException : Exception
    {
        #region Constructors

        internal FactSheetException(FactSheetExceptionError factSheetExceptionError)
        {
            Error = factSheetExceptionError;
        }
        #endregion Constructors

        #region Properties
        public FactSheetExceptionError Error { get; private set; }
        #endregion Properties
    }
}
