/*
 * Exposes the pickup form of an editable movement item over a business-layer pickup item. It adds
 * a pickup reason that is converted between the application's CodelistItem wrapper and the
 * business-layer codelist value on every read and write.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
    using System;
    using System.Threading.Tasks;

    using Codelists;

    public abstract class EditablePosMaterialPickupMovementItem : EditablePosMaterialMovementItem
    {
        /// <summary>
        /// Typed reference to the same object handed to the base constructor, so pickup members
        /// such as Reason can be reached without casting.
        /// </summary>
        private readonly Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItem _editablePosMaterialPickupMovementItem;

        protected EditablePosMaterialPickupMovementItem(
            Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItem editablePosMaterialPickupMovementItem,
            bool removeItemAfterRevertChanges,
            Func<EditablePosMaterialMovementItem, Task> removeAfterRevertChangesAsync)
            : base(editablePosMaterialPickupMovementItem, removeItemAfterRevertChanges, removeAfterRevertChangesAsync)
        {
            _editablePosMaterialPickupMovementItem = editablePosMaterialPickupMovementItem;
        }

        public CodelistItem Reason
        {
            get
            {
                // Each read builds a new CodelistItem, so two reads return different instances; an
                // unset reason stays null both ways.
                return _editablePosMaterialPickupMovementItem.Reason != null ? new CodelistItem(_editablePosMaterialPickupMovementItem.Reason) : null;
            }
            set
            {
                _editablePosMaterialPickupMovementItem.Reason = value != null ? value.BlCodelistItem : null;
            }
        }

        /// <summary>
        /// Lets other application-layer classes reach the underlying business pickup item directly.
        /// </summary>
        internal Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItem BlEditablePosMaterialPickupMovementItem
        {
            get
            {
                return _editablePosMaterialPickupMovementItem;
            }
        }
    }
}
