/*
 * Loads one batch record of a compensation row by compensation id, row id and batch id, and
 * exposes its number, quantity and best-before date as read-only values.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    using System;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    public class ReadOnlyCompensationItemBatch
    {
        /// <summary>
        /// All three ids must match, so a batch id that belongs to another row is not found.
        /// </summary>
        private const string CompensatedRowBatchesStatement = @"
         select OrderBatch.OB_ID as BatchInternalId,
                OrderBatch.OB_Batch as Batch,
                OrderBatch.OB_Quantity as Quantity,
                OrderBatch.OB_BestBefore as BestBefore
          from OrderBatch             
          where OrderBatch.ORD_TID = @ordTid
            and OrderBatch.ORDR_ID = @ordrId
              and OrderBatch.OB_ID = @obId";
                                                                                                            
        /// <summary>
        /// Throws RecordNotFoundException when no matching batch exists; the reader row is disposed
        /// once the fields are copied.
        /// </summary>
        internal ReadOnlyCompensationItemBatch(int compensationId, int conpensationRowId, int batchInternalId)
        {
            using(DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                CompensatedRowBatchesStatement,
                true,
                new DbIntParameter("ordTid", compensationId),
                new DbIntParameter("ordrId", conpensationRowId),
                new DbIntParameter("obId", batchInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(dataReaderRow);
            }
        }

        public int BatchInternalId { get; private set; }

        public decimal Quantity { get; private set; }

        public string BatchNumber { get; private set; }

        public DateTime? BestBeforeDate { get; private set; }

        /// <summary>
        /// A null id or quantity becomes 0, while the batch number and best-before date stay null
        /// when their columns are null.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            this.BatchInternalId = dataReaderRow.GetIntValue("BatchInternalId").GetValueOrDefault();
            this.BatchNumber = dataReaderRow.GetStringValue("Batch", true);
            this.Quantity = dataReaderRow.GetDecimalValue("Quantity").GetValueOrDefault();
            this.BestBeforeDate = dataReaderRow.GetDateTimeValue("BestBefore");
        }
    }
}
