/*
 * Adds a delivery-specific layer over the shared movement item wrapper: the business-layer
 * delivery item goes to the base constructor and is also kept here with its exact type, so code in
 * the assembly can reach delivery members without casting.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.PosMaterials {
    public abstract class EditablePosMaterialDeliveryMovementItem : EditablePosMaterialMovementItem {
        readonly Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItem _editablePosMaterialDeliveryMovementItem;

        protected EditablePosMaterialDeliveryMovementItem(Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItem editablePosMaterialDeliveryMovementItem, bool removeItemAfterRevertChanges, Func<EditablePosMaterialMovementItem, Task> removeAfterRevertChangesAsync) : base(editablePosMaterialDeliveryMovementItem, removeItemAfterRevertChanges, removeAfterRevertChangesAsync) {
            _editablePosMaterialDeliveryMovementItem = editablePosMaterialDeliveryMovementItem;
        }
        /// <summary>
        /// Returns the same instance the base class wraps, so changes through either reference
        /// affect one object.
        /// </summary>
        internal Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItem BlEditablePosMaterialDeliveryMovementItem {
            get {
                return _editablePosMaterialDeliveryMovementItem;
            }
        }
    }
}
