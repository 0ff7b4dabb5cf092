/*
 * Contract returning client sync tables through an open connection, either all of them or only
 * those to upload; when omitted, the order is default(TableOrder).
 */
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.SyncTablesGetting
{
    public interface ISyncTablesGetter
    {
        IEnumerable<SyncClientTable> GetAllSyncTables(IDatabaseConnection databaseConnection, TableOrder tableOrder = default(TableOrder));
        IEnumerable<SyncClientTable> GetSyncTablesToUpload(IDatabaseConnection databaseConnection, TableOrder tableOrder = default(TableOrder));
    }
}
