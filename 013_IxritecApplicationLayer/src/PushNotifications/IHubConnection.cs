/*
 * Wraps a SignalR client hub connection: hub creation from a URL, a string push handler, start
 * over a given IHttpClient and stop, plus closed, error and reconnected events.
 */
using Microsoft.AspNet.SignalR.Client.Http;
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.PushNotifications
{
	internal interface IHubConnection
	{
		event EventHandler Closed;
		event EventHandler<Exception> Error;
		event EventHandler Reconnected;


		bool IsStarted { get; }
		string Url { get; }
		Guid? ConnectionId { get; }


		void SetProcessPushNotification(Action<string> onData);
		void CreateHub(string url);
		Task Start(IHttpClient httpClient);
		void Stop();
	}
}
