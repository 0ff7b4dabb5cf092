/*
 * Loads one batch row of a compensation item from the temporary batch table and exposes it for
 * editing. The constructor reads the row by draft, item row and batch id and fills the backing
 * fields with no side effects. After that, each property setter writes its own column straight
 * back through the draft's temporary repository and clears the item row's custom and batch
 * validation results, so old validation never outlives an edit. Validate checks only the values in
 * memory and does not touch storage.
 */
using System;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class EditableCompensationItemBatch
    {
        #region Statements

        private const string CompensatedRowBatchesStatement =
            @"
         select TemporaryCompensationItemBatch.BatchInternalId as BatchInternalId,
                TemporaryCompensationItemBatch.BatchNumber as BatchNumber,
                TemporaryCompensationItemBatch.Quantity as Quantity,
                TemporaryCompensationItemBatch.BestBefore as BestBefore
          from TemporaryCompensationItemBatch             
          where TemporaryCompensationItemBatch.CompensationInternalId = @ordTid
            and TemporaryCompensationItemBatch.CompensationItemInternalId = @ordrId
              and TemporaryCompensationItemBatch.BatchInternalId = @batchInternalId";

        #endregion

        #region Instance Fields
        
        /// <summary>
        /// Owner of the repositories used for writes and validation; it also supplies the temporary
        /// id that keys every query and update here.
        /// </summary>
        private readonly CompensationDraft _compensationDraft;

        private readonly int _conpensationRowId;

        private DateTime? _bestBeforeDate;

        private string _batchNumber;

        private decimal _quantity;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws RecordNotFoundException when no row matches, so the batch row must already exist
        /// in the temporary table before this object is built.
        /// </summary>
        internal EditableCompensationItemBatch(
             CompensationDraft compensationDraft,
            int conpensationRowId,
            int batchInternalId)
        {
            this._compensationDraft = compensationDraft;
            this._conpensationRowId = conpensationRowId;
            using (
                DbDataReaderRow dr =
                    DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        CompensatedRowBatchesStatement,
                        true,
                        new DbStringParameter("ordTid", _compensationDraft.TemporaryCompensationInternalId, true),
                        new DbIntParameter("ordrId", conpensationRowId),
                        new DbIntParameter("batchInternalId", batchInternalId)))
            {
                // Check whether lot was found
                if (dr == null)
                    throw new RecordNotFoundException();

                // Fill info from data reader
                FillFieldsFromDataReader(dr);
            }
        }

        #endregion

        #region Editable Properties

        public decimal Quantity
        {
            get { return _quantity; }
            // Every assignment writes to storage and clears validation, even when the value is
            // unchanged. The field is set first, so the getter returns what was written.
            set
            {
                _quantity = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemBatchChangeQuantity(
                    _compensationDraft.TemporaryCompensationInternalId, _conpensationRowId, BatchInternalId, _quantity);
                _compensationDraft.ValidationRepository.ClearItemCustomAndBatchValidationResults(_conpensationRowId);
            }
        }

        public string BatchNumber
        {
            get { return _batchNumber; }
            set
            {
                _batchNumber = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemBatchChangeBatchNumber(
                    _compensationDraft.TemporaryCompensationInternalId, _conpensationRowId, BatchInternalId, _batchNumber);
                _compensationDraft.ValidationRepository.ClearItemCustomAndBatchValidationResults(_conpensationRowId);
            }
        }

        public DateTime? BestBeforeDate
        {
            get { return _bestBeforeDate; }
            set
            {
                _bestBeforeDate = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemBatchChangeBestBeforeDate(
                    _compensationDraft.TemporaryCompensationInternalId, _conpensationRowId, BatchInternalId, _bestBeforeDate);
                _compensationDraft.ValidationRepository.ClearItemCustomAndBatchValidationResults(_conpensationRowId);
            }
        }

        /// <summary>
        /// Set only while loading. The setters use it as the third key of each update, so it must
        /// match the row read in the constructor.
        /// </summary>
        public int BatchInternalId { get; private set; }

        #endregion

        #region Methods

        public CompensationItemBatchValidation Validate()
        {
            CompensationItemBatchValidation result = new CompensationItemBatchValidation();
            // An error is reported only for a positive quantity with neither identifier. Quantity
            // 5 with an empty BatchNumber and a null BestBeforeDate yields one
            // MandatoryFieldHasNoValue error; Quantity 0, or any batch number or date, yields
            // none.
            if (Quantity > 0 && String.IsNullOrEmpty(BatchNumber) && BestBeforeDate == null)
                result.AddFailedValidation(new CompensationItemBatchValidationResult(ValidationResultType.Error, CompensationItemBatchValidationFailure.MandatoryFieldHasNoValue));

            return result;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Loaded values are assigned to the backing fields directly, so loading neither writes
        /// back to storage nor clears validation results.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A missing id or quantity becomes 0 through GetValueOrDefault, while the best-before
            // date stays null.
            BatchInternalId = dataReaderRow.GetIntValue("BatchInternalId").GetValueOrDefault();
            _batchNumber = dataReaderRow.GetStringValue("BatchNumber", true);
            _quantity = dataReaderRow.GetDecimalValue("Quantity").GetValueOrDefault();
            _bestBeforeDate = dataReaderRow.GetDateTimeValue("BestBefore");
        }

        #endregion
    }
}
