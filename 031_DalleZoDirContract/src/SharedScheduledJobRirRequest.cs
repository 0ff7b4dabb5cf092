/*
 * Names one session by Guid and gives a base URL as a string, for a scheduled job to use.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class SharedScheduledJobRirRequest
    {
        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public string BaseUrl { get; set; }
    }
}
