/*
 * Pairs the severity and the reason of one failed unload item check. Both values are fixed at
 * construction because their setters are private.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class UnloadItemValidationResult
    {
        #region Constructors and Destructors

        /// <summary>
        /// Only code in this assembly can create results.
        /// </summary>
        internal UnloadItemValidationResult(
            ValidationResultType type, UnloadItemValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        #endregion


        #region Public Properties

        public ValidationResultType Type { get; private set; }
        public UnloadItemValidationFailure Identification { get; private set; }

        #endregion
    }
}
