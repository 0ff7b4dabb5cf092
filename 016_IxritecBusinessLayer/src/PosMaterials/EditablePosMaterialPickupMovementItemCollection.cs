/*
 * Builds the item list of a pickup draft from POS materials. It picks the serial or non-serial
 * item class from each material's serial-number type and gives each item an increasing internal
 * id. It refuses to add the same material twice until that material is removed.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.PosMaterials
{
    public class EditablePosMaterialPickupMovementItemCollection : EditablePosMaterialMovementItemCollection<EditablePosMaterialPickupMovementItem>
    {
        private readonly PosMaterialMovementType _type;
        /// <summary>
        /// Next item id; it starts at 1, grows by one per add and is never reduced on removal, so
        /// ids are not reused: add A (1), add B (2), remove A, and C gets id 3.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Internal ids of the materials currently in the list, used to reject duplicates.
        /// </summary>
        private readonly HashSet<int> _posMaterialIds;

        internal EditablePosMaterialPickupMovementItemCollection(PosMaterialMovementType type)
        {
            _type = type;
            _currentIndex = 1;
            _posMaterialIds = new HashSet<int>();
        }

        public EditablePosMaterialPickupMovementItem AddPickupItem(PosMaterial posMaterial)
        {
            // A duplicate throws InvalidOperationException before the set, the list or the counter
            // change.
            if (_posMaterialIds.Contains(posMaterial.PosMaterialInternalId))
            {
                throw new InvalidOperationException();
            }
            _posMaterialIds.Add(posMaterial.PosMaterialInternalId);
            EditablePosMaterialPickupMovementItem editablePosMaterialPickupMovementItem;
            // Any type other than WithSerialNumber is treated as non-serial, and the cast then
            // requires the material's runtime class to match the chosen branch.
            if (posMaterial.PosMaterialSerialNumberType
                .Equals(PosMaterialSerialNumberType.WithSerialNumber))
            {
                editablePosMaterialPickupMovementItem =
                    new EditablePosMaterialPickupMovementItemWithSerialNumber(_type, _currentIndex,
                        (PosMaterialWithSerialNumber) posMaterial);
            }
            else
            {
                editablePosMaterialPickupMovementItem =
                    new EditablePosMaterialPickupMovementItemWithoutSerialNumber(_type, _currentIndex,
                        (PosMaterialWithoutSerialNumber) posMaterial);
            }
            AddItem(editablePosMaterialPickupMovementItem);
            _currentIndex++;
            return editablePosMaterialPickupMovementItem;
        }

        public void RemovePickupItem(EditablePosMaterialPickupMovementItem item)
        {
            // An item without a source id leaves the guard set unchanged but is still removed from
            // the list.
            if (item.SourcePosMaterialInternalId.HasValue)
            {
                if (_posMaterialIds.Contains(item.SourcePosMaterialInternalId.Value))
                {
                    _posMaterialIds.Remove(item.SourcePosMaterialInternalId.Value);
                }
            }
            RemoveItem(item);
        }
    }
}
