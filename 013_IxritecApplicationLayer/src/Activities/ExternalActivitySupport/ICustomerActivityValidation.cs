/*
 * Validation outcome that exposes a boolean Result together with the failed
 * CustomerActivityValidationResult entries.
 */
using Ixritec.BusinessLayer.Activities;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal interface ICustomerActivityValidation
    {
        #region Public members

        IEnumerable<CustomerActivityValidationResult> FailedValidations { get; }

        bool Result { get; }

        #endregion
    }
}
