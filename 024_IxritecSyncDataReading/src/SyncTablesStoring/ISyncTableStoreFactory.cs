using System.Collections.Generic;
using Ixritec.Sync.DataCommon;

namespace Ixritec.Sync.DataReading.SyncTablesStoring
{
    /// <summary>
    /// Represents a factory that creates a <see cref="ISyncTableStore"/> implementation.
    /// </summary>
    public interface ISyncTableStoreFactory
    {
        /// <summary>
        /// Builds a table store from the given table definitions.
        /// </summary>
        ISyncTableStore Create(IEnumerable<SyncTable> syncTables);
    }
}
