// Stand-in for REMUI.Common's web hosting: the page source the WebView loads, the web context and its notification channel.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using REMUI.Common.Data.Web.Notifications;
using REMUI.Common.Infrastructure.Web.Data.Cookies;

namespace REMUI.Common.Data.Web.Notifications
{
    public class NotificationMessage
    {
        public string Message { get; set; }

        public string Data { get; set; }
    }
}

namespace REMUI.Common.Infrastructure.Web.Notifications
{
    public enum NavigationNotificationMessageType
    {
        NativeForegrounded,
        HardwareBackButtonPressed
    }

    /// <summary>
    /// Messages for the web clients (one per hosting activity); each client keeps its queue until
    /// the web UI reads it.
    /// </summary>
    public class NotificationChannel
    {
        private readonly ConcurrentDictionary<int, ConcurrentQueue<NotificationMessage>> _clients = new ConcurrentDictionary<int, ConcurrentQueue<NotificationMessage>>();

        public void AddClient(int clientId)
        {
            _clients.TryAdd(clientId, new ConcurrentQueue<NotificationMessage>());
        }

        public void RemoveClient(int clientId)
        {
            _clients.TryRemove(clientId, out _);
        }

        public Task NotifyAsync(int clientId, NotificationMessage message)
        {
            if (_clients.TryGetValue(clientId, out var queue))
            {
                queue.Enqueue(message);
            }

            return Task.CompletedTask;
        }

        public async Task NotifyAllAsync(NotificationMessage message)
        {
            foreach (var clientId in _clients.Keys.ToList())
            {
                await NotifyAsync(clientId, message);
            }
        }
    }
}

namespace REMUI.Common.Infrastructure.Web.Contexts
{
    using REMUI.Common.Infrastructure.Web.Notifications;

    /// <summary>
    /// The context of one web page: the parameters it was opened with.
    /// </summary>
    public interface IWebApiViewContext : IDisposable
    {
        IReadOnlyDictionary<string, object> Parameters { get; }
    }

    public interface IWebContext
    {
        NotificationChannel NotificationChannel { get; }

        void SetViewContext<T>(T viewContext) where T : class;

        void RemoveViewContext<T>(T viewContext) where T : class;
    }

    internal class WebApiViewContext : IWebApiViewContext
    {
        internal WebApiViewContext(IReadOnlyDictionary<string, object> parameters)
        {
            Parameters = parameters;
        }

        public IReadOnlyDictionary<string, object> Parameters { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Keeps the view contexts of the open pages, newest last, per context type.
    /// </summary>
    internal class WebContext : IWebContext
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<object>> _viewContexts = new Dictionary<Type, List<object>>();

        public NotificationChannel NotificationChannel { get; } = new NotificationChannel();

        public void SetViewContext<T>(T viewContext) where T : class
        {
            lock (_lock)
            {
                if (!_viewContexts.TryGetValue(typeof(T), out var contexts))
                {
                    contexts = new List<object>();
                    _viewContexts[typeof(T)] = contexts;
                }

                contexts.Remove(viewContext);
                contexts.Add(viewContext);
            }
        }

        public void RemoveViewContext<T>(T viewContext) where T : class
        {
            lock (_lock)
            {
                if (_viewContexts.TryGetValue(typeof(T), out var contexts))
                {
                    contexts.Remove(viewContext);
                }
            }
        }
    }
}

namespace REMUI.Common.Infrastructure.Web.Data.Cookies
{
    public class RemuiCookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; } = "/";

        public bool Secure { get; set; }

        public string SameSite { get; set; } = "Lax";

        public bool Partitioned { get; set; }
    }
}

namespace REMUI.Common.Infrastructure.Web.Data
{
    using REMUI.Common.Infrastructure.Web.Contexts;
    using REMUI.Xamarin.Common.Infrastructure;

    public class WebPageSource
    {
        public Uri Url { get; set; }

        public IEnumerable<RemuiCookie> Cookies { get; set; } = Enumerable.Empty<RemuiCookie>();

        public IWebApiViewContext Context { get; set; }
    }

    public interface IWebPageSourceBuilder
    {
        Task<WebPageSource> BuildAsync(Dictionary<string, object> parameters);
    }

    public interface IWebPageSourceBuilderFactory
    {
        IWebPageSourceBuilder Create(ViewType viewType);
    }

    internal class WebPageSourceBuilderFactory : IWebPageSourceBuilderFactory
    {
        public IWebPageSourceBuilder Create(ViewType viewType)
        {
            return new WebPageSourceBuilder(viewType);
        }
    }

    /// <summary>
    /// The web UI is served from the source files folder given to AppInitializer: the page is its
    /// index.html with the view and the parameters in the fragment.
    /// </summary>
    internal class WebPageSourceBuilder : IWebPageSourceBuilder
    {
        private const string StartPageName = "index.html";

        private readonly ViewType _viewType;

        internal WebPageSourceBuilder(ViewType viewType)
        {
            _viewType = viewType;
        }

        public Task<WebPageSource> BuildAsync(Dictionary<string, object> parameters)
        {
            var options = AppInitializer.Instance.Options
                ?? throw new InvalidOperationException("AppInitializer.InitAsync has not run.");

            var query = string.Join("&", parameters
                .Where(x => x.Value != null)
                .Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value.ToString())));

            var startPage = new Uri(System.IO.Path.Combine(options.SourceFilesPath, StartPageName));

            return Task.FromResult(new WebPageSource
            {
                Url = new Uri(startPage.AbsoluteUri + "#/" + _viewType + (query.Length > 0 ? "?" + query : string.Empty)),
                Context = new WebApiViewContext(new Dictionary<string, object>(parameters))
            });
        }
    }
}

namespace REMUI.Common.Data.Web.Helpers
{
    public static class TaskHelper
    {
        private const int PollingIntervalMs = 100;
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Waits while the condition holds; after the timeout it throws with the given message.
        /// </summary>
        public static async Task WaitWhileAsync(Func<bool> condition, string timeoutMessage)
        {
            var waitUntil = DateTime.UtcNow + Timeout;

            while (condition())
            {
                if (DateTime.UtcNow > waitUntil)
                {
                    throw new TimeoutException(timeoutMessage);
                }

                await Task.Delay(PollingIntervalMs).ConfigureAwait(false);
            }
        }
    }
}
