/*
 * Holds one parsed row: its action name, its resolved table, and its column values keyed by
 * attribute name.
 */
using System.Collections.Generic;
using Ixritec.Sync.DataCommon;

namespace Ixritec.Sync.DataReading
{
    public class SyncRow
    {
        public string Action { get; set; }

        public SyncTable SyncTable { get; set; }

        public IDictionary<string, ValueInfo> Data { get; set; }
    }
}
