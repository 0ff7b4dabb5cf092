/*
 * Command contract holding text and a parameter collection, with optional preparation, run either
 * without results or returning an IDbDataReader.
 */
using System;

namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbCommand : IDisposable
    {
        IDbConnection Connection { get; }

        string CommandText { get; set; }

        IDbParameterCollection Parameters { get; }

        bool IsPrepared { get; }

        void Prepare();

        void ExecuteNonQuery();

        IDbDataReader ExecuteQuery();
    }
}
