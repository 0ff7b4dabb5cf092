/*
 * Contract returning the DatabaseField list of one table through an open connection.
 */
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.SyncTableFieldsGetting
{
    public interface ISyncTableFieldsGetter
    {
        IEnumerable<DatabaseField> Get(string tableName, IDatabaseConnection databaseConnection);
    }
}
