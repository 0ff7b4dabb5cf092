/*
 * Wraps the single row that ExecuteQueryTopOne returns and passes every typed getter to the
 * underlying DbDataReaderRow, whose rules decide null and conversion behaviour. Unlike the
 * enumerated row wrapper, it owns its source: Dispose releases the wrapped row, so callers should
 * dispose it once they have read the values.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    internal class ExternalPricingDbDataReaderRow : IExternalPricingDbDataReaderRow
    {
        private readonly DbDataReaderRow _dbDataReaderRow;

        internal ExternalPricingDbDataReaderRow(DbDataReaderRow dbDataReaderRow)
        {
            this._dbDataReaderRow = dbDataReaderRow;
        }

        public int? GetIntValue(string columnName)
        {
            return this._dbDataReaderRow.GetIntValue(columnName);
        }

        public long? GetBigIntValue(string columnName)
        {
            return this._dbDataReaderRow.GetBigIntValue(columnName);
        }

        public System.DateTime? GetDateTimeValue(string columnName)
        {
            return this._dbDataReaderRow.GetDateTimeValue(columnName);
        }

        public bool? GetBoolValue(string columnName)
        {
            return this._dbDataReaderRow.GetBoolValue(columnName);
        }

        /// <summary>
        /// The trim flag is passed through and defaults to true.
        /// </summary>
        public string GetStringValue(string columnName, bool trim = true)
        {
            return this._dbDataReaderRow.GetStringValue(columnName, trim);
        }

        public decimal? GetDecimalValue(string columnName)
        {
            return this._dbDataReaderRow.GetDecimalValue(columnName);
        }

        public double? GetDoubleValue(string columnName)
        {
            return this._dbDataReaderRow.GetDoubleValue(columnName);
        }

        public System.Guid GetGuidValue(string columnName)
        {
            return this._dbDataReaderRow.GetGuidValue(columnName);
        }

        /// <summary>
        /// emptyToNull is passed through and defaults to true.
        /// </summary>
        public byte[] GetBlobValue(string columnName, bool emptyToNull = true)
        {
            return this._dbDataReaderRow.GetBlobValue(columnName, emptyToNull);
        }

        public TValue GetFirstValue<TValue>()
        {
            // Depends on the column order of the query that produced the row.
            return this._dbDataReaderRow.GetFirstValue<TValue>();
        }

        public IEnumerable<string> GetAllColumnNames()
        {
            return this._dbDataReaderRow.GetAllColumnNames();
        }

        public void Dispose()
        {
            this._dbDataReaderRow.Dispose();
        }
    }
}
