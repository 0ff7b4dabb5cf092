/*
 * Input for route creation: a start time plus appointment and event lists. It is serialized under
 * the namespace from Definitions rather than the default one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.RouteOptimizerService.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class RouteRequest
    {
        [DataMember]
        public System.DateTime StartTime { get; set; }

        [DataMember]
        public IEnumerable<Appointment> Appointments { get; set; }

        [DataMember]
        public IEnumerable<Event> Events { get; set; }
    }
}
