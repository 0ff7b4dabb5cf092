using System;
using Ixritec.Sync.DataCommon;

namespace Ixritec.Sync.DataReading.SyncTablesStoring
{
    /// <summary>
    /// Represents an interface describing a component that operates with sync tables',
    /// structures description data.
    /// </summary>
    public interface ISyncTableStore: IDisposable
    {
        /// <summary>
        /// Finds a table by schema, name and sync definition; returns null when none matches.
        /// </summary>
        SyncTable GetWithCheckSequence(string tableSchema, string tableName, string syncDefinition);
    }
}
