/*
 * Creates a new SyncRowsReader on every call. The reader opens the file when it is constructed,
 * and the caller owns it and must dispose it.
 */
using Ixritec.Sync.DataReading.SyncTablesStoring;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.DataReading
{
    public class SyncRowsReaderFactory : ISyncRowsReaderFactory
    {
        #region ISyncRowsReaderFactory implementation

        public ISyncRowsReader Create(IFile fileToRead, ISyncTableStore syncTableStore, string defaultSyncDefinition)
        {
            return new SyncRowsReader(fileToRead, syncTableStore, defaultSyncDefinition);
        }

        #endregion
    }
}
