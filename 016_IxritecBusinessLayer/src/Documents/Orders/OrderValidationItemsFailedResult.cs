/*
 * Holds the result of a failed check on order items. It adds error and warning counts to the base
 * result's type and failure identification. Both counts start at zero and can only be changed
 * inside the assembly.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class OrderValidationItemsFailedResult : OrderValidationResult
    {
        #region Constructors

        internal OrderValidationItemsFailedResult(ValidationResultType type, OrderValidationFailure identification) : base(type, identification)
        {
            Type = type;
            Identification = identification;
            ErrorCount = 0;
            WarningCount = 0;
        }

        #endregion

        #region Public Properties

        public int ErrorCount { get; internal set; }
        public int WarningCount { get; internal set; }

        #endregion

    }
}
