/*
 * Returns a table's schema fields sorted by name and remembers the most recent table, so repeated
 * calls for the same table skip the schema read.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.SyncTableFieldsGetting
{
    public class SyncTableFieldsGetter : ISyncTableFieldsGetter
    {
        private IEnumerable<DatabaseField> lastTableFields;
        private string lastTableName;

        public IEnumerable<DatabaseField> Get(string tableName, IDatabaseConnection databaseConnection)
        {
            IEnumerable<DatabaseField> results = lastTableFields;

            // This is an ordinal, case-sensitive match, and only the table name is compared, not
            // the connection. A null tableName throws here.
            if (!tableName.Equals(lastTableName))
            {
                var fields = databaseConnection.GetTableSchema(tableName).OrderBy(x => x.Name).ToList();
                lastTableName = tableName;
                lastTableFields = fields;
                results = fields;
            }

            return results;
        }
    }
}
