/*
 * Connection contract that opens, begins transactions and creates commands, backs up to another
 * connection, and sets or changes a key.
 */
using System;

namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbConnection : IDisposable
    {
		void Open();
        IDbTransaction BeginTransaction();
        IDbCommand CreateCommand();
		void Backup(IDbConnection connection, string destinationName, string sourceName, int numberOfPages);
        void Key(string key);
        void Rekey(string newKey);
    }
}
