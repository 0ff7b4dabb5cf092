/*
 * Carries one appointment for a route request, with address, nested GPS coordinates and type.
 * Route entries carry the same AppointmentId field.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.RouteOptimizerService.Contract
{
    [DataContract]
    public class Appointment
    {
        [DataMember]
        public int AppointmentId { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public GPSCoordinates GPSCoordinates { get; set; }

        [DataMember]
        public string Type{ get; set; }
    }
}
