/*
 * Adapts the wrapped SQLite reader to IDbDataReader: every member passes its index straight to the
 * wrapped reader and returns its result unchanged. The only added behaviour is the Disposed event.
 */
namespace DalleZo.Core.Implementations.Android.SQLiteDatabase
{
    using System;
    using DalleZo.Core.Interfaces.Database;

    public class SQLiteDataReader : IDbDataReader
    {
        /// <summary>
        /// Owned by this wrapper from construction on, since Dispose disposes it.
        /// </summary>
        private readonly Ixritec.SQLite.SQLiteDataReader _dataReader;

        public SQLiteDataReader(Ixritec.SQLite.SQLiteDataReader dataReader)
        {
            _dataReader = dataReader;
        }

        public event EventHandler Disposed;

        public int FieldCount
        {
            get { return _dataReader.FiledCount; }
        }

        public object this[int index]
        {
            get { return _dataReader[index]; }
        }

        public string GetName(int index)
        {
            return _dataReader.GetName(index);
        }

        public string GetText(int index)
        {
            return _dataReader.GetText(index);
        }

        public int? GetInt(int index)
        {
            return _dataReader.GetInt(index);
        }

        public double? GetDouble(int index)
        {
            return _dataReader.GetDouble(index);
        }

        public byte[] GetBlob(int index)
        {
            return _dataReader.GetBlob(index);
        }

        public bool Read()
        {
            return _dataReader.Read();
        }

        public void Dispose()
        {
            _dataReader.Dispose();
            // Raised only after the wrapped reader is disposed, so handlers see it already closed.
            // If that Dispose throws, the event is not raised, and with no subscribers nothing
            // happens.
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
