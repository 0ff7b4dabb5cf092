/*
 * Describes a whole session: how many scenes it holds, the monitoring definition and answer ids,
 * customer, device and a timestamp. It also lists the session's products, using the same
 * DirSessionProduct entries as the metadata requests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class SendSessionInfoRequest
    {
        [DataMember]
        public Guid UserSessionId { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public int NumberOfScenes { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public int MonitoringDefId { get; set; }

        [DataMember]
        public int MonitoringAnsId { get; set; }

        [DataMember]
        public int CustomerId { get; set; }

        [DataMember]
        public IEnumerable<DirSessionProduct> Products { get; set; }

        [DataMember]
        public int DeviceId { get; set; }
    }
}
