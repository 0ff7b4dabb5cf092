/*
 * Supplies a package's tables in a requested order and, for each table, the rows of one change
 * kind.
 */
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataWriting.XmlWriting;
using System.Collections.Generic;

namespace Ixritec.Sync.DataWriting
{
    public interface IDataSource<T> where T : SyncTable
    {
        IEnumerable<T> GetTables(TableOrder tableOrder);

        IEnumerable<DataRow> GetTableData(T syncTable, DataType dataType);
    }
}
