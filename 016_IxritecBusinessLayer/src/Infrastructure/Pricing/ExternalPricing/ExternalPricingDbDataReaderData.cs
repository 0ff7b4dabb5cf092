/*
 * Wraps one row from an enumerated reader and passes each typed getter straight to the underlying
 * DbDataReaderData. Column lookup, null handling and conversion therefore behave exactly as they
 * do there.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    using System.Collections.Generic;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    internal class ExternalPricingDbDataReaderData : IExternalPricingDbDataReaderData
    {
        private readonly DbDataReaderData _dbDataReaderData;

        internal ExternalPricingDbDataReaderData(DbDataReaderData dbDataReaderData)
        {
            this._dbDataReaderData = dbDataReaderData;
        }

        public int? GetIntValue(string columnName)
        {
            return this._dbDataReaderData.GetIntValue(columnName);
        }

        public long? GetBigIntValue(string columnName)
        {
            return this._dbDataReaderData.GetBigIntValue(columnName);
        }

        public System.DateTime? GetDateTimeValue(string columnName)
        {
            return this._dbDataReaderData.GetDateTimeValue(columnName);
        }

        public bool? GetBoolValue(string columnName)
        {
            return this._dbDataReaderData.GetBoolValue(columnName);
        }

        /// <summary>
        /// Trimming is on unless the caller passes false.
        /// </summary>
        public string GetStringValue(string columnName, bool trim = true)
        {
            return this._dbDataReaderData.GetStringValue(columnName, trim);
        }

        public decimal? GetDecimalValue(string columnName)
        {
            return this._dbDataReaderData.GetDecimalValue(columnName);
        }

        public double? GetDoubleValue(string columnName)
        {
            return this._dbDataReaderData.GetDoubleValue(columnName);
        }

        /// <summary>
        /// The only getter that returns a non-nullable value, so it cannot report a missing value
        /// as null.
        /// </summary>
        public System.Guid GetGuidValue(string columnName)
        {
            return this._dbDataReaderData.GetGuidValue(columnName);
        }

        /// <summary>
        /// The emptyToNull flag is passed on unchanged and defaults to true.
        /// </summary>
        public byte[] GetBlobValue(string columnName, bool emptyToNull = true)
        {
            return this._dbDataReaderData.GetBlobValue(columnName, emptyToNull);
        }

        /// <summary>
        /// Reads the first column of the row, so the column order of the statement decides what
        /// comes back.
        /// </summary>
        public TValue GetFirstValue<TValue>()
        {
            return this._dbDataReaderData.GetFirstValue<TValue>();
        }

        public IEnumerable<string> GetAllColumnNames()
        {
            return this._dbDataReaderData.GetAllColumnNames();
        }
    }
}
