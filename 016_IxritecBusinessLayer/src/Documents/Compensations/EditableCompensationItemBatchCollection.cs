/*
 * Holds the editable batches of one compensation item row and keeps the temporary batch table and
 * the in-memory list in step. The base collection selects batch ids from
 * TemporaryCompensationItemBatch for this draft and row, and Load builds each batch, which then
 * runs its own query. Adding and removing change the database first, then the list, then clear the
 * row's validation results. Both require the collection to be loaded.
 */
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class EditableCompensationItemBatchCollection : BusinessObjectCollection<int, EditableCompensationItemBatch>
    {
        #region Statements

        /// <summary>
        /// Appended to the base query as extra conditions, hence the leading "and". The constructor
        /// supplies both parameters.
        /// </summary>
        private const string OnlyCompensatedRowBatchesStatement =
            @"
         and TemporaryCompensationItemBatch.CompensationInternalId = @ordTid
           and TemporaryCompensationItemBatch.CompensationItemInternalId = @ordrId";

        #endregion

        #region Instance Fields

        private readonly CompensationDraft _compensationDraft;

        private readonly int _conpensationRowId;

        /// <summary>
        /// A separate collection for the same draft and row. It is created on the first use of
        /// NotEmptyCompensatedItemmBatches and kept for later calls.
        /// </summary>
        private EditableCompensationItemBatchCollection _editableCompensationItemBatchCollection;

        #endregion

        #region Constructors

        internal EditableCompensationItemBatchCollection(CompensationDraft compensationDraft, int conpensationRowId)
            : base(
                "BatchInternalId",
                "TemporaryCompensationItemBatch",
                OnlyCompensatedRowBatchesStatement,
                new DbStringParameter("ordTid", compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("ordrId", conpensationRowId))
        {
            _compensationDraft = compensationDraft;
            _conpensationRowId = conpensationRowId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reloads the separate collection on every access, so the result reflects the database
        /// rather than this instance's list. Only strictly positive quantities are kept: batches
        /// with 3, 0 and -1 yield a list of one.
        /// </summary>
        internal List<EditableCompensationItemBatch> NotEmptyCompensatedItemmBatches
        {
            get
            {
                this._editableCompensationItemBatchCollection = this._editableCompensationItemBatchCollection ??
                                                                new EditableCompensationItemBatchCollection(this._compensationDraft, this._conpensationRowId);
                this._editableCompensationItemBatchCollection.LoadItems();
                return this._editableCompensationItemBatchCollection.Where(x => x.Quantity > 0).ToList();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The value named batchNumber is the new batch's internal id from GetNextItemBatchId, not
        /// its BatchNumber text. The row is inserted before the object is built, because the
        /// constructor reads the row back and would otherwise throw RecordNotFoundException. Throws
        /// InvalidOperationException if the collection is not loaded.
        /// </summary>
        public EditableCompensationItemBatch AddNewCompensationItemBatch()
        {
            // Check whether object has been loaded
            if (!IsLoaded)
                throw new System.InvalidOperationException();

            // Get the next batch id
            int batchNumber = _compensationDraft.CompensationTemporaryRepository.GetNextItemBatchId(_compensationDraft.TemporaryCompensationInternalId, _conpensationRowId);

            // Insert new compensation item batch
            _compensationDraft.CompensationTemporaryRepository.InsertNewCompensationItemBatch(
                _compensationDraft.TemporaryCompensationInternalId,
                _conpensationRowId,
                batchNumber);

            // Instantiate editable compensation item batch
            EditableCompensationItemBatch compensationBatch = new EditableCompensationItemBatch(_compensationDraft, _conpensationRowId, batchNumber);

            // Add it into internal list
            InsertItem(compensationBatch);

            // Clear additional custom validation results
            _compensationDraft.ValidationRepository.ClearItemCustomAndBatchValidationResults(_conpensationRowId);

            // Return newly added compensationbatch object
            return compensationBatch;
        }

        /// <summary>
        /// Deletes the row by the batch's internal id, then drops the object from the list. When
        /// the collection is not loaded, it throws InvalidOperationException before making any
        /// change.
        /// </summary>
        public void RemoveCompensationBatch(EditableCompensationItemBatch editableCompensationItemBatch)
        {
            // Check whether object has been loaded
            if (!IsLoaded)
                throw new System.InvalidOperationException();

            // Remove batch from database
            _compensationDraft.CompensationTemporaryRepository.DeleteCompensationItemBatch(
                _compensationDraft.TemporaryCompensationInternalId,
                _conpensationRowId,
                editableCompensationItemBatch.BatchInternalId);

            // Remove compensationbatch from saved list of compensationbatches
            DeleteItem(editableCompensationItemBatch);

            // Clear additional custom validation results
            _compensationDraft.ValidationRepository.ClearItemCustomAndBatchValidationResults(_conpensationRowId);
        }

        /// <summary>
        /// Delegates to the base lookup by batch internal id.
        /// </summary>
        public EditableCompensationItemBatch GetEditableCompensationItemBatch(int editableCompensationItemBatchPrimaryKey)
        {
            return GetObjectByInternalId(editableCompensationItemBatchPrimaryKey);
        }

        public EditableCompensationItemBatch GetEditableCompensationItemBatchAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called by the base collection for each key it loads. Each call issues one query per
        /// batch.
        /// </summary>
        protected override EditableCompensationItemBatch Load(int primaryKey)
        {
            return new EditableCompensationItemBatch(_compensationDraft, _conpensationRowId, primaryKey);
        }

        #endregion
    }
}
