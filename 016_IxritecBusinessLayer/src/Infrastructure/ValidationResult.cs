/*
 * Base for the result of validating one business object: the item is fixed at construction, error
 * codes are appended from inside the assembly, and the result counts as valid while none have been
 * added.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public abstract class ValidationResult<TBusinessObject, TErrorCode> :
       IValidationResult
    {
        private readonly List<TErrorCode> _errorCodes;

        internal ValidationResult(TBusinessObject item)
        {
            this.Item = item;
            this._errorCodes = new List<TErrorCode>();
        }

        public bool IsValid => this._errorCodes.Count == 0;

        public TBusinessObject Item { get; private set; }

        /// <summary>
        /// Hands out the internal list itself, so codes added later also show up through a
        /// previously returned sequence.
        /// </summary>
        public IEnumerable<TErrorCode> GetErrorCodes()
        {
            return this._errorCodes;
        }

        /// <summary>
        /// Duplicates are not checked; the same code can be added twice.
        /// </summary>
        internal void AddErrorCode(TErrorCode errorCode)
        {
            this._errorCodes.Add(errorCode);
        }
    }
}
