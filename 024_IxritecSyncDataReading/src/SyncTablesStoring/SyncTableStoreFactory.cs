using System.Collections.Generic;
using Ixritec.Sync.DataCommon;

namespace Ixritec.Sync.DataReading.SyncTablesStoring
{
    /// <summary>
    /// Represents an implementation of the <see cref="ISyncTableStoreFactory"/> interface.
    /// </summary>
    public class SyncTableStoreFactory : ISyncTableStoreFactory
    {
        #region ISyncTableStoreFactory members

        /// <summary>
        /// Each call builds a new store that groups the given tables by SyncDefinition.
        /// </summary>
        public ISyncTableStore Create(IEnumerable<SyncTable> syncTables)
        {
            return new SyncTableStore(syncTables);
        }
        #endregion
    }
}
