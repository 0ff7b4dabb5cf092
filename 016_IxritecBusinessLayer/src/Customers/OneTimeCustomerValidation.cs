/*
 * Collects the findings from validating a one-time customer. Entries can only be added from inside
 * the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Customers
{
    public class OneTimeCustomerValidation
    {
        private readonly List<OneTimeCustomerValidationResult> _failedValidations;

        internal OneTimeCustomerValidation()
        {
            _failedValidations = new List<OneTimeCustomerValidationResult>();
        }

        public bool Result
        {
            get
            {
                // All returns true on an empty list, so a customer with no entries is valid.
                // Entries whose type is not Error are kept but never make Result false.
                return FailedValidations.All(x => x.Type != ValidationResultType.Error);
            }
        }

        public IEnumerable<OneTimeCustomerValidationResult> FailedValidations
        {
            get { return _failedValidations; }
        }

        internal void AddFailedValidation(OneTimeCustomerValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
