/*
 * Command wrapper that transaction steps write to: parameters are added singly by name and value,
 * as objects, or as a sequence, then a statement is run as a non-query.
 */
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
    public interface ITransactionDbCommand
    {
        void AddParameter(string name, object value);
        void AddParameter(DatabaseParameter databaseParameter);
        void AddParameters(IEnumerable<DatabaseParameter> databaseParameters);
        void ExecuteNonQuery(string statement);
    }
}
