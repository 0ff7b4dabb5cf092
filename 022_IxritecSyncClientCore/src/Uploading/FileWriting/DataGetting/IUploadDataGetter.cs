/*
 * Contract returning the DataRow sequence for one client sync table and DataType through an open
 * connection.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;
using Ixritec.Sync.DataWriting.XmlWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting
{
    public interface IUploadDataGetter
    {
        IEnumerable<DataRow> Get(IDatabaseConnection databaseConnection, SyncClientTable syncClientTable, DataType dataType);
    }
}
