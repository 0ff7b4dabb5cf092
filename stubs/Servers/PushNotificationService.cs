// Stand-in for the push notification service (WebConsole/Addons/PushNotificationService): the ASP.NET SignalR 2 hub PushNotificationHub over the
// serverSentEvents and longPolling transports, authentication of a hub connection, acknowledgement, and SendPushNotification to queue a notification.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DalleZo.PushNotifications.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class PushNotificationService
    {
        private const string BasePath = "/WebConsole/Addons/PushNotificationService";
        private const string HubPath = BasePath + "/signalr";
        private const string ServicePath = BasePath + "/PushNotificationService.svc";
        private const string HubName = "PushNotificationHub";
        private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(30);

        private CancellationToken _stopping;
        private readonly ConcurrentDictionary<string, HubClient> _clients = new ConcurrentDictionary<string, HubClient>();

        /// <summary>
        /// Notifications not yet acknowledged, by their SessionId: the user session they are for
        /// (null for every user) and the notification as the client reads it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Tuple<Guid?, string>> _notifications = new ConcurrentDictionary<Guid, Tuple<Guid?, string>>();

        private class HubClient
        {
            public readonly Channel<string> Messages = Channel.CreateUnbounded<string>();
            public long MessageId;
            public Guid? UserSessionId;
        }

        public void Map(WebApplication app)
        {
            // Open event streams and polls end when the server stops.
            _stopping = app.Lifetime.ApplicationStopping;
            app.MapGet(HubPath + "/negotiate", NegotiateAsync);
            app.MapMethods(HubPath + "/connect", new[] { "GET", "POST" }, context => ConnectAsync(context, true));
            app.MapMethods(HubPath + "/reconnect", new[] { "GET", "POST" }, context => ConnectAsync(context, false));
            app.MapPost(HubPath + "/poll", PollAsync);
            app.MapGet(HubPath + "/start", context => WriteJsonAsync(context, new { Response = "started" }));
            app.MapGet(HubPath + "/ping", context => WriteJsonAsync(context, new { Response = "pong" }));
            // This stub ignores the body of a client-to-hub call and always answers with an empty
            // JSON object. ASP.NET SignalR 2, by contrast, invokes the named hub method and
            // answers with the call's id and its result.
            app.MapPost(HubPath + "/send", context => WriteJsonAsync(context, new { }));
            app.MapPost(HubPath + "/abort", context =>
            {
                _clients.TryRemove(context.Request.Query["connectionToken"].ToString(), out _);
                return Task.CompletedTask;
            });
            // The method part is matched with or without a leading slash.
            app.MapPost(ServicePath + "/{*method}", AuthenticateAsync);
            app.MapDelete(ServicePath + "/{*method}", AcknowledgeAsync);
            app.MapPost(BasePath + "/SendPushNotification", SendPushNotificationAsync);
        }

        private Task NegotiateAsync(HttpContext context)
        {
            // This stub uses the bare connection id as the connection token and always sets
            // TryWebSockets to false. ASP.NET SignalR 2 instead hands out a protected token that
            // carries the connection id and the user identity, and it offers WebSockets where the
            // host supports them.
            var connectionId = Guid.NewGuid().ToString();
            _clients[connectionId] = new HubClient();
            return WriteJsonAsync(context, new
            {
                Url = HubPath,
                ConnectionToken = connectionId,
                ConnectionId = connectionId,
                KeepAliveTimeout = 20.0,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = PollTimeout.TotalSeconds + 10,
                TryWebSockets = false,
                ProtocolVersion = context.Request.Query["clientProtocol"].ToString(),
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0
            });
        }

        /// <summary>
        /// serverSentEvents: an event stream carrying the init message and then every message and
        /// keep-alive; longPolling: the init message at once.
        /// </summary>
        private async Task ConnectAsync(HttpContext context, bool initialize)
        {
            var client = GetClient(context);
            if (client == null)
            {
                return;
            }
            var init = JsonSerializer.Serialize(new { C = NextMessageId(client), S = 1, M = new object[0] });
            if (context.Request.Query["transport"] != "serverSentEvents")
            {
                await WriteAsync(context, "application/json", initialize ? init : JsonSerializer.Serialize(new { C = NextMessageId(client), M = new object[0] }));
                return;
            }
            context.Response.ContentType = "text/event-stream";
            await WriteEventAsync(context, "initialized");
            if (initialize)
            {
                await WriteEventAsync(context, init);
            }
            using (var open = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _stopping))
            {
                while (!open.IsCancellationRequested)
                {
                    var message = await ReadMessageAsync(client, KeepAliveInterval, open.Token);
                    await WriteEventAsync(context, message ?? "{}");
                }
            }
        }

        private async Task PollAsync(HttpContext context)
        {
            var client = GetClient(context);
            if (client != null)
            {
                using (var open = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, _stopping))
                {
                    await WriteAsync(context, "application/json", await ReadMessageAsync(client, PollTimeout, open.Token)
                                                                    ?? JsonSerializer.Serialize(new { C = client.MessageId.ToString(), M = new object[0] }));
                }
            }
        }

        /// <summary>
        /// Ties the hub connection to the user session and sends it the notifications waiting for
        /// that session.
        /// </summary>
        private async Task AuthenticateAsync(HttpContext context)
        {
            if (context.Request.RouteValues["method"]?.ToString().Trim('/') != Definitions.AuthenticateToPushNotificationUri.Trim('/'))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            var request = Http.Deserialize<PushNotificationAuthenticationRequest>(await Http.ReadBodyAsync(context));
            HubClient client;
            var authenticated = _clients.TryGetValue(request.ConnectionId.ToString(), out client);
            if (authenticated)
            {
                client.UserSessionId = request.UserSessionId;
                foreach (var notification in _notifications.Values.Where(x => x.Item1 == null || x.Item1 == request.UserSessionId))
                {
                    Send(client, notification.Item2);
                }
            }
            await Http.WriteAsync(context, authenticated);
        }

        private Task AcknowledgeAsync(HttpContext context)
        {
            Guid id;
            if (context.Request.RouteValues["method"]?.ToString().Trim('/') != Definitions.AcknowledgePushNotificationUri.Split('?')[0].Trim('/')
                || !Guid.TryParse(context.Request.Query["pushNotificationId"], out id) || !_notifications.TryRemove(id, out _))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Queues a notification (the PushNotification XML body) for the user session given as
        /// userSessionId, or for every user without it, and sends it to the authenticated
        /// connections of that session. It stays queued until acknowledged.
        /// </summary>
        private async Task SendPushNotificationAsync(HttpContext context)
        {
            Guid userSessionId;
            Guid? target = Guid.TryParse(context.Request.Query["userSessionId"], out userSessionId) ? userSessionId : (Guid?)null;
            var text = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
            PushNotification notification;
            try
            {
                notification = (PushNotification)new XmlSerializer(typeof(PushNotification)).Deserialize(new StringReader(text));
            }
            catch (InvalidOperationException)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            _notifications[notification.SessionId] = Tuple.Create(target, text);
            foreach (var client in _clients.Values.Where(x => x.UserSessionId != null && (target == null || x.UserSessionId == target)))
            {
                Send(client, text);
            }
        }

        private static void Send(HubClient client, string notification)
        {
            var message = new { H = HubName, M = "Notification", A = new[] { notification } };
            client.Messages.Writer.TryWrite(JsonSerializer.Serialize(new { C = NextMessageId(client), M = new[] { message } }));
        }

        private HubClient GetClient(HttpContext context)
        {
            HubClient client;
            if (!_clients.TryGetValue(context.Request.Query["connectionToken"].ToString(), out client))
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
            }
            return client;
        }

        private static string NextMessageId(HubClient client)
        {
            return Interlocked.Increment(ref client.MessageId).ToString();
        }

        /// <summary>
        /// The next queued message, or null when none came within the timeout.
        /// </summary>
        private static async Task<string> ReadMessageAsync(HubClient client, TimeSpan timeout, CancellationToken cancellationToken)
        {
            using (var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cancellation.CancelAfter(timeout);
                try
                {
                    return await client.Messages.Reader.ReadAsync(cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }
        }

        private static async Task WriteEventAsync(HttpContext context, string data)
        {
            await context.Response.WriteAsync("data: " + data + "\n\n");
            await context.Response.Body.FlushAsync();
        }

        private static Task WriteJsonAsync(HttpContext context, object data)
        {
            return WriteAsync(context, "application/json", JsonSerializer.Serialize(data));
        }

        private static Task WriteAsync(HttpContext context, string contentType, string text)
        {
            context.Response.ContentType = contentType;
            return context.Response.WriteAsync(text);
        }
    }
}
