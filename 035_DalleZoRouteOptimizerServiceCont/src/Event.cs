/*
 * Carries a fixed event in a route request: appointment identifier, start time and duration, with
 * no address or coordinates.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.RouteOptimizerService.Contract
{
    [DataContract]
    public class Event
    {
        [DataMember]
        public int AppointmentId { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public int Duration { get; set; }
    }
}
