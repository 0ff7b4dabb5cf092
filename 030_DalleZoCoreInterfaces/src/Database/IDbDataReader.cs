/*
 * Row reader in which Read returns a bool per step and columns come by index as text, nullable
 * numbers, a blob or an object.
 */
using System;

namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbDataReader : IDisposable
    {
        event EventHandler Disposed;

        int FieldCount { get; }
        object this[int index] { get; }

        string GetName(int index);
        string GetText(int index);
        int? GetInt(int index);
        double? GetDouble(int index);
        byte[] GetBlob(int index);

        bool Read();
    }
}
