/*
 * Pairs a product codelist id and key, both short values, with the monitoring questions attached
 * to that codelist entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    public class DirProductCodelist
    {
        [DataMember]
        public short ProductCodelistId { get; set; }

        [DataMember]
        public short ProductCodelistKey { get; set; }

        [DataMember]
        public IEnumerable<DirMonitoringQuestion> Questions { get; set; }
    }
}
