/*
 * Pairs the severity and the reason of one failed unload-level check. Unlike the item result, its
 * setters are internal, so code in this assembly can change them after construction.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class UnloadValidationResult
    {
        #region Constructors and Destructors

        /// <summary>
        /// Only code in this assembly can create results.
        /// </summary>
        internal UnloadValidationResult(
            ValidationResultType type, UnloadValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        #endregion


        #region Public Properties

        public ValidationResultType Type { get; internal set; }
        public UnloadValidationFailure Identification { get; internal set; }

        #endregion
    }
}
