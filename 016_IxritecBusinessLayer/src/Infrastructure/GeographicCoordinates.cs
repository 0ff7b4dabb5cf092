/*
 * Stores a latitude, longitude and accuracy, and computes the point reached by moving a given
 * distance along a bearing from this point, treating the Earth as a sphere.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    using System;

    public class GeographicCoordinates
    {
        public GeographicCoordinates(double latitude, double longitude) : this(latitude, longitude, 0)
        {
        }

        public GeographicCoordinates(double latitude, double longitude, double accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        /// <summary>
        /// Uses the spherical destination formula: the distance is divided by the radius to give an
        /// angle at the Earth's centre. Since R is 6378.1, distance is in kilometres and one degree
        /// of arc is about 111.32 km; from (0, 0), distance 111.32 and bearing 0 give sin(lat2) =
        /// sin(d), so lat2 is 1 degree and lon2 is 0. The bearing is in whole degrees, measured
        /// clockwise from north. The new point gets accuracy 0, and its longitude is not wrapped,
        /// so it can fall outside -180 to 180.
        /// </summary>
        public GeographicCoordinates CalculateFromDistanceAndBearingAngle(double distance, int bearing)
        {
            double R = 6378.1; //Radius of the Earth
            double angleInRadians = DegreeToRadian(bearing); //Bearing is degrees converted to radians.
            double lat1 = DegreeToRadian(Latitude); //Current lat point converted to radians
            double lon1 = DegreeToRadian(Longitude); //Current long point converted to radians

            double distanceRadian = distance / R; //convert distance to radians.

            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(distanceRadian) +
                         Math.Cos(lat1) * Math.Sin(distanceRadian) * Math.Cos(angleInRadians));

            double lon2 = lon1 + Math.Atan2(Math.Sin(angleInRadians) * Math.Sin(distanceRadian) * Math.Cos(lat1),
                                   Math.Cos(distanceRadian) - Math.Sin(lat1) * Math.Sin(lat2));

            double lat = RadianToDegree(lat2); // convert radians to degrees
            double lon = RadianToDegree(lon2);

            return new GeographicCoordinates(lat, lon);
        }

        internal double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        internal double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }
    }
}
