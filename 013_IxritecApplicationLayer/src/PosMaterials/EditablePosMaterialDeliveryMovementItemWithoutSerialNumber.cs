/*
 * Handles a delivery item counted by quantity rather than serial number, and gives it a revert
 * that restores values. A private snapshot of the editable fields is taken at construction for
 * items that already exist and again after each save. When the base class calls the revert hook,
 * the snapshot is written back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.PosMaterials {
    public class EditablePosMaterialDeliveryMovementItemWithoutSerialNumber : EditablePosMaterialDeliveryMovementItem {
        private readonly Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithoutSerialNumber _editablePosMaterialDeliveryMovementItemWithoutSerialNumber;
        private MovementItemWithoutSerialNumberSavedProperties _savedProperties;

        internal EditablePosMaterialDeliveryMovementItemWithoutSerialNumber(Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithoutSerialNumber editablePosMaterialDeliveryMovementItemWithoutSerialNumber, bool removeItemAfterRevertChanges, System.Func<EditablePosMaterialMovementItem, Task> removeAfterRevertChangesAsync) : base(editablePosMaterialDeliveryMovementItemWithoutSerialNumber, removeItemAfterRevertChanges, removeAfterRevertChangesAsync) {
            _editablePosMaterialDeliveryMovementItemWithoutSerialNumber = editablePosMaterialDeliveryMovementItemWithoutSerialNumber;
            _savedProperties = new MovementItemWithoutSerialNumberSavedProperties();
            // Items flagged for removal on revert are discarded by the base instead of restored,
            // so they need no snapshot until their first save.
            if (!removeItemAfterRevertChanges) {
                SaveProperties();
            }
        }

        public decimal Quantity {
            get {
                return _editablePosMaterialDeliveryMovementItemWithoutSerialNumber.Quantity;
            }
            set {
                _editablePosMaterialDeliveryMovementItemWithoutSerialNumber.Quantity = value;
            }
        }

        /// <summary>
        /// Any quantity of zero or below, for example 0 or -1.5, yields EmptyQuantity; otherwise
        /// the result holds no failures.
        /// </summary>
        public ValidationResult<DeliveryMovementItemWithoutSerialNumberFailedValidation> Validate() {
            var failedValidations = new List<DeliveryMovementItemWithoutSerialNumberFailedValidation>();

            if (Quantity <= 0) {
                failedValidations.Add(DeliveryMovementItemWithoutSerialNumberFailedValidation.EmptyQuantity);
            }

            return new ValidationResult<DeliveryMovementItemWithoutSerialNumberFailedValidation>(failedValidations);
        }

        protected override void RevertAfterRevertChanges() {
            base.RevertAfterRevertChanges();
            RevertProperties();
        }

        /// <summary>
        /// Runs after the base clears the remove-on-revert flag in SaveAsync, so the values just
        /// saved become the state a later revert returns to.
        /// </summary>
        protected override void ExecuteAfterSave() {
            base.ExecuteAfterSave();
            SaveProperties();
        }

        /// <summary>
        /// Captures quantity, the six codelist values, the three typed fields and the note; the
        /// product is not part of the snapshot. Codelist values are stored as wrappers whose
        /// setters write back the underlying business item.
        /// </summary>
        private void SaveProperties() {
            _savedProperties.Quantity = Quantity;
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

        /// <summary>
        /// Writes each saved value back through the property setters over the same fields
        /// SaveProperties captures, so the two methods must be changed together.
        /// </summary>
        private void RevertProperties() {
            Quantity = _savedProperties.Quantity;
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
}
