/*
 * Lets the caller change a rebate value and be told when the value's overall validation outcome
 * changes. Setting Value writes through to the business-layer definition and re-runs validation.
 * ValidationStatusChanged is raised only when the new status differs from the last one recorded.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class EditableRebateDefinition : RebateDefinition
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.EditableRebateDefinition _editableRebateDefinition;

        /// <summary>
        /// Last status seen by the Value setter. It starts at the enum's default, so the first set
        /// raises the event only if its status differs from that default.
        /// </summary>
        private ValidationStatus _lastValidationStatus;

        public EditableRebateDefinition(
            Ixritec.BusinessLayer.BookingSheets.Definition.EditableRebateDefinition rebateDefinition, string unitName)
            : base(rebateDefinition, unitName)
        {
            _editableRebateDefinition = rebateDefinition;
        }

        public event EventHandler<ValidationStatus> ValidationStatusChanged;

        /// <summary>
        /// Hides the base read-only Value to add a setter. The getter still reads the same
        /// business-layer object, so it returns the value just written.
        /// </summary>
        public new decimal Value
        {
            get { return base.Value; }
            set
            {
                _editableRebateDefinition.Value = value;
                ValidationStatus currentValidationStatus = GetValidationStatus();
                if (currentValidationStatus != _lastValidationStatus)
                {
                    _lastValidationStatus = currentValidationStatus;
                    OnValidationStatusChanged(currentValidationStatus);
                }
            }
        }

        public RebateDefinitionValidation Validate()
        {
            return new RebateDefinitionValidation(_editableRebateDefinition.Validate());
        }

        /// <summary>
        /// Errors outrank warnings: one warning plus one error gives
        /// OneOrMoreErrorValidationsFailed, warnings alone give FailedOnlyWarningValidations, and
        /// no failures give IsValid.
        /// </summary>
        public ValidationStatus GetValidationStatus()
        {
            var status = ValidationStatus.IsValid;

            var errors = Validate().GetFailedValidations();

            if (errors.Any(x => x.Type == Infrastructure.ValidationResultType.Error))
            {
                status = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }
            else if (errors.Count > 0)
            {
                status = ValidationStatus.FailedOnlyWarningValidations;
            }
            return status;
        }

        protected virtual void OnValidationStatusChanged(ValidationStatus e)
        {
            ValidationStatusChanged?.Invoke(this, e);
        }
    }
}
