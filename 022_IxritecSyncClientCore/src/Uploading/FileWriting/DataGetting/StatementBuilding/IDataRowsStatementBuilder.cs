/*
 * Contract for building a statement string for one client sync table and DataType.
 */
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.DataWriting.XmlWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting.StatementBuilding
{
    public interface IDataRowsStatementBuilder
    {
        string Build(SyncClientTable syncClientTable, DataType dataType);
    }
}
