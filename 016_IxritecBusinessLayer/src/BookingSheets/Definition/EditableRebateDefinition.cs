/*
 * Wraps a rebate definition whose value can be edited and tracks it against two baselines.
 * ObjectInitValue marks changes since the last object-level checkpoint, and DbInitValue marks
 * changes against the stored value. Callers move each baseline forward with the Update methods or
 * roll the value back with Revert.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class EditableRebateDefinition : RebateDefinition
    {
        public EditableRebateDefinition(BookingSheetProductGroup productGroup, int rebateId, int? bookingSheetOrderId)
            : base(productGroup, rebateId, bookingSheetOrderId, false)
        {
        }

        public decimal Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
            }
        }

        internal bool WasDbValueChanged 
        { 
            get
            { 
                return this.Value != this.DbInitValue; 
            }
        }

        internal bool WasChanged
        {
            get
            {
                return Value != this.ObjectInitValue;
            }
        }

        /// <summary>
        /// At most one failure is reported because the checks are exclusive. With OriginalValue 10,
        /// a Value of -1 gives only ValueIsLessThanZero, 12 gives ValueIsGreaterThanOriginalValue,
        /// and 0 through 10 return an empty validation.
        /// </summary>
        public RebateDefinitionValidation Validate()
        {
            RebateDefinitionValidation validation = new RebateDefinitionValidation();
            if (Value < 0)
            {
                validation.AddFailedValidation(new RebateDefinitionValidationResult(ValidationResultType.Error, RebateDefinitionValidationFailure.ValueIsLessThanZero));
            }
            else if (Value > this.OriginalValue)
            {
                validation.AddFailedValidation(new RebateDefinitionValidationResult(ValidationResultType.Error, RebateDefinitionValidationFailure.ValueIsGreaterThanOriginalValue));
            }
            return validation;
        }

        internal void UpdateObjectInitValue()
        { 
            this.ObjectInitValue = this.Value;
        }

        internal void UpdateDbInitValue()
        {
            this.DbInitValue = this.Value;
        }

        /// <summary>
        /// Resets Value to the object baseline, so WasChanged turns false while WasDbValueChanged
        /// may stay true.
        /// </summary>
        internal void Revert()
        {
            Value = ObjectInitValue;
        }
    }
}
