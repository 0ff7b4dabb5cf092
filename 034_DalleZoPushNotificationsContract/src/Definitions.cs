/*
 * Constant strings shared by the push notification contract: an XML namespace, relative URIs
 * paired with their HTTP methods, and an authentication-status header name with one of its values.
 */
namespace DalleZo.PushNotifications.Contract
{
	public class Definitions
	{
		public const string Namespace = "http://schemas.afsixritec.com/VTE/v10";

		public const string AuthenticateToPushNotificationUri = "/AuthenticateToPushNotification";
		public const string AuthenticateToPushNotificationMethod = "POST";

		/// <summary>
		/// The query string ends with the parameter name, so a notification id is appended directly
		/// after this text.
		/// </summary>
		public const string AcknowledgePushNotificationUri = "/AcknowledgePushNotification?pushNotificationId=";
		public const string AcknowledgePushNotificationMethod = "DELETE";
		public const string PushNotificationIdPlaceholder = "{pushNotificationId}";

		public const string AuthenticateStatusHeaderKey = "Authentication-Status";
		public const string AuthenticateStatusFullSynchronizationNeeded = "FullSynchronizationNeeded";
	}
}
