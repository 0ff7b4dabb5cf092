/*
 * Sync table row with its id, upload target and primary key names. Equality compares Id, Schema,
 * Name, UploadSchema and UploadTable only.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ixritec.Sync.DataCommon;

namespace Ixritec.Sync.Client.Core.SyncTablesGetting
{
    public class SyncClientTable : SyncTable
    {
        public long Id { get; set; }

        public string UploadSchema { get; set; }

        public string UploadTable { get; set; }

        public IEnumerable<string> PrimaryKeys { get; set; }

        public override bool Equals(object obj)
        {
            bool results = false;
            // The exact-type check means instances of a derived class never compare equal.
            if (obj != null && obj.GetType() == typeof(SyncClientTable))
            {
                SyncClientTable b = (SyncClientTable)obj;
                // Static object.Equals handles null values on either side. PrimaryKeys is not
                // compared.
                results = b.Id == Id && Equals(b.Schema, Schema) && Equals(b.Name, Name) &&
                    Equals(b.UploadSchema, UploadSchema) && Equals(b.UploadTable, UploadTable);
            }

            return results;
        }
    }
}
