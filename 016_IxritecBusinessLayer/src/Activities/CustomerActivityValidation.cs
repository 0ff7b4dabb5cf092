/*
 * Collects the failed checks of a customer activity validation. Result is true when no failure has
 * the Error type, so an empty list, or one holding only other result types, still passes.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Activities
{
    public class CustomerActivityValidation
    {
        private readonly List<CustomerActivityValidationResult> _failedValidations;

        internal CustomerActivityValidation()
        {
            _failedValidations = new List<CustomerActivityValidationResult>();
        }

        public bool Result
        {
            get { return FailedValidations.All(x => x.Type != ValidationResultType.Error); }
        }

        public IEnumerable<CustomerActivityValidationResult> FailedValidations
        {
            get { return _failedValidations; }
        }

        internal void AddFailedValidation(CustomerActivityValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
