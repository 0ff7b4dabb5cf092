/*
 * Builds a row reader over a file, using a table store and a fallback sync definition.
 */
using Ixritec.Sync.DataReading.SyncTablesStoring;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.DataReading
{
    public interface ISyncRowsReaderFactory
    {
        ISyncRowsReader Create(IFile fileToRead, ISyncTableStore syncTableStore, string defaultSyncDefinition);
    }
}
