/*
 * Creates the SignalR IHttpClient for a given push notification URL.
 */
using Microsoft.AspNet.SignalR.Client.Http;

namespace Ixritec.ApplicationLayer.PushNotifications
{
	internal interface IPushNotificationHttpClientFactory
	{
		IHttpClient Create(string url);
	}
}
