/*
 * Exception holding a CompensationConfigurationAndCustomizationError in Error, which only the
 * internal constructor sets through a private setter. Other assemblies can catch it but not create
 * it.
 */
using System;
using Ixritec.BusinessLayer.Documents.Compensations;


namespace Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations
{
    public class CompensationException : Exception
    {
        #region Constructors
        internal CompensationException(CompensationConfigurationAndCustomizationError compensationExceptionError)
        {
            Error = compensationExceptionError;
        }
        #endregion Constructors
        #region Properties
        public CompensationConfigurationAndCustomizationError Error { get; private set; }
        #endregion Properties
    }
}
