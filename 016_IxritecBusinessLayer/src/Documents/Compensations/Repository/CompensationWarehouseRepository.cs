/*
 * Keeps a compensation draft's editable warehouse unload in step with its compensation items.
 * InitEditableUnload builds the unload from the user's warehouse and fills it from the non-empty
 * items. SetEditableUnloadItem and RemoveEditableUnloadItem then mirror single-item changes,
 * matching lines by product internal id. Set, Remove and Save do nothing while the draft's
 * EditableUnload is null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    internal class CompensationWarehouseRepository
    {
        private readonly CompensationDraft _compensationDraft;

        internal CompensationWarehouseRepository(CompensationDraft compensationDraft)
        {
            _compensationDraft = compensationDraft;
        }

        internal void InitEditableUnload()
        {
            // Without a user warehouse the unload is left unchanged, so if it was null the other
            // methods stay inactive.
            if (_compensationDraft.User != null && _compensationDraft.User.Warehouse != null)
            {
                _compensationDraft.EditableUnload = _compensationDraft.User.Warehouse.RemoveProducts();
                _compensationDraft.EditableUnload.EditableUnloadItems.LoadItems();

                // Each item goes through SetEditableUnloadItem, giving the loaded unload lines
                // quantities that match the draft.
                foreach (var editableCompensationItem in _compensationDraft.CompensationItems.NotEmptyCompensationItems)
                {
                    SetEditableUnloadItem(editableCompensationItem);
                }
            }
        }

        internal void SetEditableUnloadItem(EditableCompensationItem editableCompensationItem)
        {
            if (_compensationDraft.EditableUnload != null)
            {
                // SingleOrDefault throws if two unload lines share the product id; a missing line
                // is added below.
                var unloadItem = _compensationDraft.EditableUnload.EditableUnloadItems.SingleOrDefault(x => x.Product.ProductInternalId == editableCompensationItem.Product.ProductInternalId);

                if (unloadItem == null)
                {
                    unloadItem = _compensationDraft.EditableUnload.EditableUnloadItems.AddUnloadItem(editableCompensationItem.Product);
                }
                // The quantity is stored in base units: 3 of a unit with Qty 12 gives 36. A zero
                // or negative quantity, or a missing unit, keeps the line at 0 rather than
                // removing it.
                if (editableCompensationItem.Quantity > 0 && editableCompensationItem.Unit != null)
                {
                    unloadItem.Quantity = editableCompensationItem.Quantity * editableCompensationItem.Unit.Qty;
                }
                else
                {
                    unloadItem.Quantity = 0;
                }
            }
        }

        internal void RemoveEditableUnloadItem(EditableCompensationItem editableCompensationItem)
        {
            if (_compensationDraft.EditableUnload != null)
            {
                var unloadItem = _compensationDraft.EditableUnload.EditableUnloadItems.SingleOrDefault(x => x.Product.ProductInternalId == editableCompensationItem.Product.ProductInternalId);

                _compensationDraft.EditableUnload.EditableUnloadItems.RemoveUnloadItem(unloadItem);
            }
        }

        internal void SaveEditableUnload()
        {
            if (_compensationDraft.EditableUnload != null)
            {
                _compensationDraft.EditableUnload.Save(_compensationDraft);
            }
        }
    }
}
