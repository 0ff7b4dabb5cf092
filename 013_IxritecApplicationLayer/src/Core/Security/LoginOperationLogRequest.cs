/*
 * Holds the body of the login operation log post, which AuthenticationManager serializes to JSON.
 * The time, position, application type and authentication type are captured when the object is
 * built.
 */
using System;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.Core.Security
{
    internal class LoginOperationLogRequest
    {
        /// <summary>
        /// Newtonsoft serializes these internal fields because each one is marked with
        /// JsonProperty.
        /// </summary>
        [JsonProperty("CreationDate")]
        internal readonly DateTime CreationDate;

        [JsonProperty("Longitude")]
        internal readonly double? Longitude;

        [JsonProperty("Latitude")]
        internal readonly double? Latitude;

        [JsonProperty("ApplicationType")]
        internal readonly string ApplicationType;

        [JsonProperty("AuthenticationType")]
        internal readonly string AuthenticationType;

        private const string FederatedLoginOperationLogNote = "Federated";
        private const string StandardLoginOperationLogNote = "Internal";

        internal LoginOperationLogRequest(GeographicCoordinates coordinates, PlatformType platformType, bool loggedInWithFederatedLogin)
        {
            // Taken from the local clock, and the caller's date format adds the UTC offset.
            CreationDate = DateTime.Now;

            // Without coordinates, Latitude and Longitude stay null.
            if(coordinates != null)
            {
                Latitude = coordinates.Latitude;
                Longitude = coordinates.Longitude;
            }

            ApplicationType = PlatformTypeToApplicationTypeConverter.Convert(platformType);

            // A federated sign-in sends "Federated"; every other sign-in sends "Internal".
            AuthenticationType = loggedInWithFederatedLogin ? FederatedLoginOperationLogNote : StandardLoginOperationLogNote;
        }
    }
}
