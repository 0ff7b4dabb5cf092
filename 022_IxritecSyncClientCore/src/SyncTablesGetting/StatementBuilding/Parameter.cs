/*
 * Placeholder name that binds a sync table id in the primary key query.
 */
namespace Ixritec.Sync.Client.Core.SyncTablesGetting.StatementBuilding
{
    public class Parameter
    {
        public const string SyncTableId = "@ST_ID";
    }
}
