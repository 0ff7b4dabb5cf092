/*
 * Data contract for authenticating to push notifications, carrying the user session, connection
 * and device serial number.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.PushNotifications.Contract
{
	[DataContract(Namespace = "http://schemas.afsixritec.com/VTE/v10")]
	public class PushNotificationAuthenticationRequest
	{
		[DataMember]
		public Guid UserSessionId { get; set; }

		[DataMember]
		public Guid ConnectionId { get; set; }

		[DataMember]
		public string DeviceSerialNumber { get; set; }
	}
}
