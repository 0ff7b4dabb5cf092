// Stand-in for Android.Database: the cursor a content provider answers a query with, over rows held in memory.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        void Close();

        int GetInt(int columnIndex);

        long GetLong(int columnIndex);

        string GetString(int columnIndex);

        bool MoveToNext();
    }

    /// <summary>
    /// Values are read as SQLite reads them: a null number is 0, a null text is null, a number is read as text.
    /// </summary>
    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly int _columnCount;
        private readonly List<object[]> _rows = new List<object[]>();
        private int _position = -1;

        public MatrixCursor(string[] columnNames)
        {
            _columnCount = columnNames.Length;
        }

        internal void AddRow(object[] columnValues)
        {
            if (columnValues.Length != _columnCount)
            {
                throw new Java.Lang.IllegalArgumentException("columnNames.length = " + _columnCount + ", columnValues.length = " + columnValues.Length);
            }

            _rows.Add(columnValues);
        }

        public void Close()
        {
            _rows.Clear();
        }

        public int GetInt(int columnIndex)
        {
            return (int)GetLong(columnIndex);
        }

        public long GetLong(int columnIndex)
        {
            object value = _rows[_position][columnIndex];
            return value == null ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public string GetString(int columnIndex)
        {
            object value = _rows[_position][columnIndex];
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool MoveToNext()
        {
            _position = Math.Min(_position + 1, _rows.Count);
            return _position < _rows.Count;
        }

        protected override void Dispose(bool disposing)
        {
            Close();
        }
    }
}
