/*
 * Serializable longitude and latitude pair, nested inside Appointment as its GPSCoordinates
 * member.
 */
using System.Runtime.Serialization;

namespace DalleZo.RouteOptimizerService.Contract
{
    [DataContract]
    public class GPSCoordinates
    {
        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public double Latitude { get; set; }
    }
}
