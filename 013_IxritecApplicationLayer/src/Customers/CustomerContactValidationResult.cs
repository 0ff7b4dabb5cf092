using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Reprezentuje výsledek validace kontaktu.
    /// </summary>
    public class CustomerContactValidationResult
    {
        private readonly IEnumerable<CustomerContactValidationError> _failedValidations;

        internal CustomerContactValidationResult(IEnumerable<CustomerContactValidationError> failedValidations)
        {
            // The collection is stored, not copied, so the result reflects the list it was given.
            _failedValidations = failedValidations;
        }

        /// <summary>
        /// Příznak určující zda probehla validace v pořádku.
        /// </summary>
        public bool Result { get { return !_failedValidations.Any(); } }

        /// <summary>
        /// Kolice selhění validace.
        /// </summary>
        public IEnumerable<CustomerContactValidationError> FailedValidations { get { return _failedValidations; } }
    }
}
