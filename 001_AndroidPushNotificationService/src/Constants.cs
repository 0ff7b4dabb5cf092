/*
 * Holds intent extra keys; SessionId is the key AndroidPushNotification uses for session ids in
 * processed-message broadcasts.
 */
namespace AndroidPushNotificationService
{
    /// <summary>
    /// Ключи для передачи параметров
    /// </summary>
    internal class Constants
    {
        internal const string IntermediateResult = "IntermediateResult";
        internal const string SessionId = "SessionId";
        internal const string Data = "Data";
    }
}
