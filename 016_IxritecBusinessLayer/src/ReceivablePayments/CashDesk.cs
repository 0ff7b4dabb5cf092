/*
 * Loads one cash register row by its internal id and exposes its name, balance and next receipt
 * counter as a base for concrete desk kinds, each of which reports its own Type. The row is read
 * once, in the constructor. The cash movement history is built only when HistoricalCashMovements
 * is first read, and it receives this desk.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public abstract class CashDesk
    {
        private const string CashRegisterStatement =
        @"
         select CashRegister.CR_ID as CashDeskInternalId,
                CashRegister.CR_NextCRIID as NextCriId,
                CashRegister.CR_Name as Name,
                CashRegister.CR_CashBal as CashBalance 
         from CashRegister
         where CashRegister.CR_ID = @crId";

        /// <summary>
        /// Built on first access to HistoricalCashMovements, passing this desk, so constructing a
        /// desk costs a single query.
        /// </summary>
        private readonly Lazy<HistoricalCashMovementCollection> _historicalCashMovements;

        public abstract CashDeskType Type { get; }

        internal CashDesk(int cashDeskInternalId)
        {
            using (var dataReaderRow
                = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    CashRegisterStatement,
                    true,
                    new DbIntParameter("crId", cashDeskInternalId)))
            {
                // A missing row for the id is raised as an error here rather than giving a
                // half-filled desk.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }
            _historicalCashMovements = new Lazy<HistoricalCashMovementCollection>(() => new HistoricalCashMovementCollection(this));
        }

        public int CashDeskInternalId { get; internal set; }

        public string Name { get; internal set; }

        public decimal CashBalance { get; internal set; }

        internal int NextCriId { get; set; }

        public HistoricalCashMovementCollection HistoricalCashMovements => _historicalCashMovements.Value;

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Null numeric columns fall back to 0 through GetValueOrDefault, so a null balance and
            // a zero balance look the same.
            CashDeskInternalId = dataReaderRow.GetIntValue("CashDeskInternalId").GetValueOrDefault();
            NextCriId = dataReaderRow.GetIntValue("NextCriId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            CashBalance = dataReaderRow.GetDecimalValue("CashBalance").GetValueOrDefault();
        }
    }
}
