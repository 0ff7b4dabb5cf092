using System;
using Ixritec.ApplicationLayer.PushNotifications;
using Microsoft.AspNet.SignalR.Client.Http;

namespace Ixritec.ApplicationLayer.Android.PushNotifications
{
    /// <summary>
    /// HTTP client of the push notification hub: HTTPS hubs go through the platform's HTTPS
    /// connection, plain HTTP through SignalR's own client.
    /// </summary>
    internal class AndroidPushNotificationHttpClientFactory : IPushNotificationHttpClientFactory
    {
        public IHttpClient Create(string url)
        {
            if (url != null && url.StartsWith(Uri.UriSchemeHttps + "://", StringComparison.OrdinalIgnoreCase))
            {
                return new SecureHttpClient();
            }

            return new DefaultHttpClient();
        }
    }
}
