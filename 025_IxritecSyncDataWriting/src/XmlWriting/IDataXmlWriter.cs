/*
 * Row-by-row package writer for the four change kinds. In DataXmlWriter, disposing closes the
 * document, so all rows must be written first.
 */
using Ixritec.Sync.DataCommon;
using System;

namespace Ixritec.Sync.DataWriting.XmlWriting
{
    public interface IDataXmlWriter : IDisposable
    {
        void WriteInsertRow(SyncTable syncTable, DataRow dataRow);
        
        void WriteUpdateRow(SyncTable syncTable, DataRow dataRow);

        void WriteInsertUpdateRow(SyncTable syncTable, DataRow dataRow);

        void WriteDeleteRow(SyncTable syncTable, DataRow dataRow);

        int Length { get; }
    }
}
