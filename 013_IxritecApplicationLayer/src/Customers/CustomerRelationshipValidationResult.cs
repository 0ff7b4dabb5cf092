/*
 * Holds the failed checks of a customer or contact relationship. The outcome counts as passed only
 * when that sequence has no item.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Result of validating a customer or contact relationship.
    /// </summary>
    public class CustomerRelationshipValidationResult
    {
        private readonly IEnumerable<CustomerRelationShipValidationError> _failedValidations;

        internal CustomerRelationshipValidationResult(IEnumerable<CustomerRelationShipValidationError> failedValidations)
        {
            _failedValidations = failedValidations;
        }

        /// <summary>
        /// Any() runs over the sequence on each read, so a lazily built sequence is evaluated again
        /// every time Result is read.
        /// </summary>
        public bool Result { get { return !_failedValidations.Any(); } }

        public IEnumerable<CustomerRelationShipValidationError> FailedValidations { get { return _failedValidations; } }
    }
}
