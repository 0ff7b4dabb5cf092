/*
 * Edits a list of batch rows for one compensation or compensated item and writes them back to that
 * item's business-layer batch collection. Both constructors capture the item's quantity getter,
 * quantity setter, minimum-quantity setter and validation refresh as delegates, so the rest of the
 * class works the same for either item kind. The UI adds, removes and edits rows in _batches.
 * SaveAsync then keeps only the valid rows, overwrites the business-layer batches by position and
 * trims any extra ones. It also sets the item's minimum allowed quantity and quantity from the
 * saved sum, then refreshes header validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Documents.Compensations;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationItemBatchPresenter
    {

        private readonly Func<decimal> _getItemQuantity;

        private readonly Action<decimal> _setMinItemAllowedQuanity;

        private readonly EditableCompensationItemBatchCollection _editableCompensationItemBatchCollection;

        private readonly Action _updateValidatioActionn;

        private readonly Func<decimal, Task> _setItemQuantityAction;

        /// <summary>
        /// Copies of the batches taken at construction, so RevertChangesAsync can return to the
        /// rows as they were before any editing.
        /// </summary>
        private readonly List<EditableCompensationItemBatch> _actualBatches;

        private List<EditableCompensationItemBatch> _batches;

        internal CompensationItemBatchPresenter(List<EditableCompensationItemBatch> batches, EditableCompensationItem editableCompensationItem)
        {
            _batches = batches;

            _actualBatches = _batches.Select(x => x.Copy()).ToList();

            _setMinItemAllowedQuanity = editableCompensationItem.SetMinimalAllowedQuantity;

            // The quantity is read through a delegate, so each call sees the item's current
            // quantity rather than the value at construction.
            _getItemQuantity = () => editableCompensationItem.Quantity;

            _editableCompensationItemBatchCollection = editableCompensationItem.BlEditableCompensationItem.Batches;

            _setItemQuantityAction = editableCompensationItem.SetQuantityAsync;

            _updateValidatioActionn = editableCompensationItem.RefreshHeaderValidationStatus;
        }

        internal CompensationItemBatchPresenter(List<EditableCompensationItemBatch> batches, EditableCompensatedItem editableCompensatedItem)
        {
            _batches = batches;

            _actualBatches = _batches.Select(x => x.Copy()).ToList();

            _setMinItemAllowedQuanity = editableCompensatedItem.SetMinimalAllowedQuantity;

            _getItemQuantity = () => editableCompensatedItem.Quantity;

            _editableCompensationItemBatchCollection = editableCompensatedItem.BlEditableCompensatedItem.Batches;

            _setItemQuantityAction = editableCompensatedItem.SetQuantityAsync;

            _updateValidatioActionn = editableCompensatedItem.RefreshHeaderValidationStatus;
        }

        /// <summary>
        /// A new presenter is built on each access from whatever list _batches holds at that
        /// moment.
        /// </summary>
        public CollectionPresenter<EditableCompensationItemBatch> Batches => new CollectionPresenter<EditableCompensationItemBatch>(_batches);

        public EditableCompensationItemBatch AddNewCompensationItemBatch()
        {
            var editableCompensationItemBatch = new EditableCompensationItemBatch();

            var compensationBatchSum = _batches.Sum(x => x.Quantity);

            // Prefills the new row with the quantity that batches do not yet cover: an item
            // quantity of 10 with existing rows summing to 7 gives a new row of 3. When the item
            // quantity is zero, or the rows already cover it, the row keeps its default quantity.
            if (_getItemQuantity() > 0 && compensationBatchSum < _getItemQuantity())
            {
                editableCompensationItemBatch.Quantity = _getItemQuantity() - compensationBatchSum;
            }
            
            _batches.Add(editableCompensationItemBatch);

            return editableCompensationItemBatch;
        }

        public void RemoveNewCompensationItemBatch(EditableCompensationItemBatch editableCompensationItemBatch)
        {
            _batches.Remove(editableCompensationItemBatch);
        }

        public async Task SaveAsync()
        {
            await SaveBatchesAsync();
        }

        public async Task RevertChangesAsync()
        {
            // Replaces the edited rows with the snapshot and then saves, so the business-layer
            // batches and the item quantity follow the snapshot as well.
            _batches = _actualBatches;

            await SaveAsync();
        }

        internal void UpdateSingleBatchQuantity(decimal quantity)
        {
            // Applied only when exactly one row exists; with several rows there is no single row
            // that should take the item's quantity.
            if (_batches.Count == 1)
            {
                _batches.First().Quantity = quantity;
            }
        }

        private bool IsBatchValid(EditableCompensationItemBatch batch)
        {
            // A row counts as valid when it has a batch number, or, lacking one, when it has a
            // best-before date.
            if (string.IsNullOrEmpty(batch.BatchNumber))
            {
                return batch.BestBeforeDate.HasValue;
            }

            return true;
        }

        private async Task SaveBatchesAsync()
        {
            var quantity = default(decimal);

            var validBatchesCount = 0;

            // quantity and validBatchesCount are filled inside the scheduled delegate and read
            // only after it completes.
            await CustomTaskScheduler.Schedule(() =>
             {
                 var index = 0;

                 foreach (var validBatch in GetValidBatches())
                 {
                     // Rows are written onto business-layer batches by position: the batch at the
                     // same index is reused, and a new one is added only when the collection is
                     // shorter.
                     var blBatch = GetBlBatch(index);

                     if (blBatch == null)
                     {
                         blBatch = _editableCompensationItemBatchCollection.AddNewCompensationItemBatch();
                     }

                     blBatch.Quantity = validBatch.Quantity;

                     blBatch.BestBeforeDate = validBatch.BestBeforeDate;

                     blBatch.BatchNumber = validBatch.BatchNumber;

                     quantity += blBatch.Quantity;

                     validBatchesCount++;

                     index++;
                 }

                 // index now equals the number of rows written; every business-layer batch at or
                 // beyond that index is removed.
                 RemoveBlBatches(index);
             });

            // Example: two valid rows of 3 and 2 give a minimum of 5 and an item quantity of 5. A
            // single row of 4 gives a minimum of 0 and a quantity of 4.
            SetMultipleBatchMinAllowedQuantity(validBatchesCount, quantity);

            // With no saved quantity (no valid rows, or only a zero-quantity one) the item
            // quantity is left unchanged.
            if (quantity > 0)
            {
                await _setItemQuantityAction(quantity);
            }

            await CustomTaskScheduler.Schedule(_updateValidatioActionn);
        }

        private BusinessLayer.Documents.Compensations.EditableCompensationItemBatch GetBlBatch(int index)
        {
            BusinessLayer.Documents.Compensations.EditableCompensationItemBatch blBatch = null;

            if (_editableCompensationItemBatchCollection.Count() > index)
            {
                blBatch = _editableCompensationItemBatchCollection.GetEditableCompensationItemBatchAtIndex(index);
            }

            return blBatch;
        }

        private void SetMultipleBatchMinAllowedQuantity(int validBatchesCount, decimal result)
        {
            // The item's minimum is tied to the batch sum only when more than one batch was saved;
            // otherwise the minimum is reset to 0.
            if (validBatchesCount > 1)
            {
                _setMinItemAllowedQuanity(result);
            }
            else
            {
                _setMinItemAllowedQuanity(0);
            }
        }

        private void RemoveBlBatches(int index)
        {
            var blBatch = GetBlBatch(index);

            // The same index is queried again after each removal, and the loop stops once the
            // collection no longer has an item at that index.
            while (blBatch != null)
            {
                _editableCompensationItemBatchCollection.RemoveCompensationBatch(blBatch);

                blBatch = GetBlBatch(index);
            }
        }

        private List<EditableCompensationItemBatch> GetValidBatches()
        {
            var result = new List<EditableCompensationItemBatch>();

            var validEditableCompensationItemBatches = _batches.Where(IsBatchValid).ToList();

            var validEditableCompensationItemBatchesWithQuantity =
                validEditableCompensationItemBatches.Where(x => x.Quantity > 0).ToList();

            // Valid rows with a positive quantity are preferred. If none has one, only the first
            // valid row is kept, so a single batch is still saved; no valid rows give an empty
            // list.
            if (validEditableCompensationItemBatchesWithQuantity.Count > 0)
            {
                result = validEditableCompensationItemBatchesWithQuantity.ToList();
            }
            else if (validEditableCompensationItemBatches.Count > 0)
            {
                result = new List<EditableCompensationItemBatch> { validEditableCompensationItemBatches.First() };
            }

            return result;
        }

    };
}
