/*
 * Wraps a column value and renders it as text: NULL for null, DateTime with its UTC offset, byte
 * arrays as Base64, and any other type through its own ToString.
 */
using System;

namespace Ixritec.Sync.DataReading
{
    public class ValueInfo
    {
        public ValueInfo()
        {
          IsBynary = false;
        }

        public object Value { get; set; }

        public bool IsBynary { get; set; }

        public override string ToString()
        {
            return (Value == null) ? "NULL"
                : (Value is DateTime) ? ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:sszzz")
                : (Value is byte[]) ? Convert.ToBase64String((byte[])Value)
                : Value.ToString();
        }
    }
}
