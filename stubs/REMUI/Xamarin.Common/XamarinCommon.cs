// Stand-in for REMUI.Xamarin.Common: the app initializer, keyboard and touch tracking contracts, the camera service.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using REMUI.Common.DI;
using REMUI.Common.Infrastructure;
using REMUI.Common.Infrastructure.Web.Contexts;
using REMUI.Common.Infrastructure.Web.Data;
using REMUI.Common.Media;
using Xamarin.Forms;

namespace REMUI.Xamarin.Common.Infrastructure
{
    public class InitOptions
    {
        public string ImagesAndDocumentsPath { get; set; }

        public string DigitalMerchandizingImagesPath { get; set; }

        public string MonitoringImportPhotosPath { get; set; }

        public string SourceFilesPath { get; set; }

        public string AppStoragePath { get; set; }

        public CultureInfo Culture { get; set; }
    }

    /// <summary>
    /// Sets up the framework once the backend runs: culture, the app storage folders, the web
    /// context services and the platform's own services (IPlatformInitializer).
    /// </summary>
    public class AppInitializer
    {
        private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();

        public static AppInitializer Instance { get; } = new AppInitializer();

        public InitOptions Options { get; private set; }

        public async Task InitAsync(InitOptions options)
        {
            Options = options;

            CultureInfo.DefaultThreadCurrentCulture = options.Culture;
            CultureInfo.DefaultThreadCurrentUICulture = options.Culture;
            CultureInfo.CurrentCulture = options.Culture;
            CultureInfo.CurrentUICulture = options.Culture;

            Directory.CreateDirectory(options.AppStoragePath);
            Directory.CreateDirectory(options.SourceFilesPath);

            Container.Instance.TryRegisterSingleton<IWebContext>(() => new WebContext());
            Container.Instance.TryRegisterSingleton<IWebPageSourceBuilderFactory>(() => new WebPageSourceBuilderFactory());

            var platformInitializer = Container.Instance.TryResolve<IPlatformInitializer>();
            if (platformInitializer != null)
            {
                await platformInitializer.InitAsync();
            }
        }

        /// <summary>
        /// Drops the data kept for the signed-in user, so a restarted backend reads it afresh.
        /// </summary>
        public void ClearCache()
        {
            _cache.Clear();
        }

        internal T GetOrAdd<T>(string key, Func<T> valueFactory)
        {
            return (T)_cache.GetOrAdd(key, _ => valueFactory());
        }
    }

    public interface IKeyboardInteraction
    {
        event EventHandler<double> KeyboardHeightChanged;
    }
}

namespace REMUI.Xamarin.Common.Pages.TouchingTracker
{
    public enum TouchTrackingActionType
    {
        AndroidPageRenderer
    }

    public class TouchingTrackerEventArgs : EventArgs
    {
        public TouchingTrackerEventArgs(Point point, TouchTrackingActionType actionType)
        {
            Point = point;
            ActionType = actionType;
        }

        public Point Point { get; }

        public TouchTrackingActionType ActionType { get; }
    }

    /// <summary>
    /// A page that wants the positions where the user touches it.
    /// </summary>
    public interface ITouchingTracker
    {
        bool CaptureTouchEvents { get; }

        void Touch(TouchingTrackerEventArgs e);
    }
}

namespace REMUI.Xamarin.Common.Media
{
    /// <summary>
    /// The camera of the web UI's photo capture (through the platform's media gallery).
    /// </summary>
    public class MediaGalleryCamera : ICamera
    {
    }
}
