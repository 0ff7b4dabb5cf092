/*
 * Presents a business-layer customer activity validation through the ICustomerActivityValidation
 * interface. The overall result and the failed validation entries are read from the wrapped object
 * on each access.
 */
using Ixritec.BusinessLayer.Activities;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal class BlWrapperCustomerActivityValidation : ICustomerActivityValidation
    {
        private readonly Ixritec.BusinessLayer.Activities.CustomerActivityValidation _customerActivityValidation;

        internal BlWrapperCustomerActivityValidation(Ixritec.BusinessLayer.Activities.CustomerActivityValidation customerActivityValidation)
        {
            _customerActivityValidation = customerActivityValidation;
        }

        /// <summary>
        /// Returns the wrapped sequence as is, so callers see the business-layer result objects.
        /// </summary>
        public IEnumerable<CustomerActivityValidationResult> FailedValidations
        {
            get
            {
                return _customerActivityValidation.FailedValidations;
            }
        }

        public bool Result
        {
            get
            {
                return _customerActivityValidation.Result;
            }
        }
    }
}
