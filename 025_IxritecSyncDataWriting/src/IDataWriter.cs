/*
 * Writes all tables and rows from a data source to a destination as one identified package.
 */
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataWriting.XmlWriting;
using System;

namespace Ixritec.Sync.DataWriting
{
    public interface IDataWriter<T> where T : SyncTable
    {
        void Write(IDataSource<T> dataSource, IDataDestination dataDestination, Guid packageId);
    }
}
