/*
 * Declares a disposable database connection that offers transactions, table schema lookup,
 * non-query commands, and queries returning objects, one column's values or a single scalar.
 */
using System;
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database.Transaction;

namespace Ixritec.Sync.DataCommon.Database
{
    public interface IDatabaseConnection : IDisposable
    {
        IDatabaseTransaction BeginTransaction();

        IEnumerable<DatabaseField> GetTableSchema(string tableName);

        void ExecuteCommand(string commandText, params DatabaseParameter[] parameters);

        /// <summary>
        /// The new() constraint allows T to be created without a caller-supplied mapping function.
        /// </summary>
        IEnumerable<T> ExecuteQuery<T>(string query, params DatabaseParameter[] parameters) where T : new();

        /// <summary>
        /// Here the caller passes the expected fields and a function that turns each IDatabaseRow
        /// into an object.
        /// </summary>
        IEnumerable<TObject> ExecuteQuery<TObject>(string query, IEnumerable<DatabaseField> queryFields, Func<IDatabaseRow, TObject> dataRecordToObject, params DatabaseParameter[] parameters);

        IEnumerable<T> GetColumnValues<T>(string query, params DatabaseParameter[] parameters);

        T ExecuteScalar<T>(string query, params DatabaseParameter[] parameters);
    }
}
