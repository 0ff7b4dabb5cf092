/*
 * Identifies a table by schema, name, sync definition and sequence number, and compares instances
 * by the values of those four properties.
 */
namespace Ixritec.Sync.DataCommon
{
    public class SyncTable
    {
        public string Schema { get; set; }

        public string Name { get; set; }

        public string SyncDefinition { get; set; }

        public short SequenceNumber { get; set; }

        /// <summary>
        /// The exact runtime type must be SyncTable, so a subclass instance is never equal to a
        /// plain one. Static Equals treats two null strings as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;

            if (ReferenceEquals(this, obj))
            {
                result = true;
            }
            else if (obj != null && obj.GetType() == typeof(SyncTable))
            {
                var test = (SyncTable)obj;

                result = Equals(test.Schema, Schema) && Equals(test.Name, Name) && Equals(test.SyncDefinition, SyncDefinition)
                         && test.SequenceNumber.Equals(SequenceNumber);
            }

            return result;
        }
    }
}
