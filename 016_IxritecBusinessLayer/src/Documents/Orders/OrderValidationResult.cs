/*
 * Carries the outcome of one order validation: a result type and failure identification,
 * optionally a custom validation id, text and navigation action type, plus a campaign. Both
 * constructors and every setter are internal, so instances are only built and changed within the
 * assembly. The longer constructor chains to the shorter one, so type and identification are set
 * before the custom fields.
 */
using System;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Validation result.
    /// Identification - Identification about failed validation.
    /// CustomValidationId - Validation text code list id.
    /// CustomValidationText - Validation text.
    /// CustomValidationNavigationActionType - Order navigation action type.
    /// </summary>
    public class OrderValidationResult
    {
        #region Constructors

        internal OrderValidationResult(ValidationResultType type, OrderValidationFailure identification)
        {
            Type = type;
            Identification = identification;

        }

        internal OrderValidationResult(ValidationResultType type, OrderValidationFailure identification, string customValidationId, string customValidationText, OrderCustomValidationNavigationActionType customValidationNavigationActionType) : this(type, identification)
        {
            CustomValidationText = customValidationText;
            CustomValidationId = customValidationId;
            CustomValidationNavigationActionType = customValidationNavigationActionType;
        }

        #endregion

        #region Public Properties

        public ValidationResultType Type { get; internal set; }
        public OrderValidationFailure Identification { get; internal set; }
        public string CustomValidationId { get; internal set; }
        public string CustomValidationText { get; internal set; }
        public OrderCustomValidationNavigationActionType CustomValidationNavigationActionType { get; internal set; }
        /// <summary>
        /// Neither constructor sets the campaign; it stays null unless assigned afterwards through
        /// the internal setter.
        /// </summary>
        public Campaign Campaign { get; internal set; }

        #endregion
    }
}
