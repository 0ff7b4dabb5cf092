/*
 * Indexes sync table descriptions by sync definition and finds one by schema and name within a
 * definition. The constructor splits the input into groups once, and GetWithCheckSequence searches
 * only the group for the requested definition. Dispose drops the index.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.Sync.DataCommon;

namespace Ixritec.Sync.DataReading.SyncTablesStoring
{
    /// <summary>
    /// Represents an <see cref="ISyncTableStore"/> implementation using a sync data set.
    /// </summary>
    public class SyncTableStore: ISyncTableStore
    {
        private Dictionary<string, SyncTable[]> _syncTablesGroupBySyncDefinitions;

        public SyncTableStore(IEnumerable<SyncTable> syncTables)
        {
            this.SplitTablesBySyncDefinition(syncTables.ToArray());
        }

        public SyncTable GetWithCheckSequence(string tableSchema, string tableName, string syncDefinition)
        {
            SyncTable[] syncTables = new SyncTable[0];
            // A null or unknown definition leaves the empty array in place, so the result is null.
            // Schema and name must match exactly, including case.
            if(syncDefinition != null && this._syncTablesGroupBySyncDefinitions.ContainsKey(syncDefinition))
            {
                syncTables = this._syncTablesGroupBySyncDefinitions[syncDefinition];
            }
            return syncTables.FirstOrDefault(x => x.Name == tableName && x.Schema == tableSchema);
        }

        public void Dispose()
        {
            this._syncTablesGroupBySyncDefinitions = null;
        }

        /// <summary>
        /// Groups consecutive tables that share a definition; for definitions A, A, B the index
        /// maps A to two tables and B to one. Each definition must form one contiguous run, because
        /// a definition seen again after another run makes Dictionary.Add throw.
        /// </summary>
        private void SplitTablesBySyncDefinition(SyncTable[] syncTables)
        {
            if (this._syncTablesGroupBySyncDefinitions == null)
            {
                this._syncTablesGroupBySyncDefinitions = new Dictionary<string, SyncTable[]>();
                List<SyncTable> tablesInGroup = new List<SyncTable>();
                // Seeding with the first table's definition stops the first iteration from
                // flushing the still-empty list.
                string syncDefinition = syncTables.Any() ? syncTables[0].SyncDefinition : null;
                foreach(SyncTable table in syncTables)
                {
                    if (syncDefinition != table.SyncDefinition) // if groupping ends
                    {
                        this.AddTables(tablesInGroup, this._syncTablesGroupBySyncDefinitions);
                        tablesInGroup = new List<SyncTable>();                        
                    }
                    tablesInGroup.Add(table);

                    syncDefinition = table.SyncDefinition;
                }
                // Flushes the last run, which the loop itself never closes.
                this.AddTables(tablesInGroup, this._syncTablesGroupBySyncDefinitions);
            }
        }

        private void AddTables(List<SyncTable> tables, Dictionary<string, SyncTable[]> syncTablesGroupByDefinitons)
        {
            // Skips an empty list, which happens only when the input is empty.
            if (tables.Any())
            {
                syncTablesGroupByDefinitons.Add(tables[0].SyncDefinition, tables.ToArray());
            }
        }
    }
}
