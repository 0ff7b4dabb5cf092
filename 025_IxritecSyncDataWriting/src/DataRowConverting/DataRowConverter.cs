/*
 * Turns a database row into a DataRow whose values are invariant-culture strings. The text format
 * is picked by the runtime type of each field and, for dates, also by the column's declared
 * database type. Fields whose value is null are left out of the dictionary entirely.
 */
using Ixritec.Sync.DataCommon.Database;
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Ixritec.Sync.DataWriting.DataRowConverting
{
    public class DataRowConverter : IDataRowConverter
    {
        public DataRow Convert(IDatabaseRow databaseRow)
        {
            var convertedData = new Dictionary<string, string>();
            var dataRow = new DataRow
            {
                Data = convertedData
            };

            for (var fieldNumber = 0; fieldNumber < databaseRow.FieldCount; fieldNumber++)
            {
                var value = databaseRow.GetFieldValue(fieldNumber);
                
                // Null fields get no key at all, so consumers see an absent column rather than an
                // empty value.
                if (value == null)
                    continue;
                
                var key = databaseRow.GetFieldName(fieldNumber);
                string convertedValue;
                if (value is bool)
                {
                    // Booleans become 1 or 0, not True or False.
                    convertedValue = (bool) value ? "1" : "0";
                }
                else if (value is byte[])
                {
                    convertedValue = System.Convert.ToBase64String((byte[]) value);
                }
                else if (value is DateTime)
                {
                    // Date columns drop the time part. Other DateTime values keep 24-hour time to
                    // whole seconds, so a fraction such as .900 is lost.
                    if (databaseRow.GetDbType(fieldNumber) == DbFieldType.Date)
                    {
                        convertedValue = ((DateTime) value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        convertedValue = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                }
                else if (value is DateTimeOffset)
                {
                    // The zzz specifier appends the offset, for example +02:00.
                    convertedValue = ((DateTimeOffset) value).ToString("yyyy-MM-dd HH:mm:sszzz", CultureInfo.InvariantCulture);
                }
                else if ((value is string) &&
                         (databaseRow.GetDbType(fieldNumber) == DbFieldType.DateTime ||
                          databaseRow.GetDbType(fieldNumber) == DbFieldType.DateTime2))
                {
                    // String values in DateTime or DateTime2 columns are reparsed as invariant
                    // text, then written in the same format as DateTime values.
                    convertedValue = DateTime.Parse((string) value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                else
                {
                    // The invariant culture keeps a number like 1.5 from becoming 1,5 under other
                    // locales.
                    convertedValue = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                }

                // Add throws if two fields share a name.
                convertedData.Add(key, convertedValue);
            }

            return dataRow;
        }
    }
}
