/*
 * Reads typed values by column name from the row the wrapped reader is on. Big integers, dates and
 * decimals come back as text and are parsed with the invariant culture, so blank text gives null.
 * Booleans come as integers and GUIDs as text, matching how this namespace's parameter classes
 * write them.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class DbDataReaderData
    {
        /// <summary>
        /// Built on first use, once per instance, so each row object from DbDataReader builds its
        /// own map. An unknown column name throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, int> _indexes;

        internal DbDataReaderData(IDbDataReader reader)
        {
            Reader = reader;
        }

        protected IDbDataReader Reader { get; private set; }

        public int? GetIntValue(string columnName)
        {
            InitializeIndexesIfNecessary();
            return Reader.GetInt(_indexes[columnName]);
        }

        public long? GetBigIntValue(string columnName)
        {
            InitializeIndexesIfNecessary();
            if (!string.IsNullOrWhiteSpace(Reader.GetText(_indexes[columnName])))
            {
                // Parsed with the invariant culture, the same form DbBigIntParameter writes.
                return long.Parse(Reader.GetText(_indexes[columnName]), CultureInfo.InvariantCulture);
            }
            return null;
        }

        public DateTime? GetDateTimeValue(string columnName)
        {
            InitializeIndexesIfNecessary();
            if (!string.IsNullOrWhiteSpace(Reader.GetText(_indexes[columnName])))
            {
                // Parsed with the invariant culture, which accepts the text written by
                // DbDateParameter and DbDateTimeParameter.
                return DateTime.Parse(Reader.GetText(_indexes[columnName]), CultureInfo.InvariantCulture); ;
            }
            return null;
        }

        public bool? GetBoolValue(string columnName)
        {
            InitializeIndexesIfNecessary();
            var result = Reader.GetInt(_indexes[columnName]);
            if (result == null)
                return null;
            // Any non-zero integer gives true, so 2 gives true and 0 gives false.
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Trims by default. A null column value stays null.
        /// </summary>
        public string GetStringValue(string columnName, bool trim = true)
        {
            InitializeIndexesIfNecessary();
            var result = Reader.GetText(_indexes[columnName]);
            if (result != null && trim)
            {
                result = result.Trim();
            }
            return result;
        }

        public decimal? GetDecimalValue(string columnName)
        {
            InitializeIndexesIfNecessary();
            if (!string.IsNullOrWhiteSpace(Reader.GetText(_indexes[columnName])))
            {
                // NumberStyles.Float allows a sign, a decimal point and an exponent, so "1.5E3"
                // gives 1500, but not thousands separators.
                return decimal.Parse(Reader.GetText(_indexes[columnName]), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return null;
        }

        public double? GetDoubleValue(string columnName)
        {
            InitializeIndexesIfNecessary();
            return Reader.GetDouble(_indexes[columnName]);
        }

        public Guid GetGuidValue(string columnName)
        {
            InitializeIndexesIfNecessary();
            // Null text makes the Guid constructor throw, so this suits only columns that always
            // hold a value.
            return new Guid(Reader.GetText(_indexes[columnName]));
        }

        public byte[] GetBlobValue(string columnName, bool emptyToNull = true)
        {
            InitializeIndexesIfNecessary();
            var result = Reader.GetBlob(_indexes[columnName]);
            if (result != null && emptyToNull)
            {
                result = result.Length != 0 ? result : null;
            }
            return result;
        }

        /// <summary>
        /// Reads column 0 without the name map. Nullable targets are unwrapped because
        /// Convert.ChangeType cannot target Nullable&lt;T&gt;, so TValue int? with a raw 7L
        /// converts to int 7 and then to int? 7. A null raw value gives default(TValue): null for
        /// nullable types, 0 for int.
        /// </summary>
        public TValue GetFirstValue<TValue>()
        {
            var rawValue = Reader[0];
            var type = typeof(TValue);
            if (Nullable.GetUnderlyingType(type) != null)
            {
                type = Nullable.GetUnderlyingType(type);
            }
            if (rawValue == null)
            {
                return default(TValue);
            }
            return (TValue)Convert.ChangeType(rawValue, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a new list, so changing it does not touch the map.
        /// </summary>
        public IEnumerable<string> GetAllColumnNames()
        {
            InitializeIndexesIfNecessary();
            return _indexes.Keys.ToList();
        }

        private void InitializeIndexesIfNecessary()
        {
            if (_indexes == null)
            {
                // Duplicate column names in the result make Add throw ArgumentException.
                _indexes = new Dictionary<string, int>(Reader.FieldCount);
                for (var i = 0; i < Reader.FieldCount; i++)
                {
                    _indexes.Add(Reader.GetName(i), i);
                }
            }
        }
    }
}
