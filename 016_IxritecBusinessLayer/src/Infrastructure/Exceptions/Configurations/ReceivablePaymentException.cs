/*
 * Exception holding a ReceivablePaymentConfigurationAndCustomizationError in Error, set once by
 * the internal constructor. Outside the assembly it can be caught and read but not created.
 */
using System;
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations
{
    public class ReceivablePaymentException : Exception
    {
        #region Constructors
        internal ReceivablePaymentException(ReceivablePaymentConfigurationAndCustomizationError receivablePaymentExceptionError)
        {
            Error = receivablePaymentExceptionError; 
        }
        #endregion
        #region Properties
        public ReceivablePaymentConfigurationAndCustomizationError Error { get; private set; }
        #endregion
    }
}
