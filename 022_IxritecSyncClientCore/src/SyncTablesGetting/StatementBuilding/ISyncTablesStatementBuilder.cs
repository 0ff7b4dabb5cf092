/*
 * Contract building statement strings that list all sync tables or only those to upload, each in
 * the given TableOrder.
 */
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.SyncTablesGetting.StatementBuilding
{
    public interface ISyncTablesStatementBuilder
    {
        string BuildSelectSyncTablesStatement(TableOrder order);
        string BuildSelectSyncTablesToUploadStatement(TableOrder order);
    }
}
