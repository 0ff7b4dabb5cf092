/*
 * Format patterns for push notification addresses: {0} takes a base address, and {1} is a segment
 * appended after the service file.
 */
namespace Ixritec.ApplicationLayer.PushNotifications
{
    internal class PushNotificationsConstants
    {
        internal const string PushNotificationServiceHubUrlPattern = "{0}/WebConsole/Addons/PushNotificationService";
        internal const string PushNotificationServiceUrlPattern = "{0}/WebConsole/Addons/PushNotificationService/PushNotificationService.svc/{1}";
    }
}
