/*
 * Carries one appointment's entry in a route response: start time, optional travel time and
 * distance to it, polyline strings and a per-entry success flag that is separate from the
 * response-wide flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.RouteOptimizerService.Contract
{
    [DataContract]
    public class Route
    {
        [DataMember]
        public int AppointmentId { get; set; }

        [DataMember]
        public System.DateTime StartTime { get; set; }

        [DataMember]
        public int? TravelTimeToActivity { get; set; }

        [DataMember]
        public int? DistanceToActivity { get; set; }

        [DataMember]
        public IEnumerable<string> Polylines { get; set; }

        [DataMember]
        public bool SuccessfullyProcessed { get; set; }
    }
}
