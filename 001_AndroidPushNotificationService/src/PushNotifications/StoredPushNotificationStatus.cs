/*
 * Two states a stored push notification can have: created or acknowledged.
 */
namespace AndroidPushNotificationService.PushNotifications;

internal enum StoredPushNotificationStatus
{
    Created = 0,
    Acknowledged = 1
}
