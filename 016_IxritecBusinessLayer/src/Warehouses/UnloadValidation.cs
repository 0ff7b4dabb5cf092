/*
 * Collects the failed checks for a whole unload. Result is true unless one of them has type Error,
 * so an unload with no recorded failures, or with only non-error ones, passes.
 * ValidationRepository.ValidateUnload fills it.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class UnloadValidation
    {
        #region Constants and Fields

        /// <summary>
        /// Filled only through AddFailedValidation and exposed read-only through FailedValidations.
        /// </summary>
        private readonly List<UnloadValidationResult> _failedValidations;

        #endregion


        #region Constructors and Destructors

        internal UnloadValidation()
        {
            _failedValidations = new List<UnloadValidationResult>();
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// All returns true on an empty list, so an unload with no failures is valid.
        /// </summary>
        public bool Result
        {
            get
            {
                return FailedValidations.All(
                    x =>
                    x.Type !=
                    ValidationResultType.
                        Error);
            }
        }

        public IEnumerable<UnloadValidationResult> FailedValidations
        {
            get { return _failedValidations; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends without checking for duplicates.
        /// </summary>
        internal void AddFailedValidation(UnloadValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }

        #endregion
    }
}
