/*
 * Collects the failed checks for one unload item. Result is true unless a collected result has
 * type Error, so an empty list, or a list holding only non-error results, still passes.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class UnloadItemValidation
    {
        #region Constants and Fields

        /// <summary>
        /// Filled only through AddFailedValidation and exposed read-only through FailedValidations.
        /// </summary>
        private readonly List<UnloadItemValidationResult> _failedValidations;

        #endregion


        #region Constructors and Destructors

        internal UnloadItemValidation()
        {
            _failedValidations = new List<UnloadItemValidationResult>();
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// All returns true on an empty sequence, so an item with no failures is valid.
        /// </summary>
        public bool Result
        {
            get { return FailedValidations.All(x => x.Type != ValidationResultType.Error); }
        }

        public IEnumerable<UnloadItemValidationResult> FailedValidations
        {
            get { return _failedValidations; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends without checking for duplicates, so the same failure can appear more than once.
        /// </summary>
        internal void AddFailedValidation(UnloadItemValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
        #endregion
    }
}
