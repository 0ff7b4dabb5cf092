/*
 * Edits a pickup movement item counted by quantity rather than by serial number. Every Quantity
 * change is written to the business item and then reported through a callback together with the
 * product's internal id. A snapshot of all editable values is taken at construction, unless the
 * item is to be removed on revert, and again after every save. Reverting writes that snapshot back
 * through the normal setters. Validation requires a positive quantity and, when the creator asks
 * for it, a reason.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Codelists;

    using Core;

    public class EditablePosMaterialPickupMovementItemWithoutSerialNumber : EditablePosMaterialPickupMovementItem
    {
        private readonly Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithoutSerialNumber _editablePosMaterialPickupMovementItemWithoutSerialNumber;
        private readonly bool _isReasonMandatory;
        /// <summary>
        /// Not readonly because DisposeItem sets it to null, so Quantity may only be set before
        /// disposal.
        /// </summary>
        private Action<decimal, int> _updatePosMaterialQuantity;
        /// <summary>
        /// A mutable struct held in a non-readonly field, so SaveProperties assigns its properties
        /// in place rather than on a temporary copy.
        /// </summary>
        private MovementItemWithoutSerialNumberSavedProperties _savedProperties;

        internal EditablePosMaterialPickupMovementItemWithoutSerialNumber(
            Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithoutSerialNumber editablePosMaterialPickupMovementItemWithoutSerialNumber,
            bool removeItemAfterRevertChanges,
            Func<EditablePosMaterialMovementItem, Task> removeAfterRevertChangesAsync,
            Action<decimal, int> updatePosMaterialQuantity,
            bool isReasonMandatory)
            : base(editablePosMaterialPickupMovementItemWithoutSerialNumber, removeItemAfterRevertChanges, removeAfterRevertChangesAsync)
        {
            _editablePosMaterialPickupMovementItemWithoutSerialNumber = editablePosMaterialPickupMovementItemWithoutSerialNumber;
            _isReasonMandatory = isReasonMandatory;
            _updatePosMaterialQuantity = updatePosMaterialQuantity;
            _savedProperties = new MovementItemWithoutSerialNumberSavedProperties();

            // With removeItemAfterRevertChanges true no snapshot is taken here; the first snapshot
            // then comes from ExecuteAfterSave.
            if (!removeItemAfterRevertChanges)
            {
                SaveProperties();
            }
        }

        public decimal Quantity
        {
            get
            {
                return _editablePosMaterialPickupMovementItemWithoutSerialNumber.Quantity;
            }

            set
            {
                // The business item is updated before the callback fires. The callback receives
                // the new value itself, not a difference: changing 3 to 5 passes 5.
                _editablePosMaterialPickupMovementItemWithoutSerialNumber.Quantity = value;
                _updatePosMaterialQuantity(value, Product.BlProduct.ProductInternalId);
            }
        }

        public ValidationResult<PickupMovementItemWithoutSerialNumberFailedValidation> Validate()
        {
            var failedValidations = new List<PickupMovementItemWithoutSerialNumberFailedValidation>();

            // Zero and negative values both count as empty, so 0 or -2 each give EmptyQuantity.
            // Both failures can appear in one result.
            if (Quantity <= 0)
            {
                failedValidations.Add(PickupMovementItemWithoutSerialNumberFailedValidation.EmptyQuantity);
            }

            if (_isReasonMandatory && (Reason == null))
            {
                failedValidations.Add(PickupMovementItemWithoutSerialNumberFailedValidation.EmptyReason);
            }

            return new ValidationResult<PickupMovementItemWithoutSerialNumberFailedValidation>(failedValidations);
        }

        /// <summary>
        /// Base revert handling runs first, then the saved snapshot is written back.
        /// </summary>
        protected override void RevertAfterRevertChanges()
        {
            base.RevertAfterRevertChanges();
            RevertProperties();
        }

        /// <summary>
        /// The snapshot is refreshed after base save handling, so a later revert returns to the
        /// values just saved rather than older ones.
        /// </summary>
        protected override void ExecuteAfterSave()
        {
            base.ExecuteAfterSave();
            SaveProperties();
        }

        protected override void DisposeItem()
        {
            base.DisposeItem();
            // Drops the callback so the disposed item no longer reports quantities to its owner.
            _updatePosMaterialQuantity = null;
        }

        /// <summary>
        /// Copies every editable value into the snapshot, including the codelist, text, number and
        /// note values inherited from the base item.
        /// </summary>
        private void SaveProperties()
        {
            _savedProperties.Quantity = Quantity;
            _savedProperties.Reason = Reason;
            _savedProperties.Codelist1Value = Codelist1Value;
            _savedProperties.Codelist2Value = Codelist2Value;
            _savedProperties.Codelist3Value = Codelist3Value;
            _savedProperties.Codelist4Value = Codelist4Value;
            _savedProperties.Codelist5Value = Codelist5Value;
            _savedProperties.Codelist6Value = Codelist6Value;
            _savedProperties.TextField = TextField;
            _savedProperties.IntegerField = IntegerField;
            _savedProperties.DecimalField = DecimalField;
            _savedProperties.Note = Note;
        }

        private void RevertProperties()
        {
            // Quantity is restored through its setter, so reverting also fires the quantity
            // callback with the saved value.
            Quantity = _savedProperties.Quantity;
            Reason = _savedProperties.Reason;
            Codelist1Value = _savedProperties.Codelist1Value;
            Codelist2Value = _savedProperties.Codelist2Value;
            Codelist3Value = _savedProperties.Codelist3Value;
            Codelist4Value = _savedProperties.Codelist4Value;
            Codelist5Value = _savedProperties.Codelist5Value;
            Codelist6Value = _savedProperties.Codelist6Value;
            TextField = _savedProperties.TextField;
            IntegerField = _savedProperties.IntegerField;
            DecimalField = _savedProperties.DecimalField;
            Note = _savedProperties.Note;
        }
    }

    /// <summary>
    /// Value-type snapshot of the twelve editable values that RevertProperties writes back.
    /// </summary>
    internal struct MovementItemWithoutSerialNumberSavedProperties
    {
        internal decimal Quantity { get; set; }

        internal CodelistItem Reason { get; set; }

        internal CodelistItem Codelist1Value { get; set; }

        internal CodelistItem Codelist2Value { get; set; }

        internal CodelistItem Codelist3Value { get; set; }

        internal CodelistItem Codelist4Value { get; set; }

        internal CodelistItem Codelist5Value { get; set; }

        internal CodelistItem Codelist6Value { get; set; }

        internal string TextField { get; set; }

        internal int? IntegerField { get; set; }

        internal decimal? DecimalField { get; set; }

        internal string Note { get; set; }
    }

    public enum PickupMovementItemWithoutSerialNumberFailedValidation
    {
        EmptyQuantity = 0,
        EmptyReason
    }
}
