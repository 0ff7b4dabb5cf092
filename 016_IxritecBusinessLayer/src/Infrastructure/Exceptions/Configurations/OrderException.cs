/*
 * Exception holding an OrderConfigurationAndCustomizationError in Error, set only by the internal
 * constructor. No message or inner exception reaches the base Exception.
 */
using System;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations
{
    public class OrderException : Exception
    {
        #region Konstruktory
        internal OrderException(OrderConfigurationAndCustomizationError orderExceptionError)
        {
            Error = orderExceptionError; 
        }
        #endregion

        #region Properties
        public OrderConfigurationAndCustomizationError Error { get; private set; }
        #endregion
    }
}
