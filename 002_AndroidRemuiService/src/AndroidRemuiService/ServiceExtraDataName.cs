/*
 * Holds one internal string constant whose value matches its own name.
 */
namespace AndroidRemuiService
{
    internal class ServiceExtraDataName
    {
        internal const string NotificationDescription = "NotificationDescription";
    }
}
