/*
 * Stored push notification states: created or acknowledged.
 */
namespace Ixritec.ApplicationLayer.PushNotifications
{
	internal enum StoredPushNotificationStatus
	{
		Created,
		Acknowledged,
	}
}
