// Stand-in for Android.App: the application context with the host's root folder, services and activities run by the host, and notifications that are not shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static readonly object SyncKey = new object();
        private static Context _context;
        private static string _rootFolder;

        /// <summary>
        /// The folder under which the app's files, caches and preferences lie; the launcher sets
        /// it, otherwise ANDROID_HOST_ROOT or ./android-root.
        /// </summary>
        public static string RootFolder
        {
            get
            {
                if (_rootFolder == null)
                {
                    RootFolder = Environment.GetEnvironmentVariable("ANDROID_HOST_ROOT") ?? Path.Combine(Environment.CurrentDirectory, "android-root");
                }

                return _rootFolder;
            }
            set
            {
                _rootFolder = Path.GetFullPath(value);
                Directory.CreateDirectory(_rootFolder);
            }
        }

        /// <summary>
        /// The package the host plays; the launcher sets it.
        /// </summary>
        public static string PackageNameValue { get; set; } = "app";

        /// <summary>
        /// Raised for every broadcast the app sends.
        /// </summary>
        public static event Action<Intent> BroadcastSent;

        internal static BroadcastHost Broadcasts { get; } = new BroadcastHost();

        public static ComponentHost Components { get; } = new ComponentHost();

        public static Context Context
        {
            get
            {
                lock (SyncKey)
                {
                    if (_context == null)
                    {
                        _context = new Application();
                    }

                    return _context;
                }
            }
        }

        public virtual void OnCreate()
        {
        }

        internal static void RaiseBroadcastSent(Intent intent)
        {
            BroadcastSent?.Invoke(intent);
        }

        private static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();

        internal static Java.Lang.Object GetSystemServiceObject(string name)
        {
            lock (SystemServices)
            {
                Java.Lang.Object service;
                if (!SystemServices.TryGetValue(name, out service))
                {
                    switch (name)
                    {
                        case ConnectivityService:
                            service = new Android.Net.ConnectivityManager();
                            break;
                        case NotificationService:
                            service = new NotificationManager();
                            break;
                        case PowerService:
                            service = new PowerManager();
                            break;
                        case WifiService:
                            service = new Android.Net.Wifi.WifiManager();
                            break;
                        case InputMethodService:
                            service = new Android.Views.InputMethods.InputMethodManager();
                            break;
                        case LocationService:
                            service = new Android.Locations.LocationManager();
                            break;
                        // Only these six names give a service here; for any other name this stub
                        // answers null, whereas Android also serves many more system services.
                        default:
                            return null;
                    }

                    SystemServices.Add(name, service);
                }

                return service;
            }
        }
    }

    /// <summary>
    /// Delivers broadcasts on the main looper: to receivers registered for the action and, when the
    /// intent names a package or component, to a new instance of each declared receiver whose
    /// [IntentFilter] has the action.
    /// </summary>
    internal class BroadcastHost
    {
        private readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> _receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        internal void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        internal void Unregister(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                // A receiver that was never registered is silently ignored here, whereas Android
                // throws IllegalArgumentException for it.
                _receivers.RemoveAll(x => ReferenceEquals(x.Key, receiver));
            }
        }

        internal void Send(Context sender, Intent intent)
        {
            var copy = new Intent(intent);
            Application.RaiseBroadcastSent(copy);

            List<BroadcastReceiver> targets;
            lock (_receivers)
            {
                // Registered receivers get the broadcast by action even when the intent names a
                // component; on Android an intent with a component reaches only that component.
                targets = _receivers.Where(x => x.Value.HasAction(copy.Action)).Select(x => x.Key).Distinct().ToList();
            }

            if (copy.Package != null || copy.Component != null)
            {
                foreach (Type type in Application.Components.FindTypes(typeof(BroadcastReceiver)))
                {
                    if (Application.Components.Matches(type, copy, type.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name))
                    {
                        targets.Add((BroadcastReceiver)Activator.CreateInstance(type, true));
                    }
                }
            }

            foreach (BroadcastReceiver receiver in targets)
            {
                Looper.MainLooper.Post(() => receiver.OnReceive(Application.Context, new Intent(copy)));
            }
        }
    }

    /// <summary>
    /// Finds the app's components in the loaded assemblies and the folders given to it, and runs
    /// their life cycle as Android's activity manager does.
    /// </summary>
    public class ComponentHost
    {
        private readonly List<string> _folders = new List<string>();
        private readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        private readonly List<Activity> _activities = new List<Activity>();
        private int _startId;
        private List<Type> _types;

        /// <summary>
        /// Raised when the last running service or activity has stopped.
        /// </summary>
        public event Action AllStopped;

        public bool IsAnyRunning
        {
            get
            {
                lock (_services)
                {
                    return _services.Count > 0 || _activities.Count > 0;
                }
            }
        }

        public void AddAssemblyFolder(string folder)
        {
            if (_folders.Count == 0)
            {
                // Native libraries an app folder brings (e.g. SQLite) are found under its runtimes folder.
                System.Runtime.Loader.AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => _folders
                    .Select(x => Path.Combine(x, "runtimes", System.Runtime.InteropServices.RuntimeInformation.RuntimeIdentifier, "native", "lib" + name + ".so"))
                    .Where(File.Exists).Select(System.Runtime.InteropServices.NativeLibrary.Load).FirstOrDefault();
            }

            _folders.Add(Path.GetFullPath(folder));
            _types = null;
        }

        public IEnumerable<Type> FindTypes(Type baseType)
        {
            if (_types == null)
            {
                var folders = new List<string>(_folders) { AppContext.BaseDirectory };
                foreach (string file in folders.Where(Directory.Exists).SelectMany(x => Directory.GetFiles(x, "*.dll")))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (AppDomain.CurrentDomain.GetAssemblies().Any(x => x.GetName().Name == name))
                    {
                        continue;
                    }

                    try
                    {
                        Assembly.LoadFrom(file);
                    }
                    catch (BadImageFormatException)
                    {
                    }
                    catch (FileLoadException)
                    {
                    }
                }

                _types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes).ToList();
            }

            return _types.Where(x => baseType.IsAssignableFrom(x) && !x.IsAbstract);
        }

        /// <summary>
        /// A component matches by its class name or declared Name, or, when the intent names no
        /// component, by an action in its [IntentFilter].
        /// </summary>
        internal bool Matches(Type type, Intent intent, string declaredName)
        {
            if (intent.Component != null)
            {
                return intent.Component.ClassName == type.FullName || intent.Component.ClassName == declaredName;
            }

            // Only the action is compared; Android's filter matching also checks categories and
            // data, which this stub ignores.
            return intent.Action != null && type.GetCustomAttributes<IntentFilterAttribute>().Any(x => x.Actions.Contains(intent.Action));
        }

        public Type FindService(string name)
        {
            return FindTypes(typeof(Service)).FirstOrDefault(x => x.GetCustomAttribute<ServiceAttribute>()?.Name == name || x.FullName == name);
        }

        public Type FindActivity(string name)
        {
            return FindTypes(typeof(Activity)).FirstOrDefault(x => x.GetCustomAttribute<ActivityAttribute>()?.Name == name || x.FullName == name);
        }

        public ComponentName StartService(Intent intent)
        {
            Type type = FindTypes(typeof(Service)).FirstOrDefault(x => Matches(x, intent, x.GetCustomAttribute<ServiceAttribute>()?.Name));
            if (type == null)
            {
                return null;
            }

            return StartService(type, intent);
        }

        public ComponentName StartService(Type type, Intent intent)
        {
            Service service;
            bool created = false;
            lock (_services)
            {
                if (!_services.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type, true);
                    _services.Add(type, service);
                    created = true;
                }
            }

            // Service callbacks run on the main thread, whose context the awaits in them keep.
            var previous = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(Looper.MainLooper.SynchronizationContext);
            // Unlike Android, where StartService returns at once and OnCreate and OnStartCommand
            // follow later on the main thread, here both run on the calling thread before it
            // returns.
            if (created)
            {
                service.OnCreate();
            }

            // The flags are always 0 and the returned StartCommandResult is ignored, so sticky or
            // redelivery restarts never happen here.
            service.OnStartCommand(intent, 0, System.Threading.Interlocked.Increment(ref _startId));
            System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            return new ComponentName(Application.PackageNameValue, type.FullName);
        }

        public bool StopService(Intent intent)
        {
            Service service;
            lock (_services)
            {
                service = _services.Values.FirstOrDefault(x => Matches(x.GetType(), intent, x.GetType().GetCustomAttribute<ServiceAttribute>()?.Name));
            }

            if (service == null)
            {
                return false;
            }

            Stop(service);
            return true;
        }

        public void StartActivity(Intent intent)
        {
            Type type = FindTypes(typeof(Activity)).FirstOrDefault(x => Matches(x, intent, x.GetCustomAttribute<ActivityAttribute>()?.Name));
            // An intent that no activity matches is silently dropped here, where Android throws
            // ActivityNotFoundException.
            if (type != null)
            {
                StartActivity(type, intent);
            }
        }

        public Activity StartActivity(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            lock (_services)
            {
                _activities.Add(activity);
            }

            // Creation, start and resume run synchronously before StartActivity returns, unlike
            // Android's later main-thread callbacks.
            activity.PerformCreate(null);
            activity.PerformResume();
            return activity;
        }

        internal void Stop(Service service)
        {
            lock (_services)
            {
                if (!_services.Remove(service.GetType()))
                {
                    return;
                }
            }

            service.OnDestroy();
            RaiseIfAllStopped();
        }

        internal void Finish(Activity activity)
        {
            lock (_services)
            {
                if (!_activities.Remove(activity))
                {
                    return;
                }
            }

            activity.PerformPause();
            activity.PerformDestroy();
            RaiseIfAllStopped();
        }

        /// <summary>
        /// Destroys every running service and activity, as when the process is ended.
        /// </summary>
        public void StopAll()
        {
            List<Service> services;
            List<Activity> activities;
            lock (_services)
            {
                services = _services.Values.ToList();
                activities = _activities.ToList();
            }

            activities.ForEach(Finish);
            services.ForEach(Stop);
        }

        private void RaiseIfAllStopped()
        {
            if (!IsAnyRunning)
            {
                AllStopped?.Invoke();
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(x => x != null);
            }
        }
    }

    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    public enum TrimMemory
    {
        Complete = 80,
        Moderate = 60,
        Background = 40,
        UiHidden = 20,
        RunningCritical = 15,
        RunningLow = 10,
        RunningModerate = 5,
    }

    public enum StopForegroundFlags
    {
        Remove = 1,
        Detach = 2,
    }

    public abstract class Service : ContextWrapper
    {
        public Application Application
        {
            get { return (Application)Application.Context; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            OnStart(intent, startId);
            return StartCommandResult.Sticky;
        }

        public virtual void OnStart(Intent intent, int startId)
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent)
        {
            return false;
        }

        public virtual void OnRebind(Intent intent)
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        /// <summary>
        /// Notifications are not shown on the host.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
        }

        /// <summary>
        /// Like the overload above, this does not make the service a foreground service as Android
        /// does.
        /// </summary>
        public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType)
        {
        }

        /// <summary>
        /// Does nothing here; Android takes the service out of the foreground state and may remove
        /// its notification.
        /// </summary>
        public void StopForeground(bool removeNotification)
        {
        }

        public void StopForeground(StopForegroundFlags flags)
        {
        }

        public void StopSelf()
        {
            Application.Components.Stop(this);
        }

        /// <summary>
        /// Stops the service whatever startId is; Android stops it only when startId is the most
        /// recent start ID.
        /// </summary>
        public void StopSelf(int startId)
        {
            Application.Components.Stop(this);
        }

        /// <summary>
        /// Always stops the service and returns true; Android stops it and returns true only when
        /// startId is the latest start ID, otherwise it returns false.
        /// </summary>
        public bool StopSelfResult(int startId)
        {
            Application.Components.Stop(this);
            return true;
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    /// <summary>The host has no screen: hiding the action bar only records it.</summary>
    public class ActionBar : Java.Lang.Object
    {
        public bool IsShowing { get; private set; } = true;

        public void Hide()
        {
            IsShowing = false;
        }
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        public Application Application
        {
            get { return (Application)Application.Context; }
        }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public Android.Views.WindowManager WindowManager { get; } = new Android.Views.WindowManager();

        public ActionBar ActionBar { get; } = new ActionBar();

        public Android.Views.View ContentView { get; private set; }

        public bool IsFinishing { get; private set; }

        public void SetContentView(Android.Views.View view)
        {
            ContentView = view;
        }

        public Result ResultCode { get; private set; }

        public Intent ResultData { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// Unlike Android, which calls OnPause, OnStop and OnDestroy later, this stub runs them
        /// through Components.Finish before Finish returns.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
            Application.Components.Finish(this);
        }

        /// <summary>
        /// Always posts to the main looper; Android runs the action at once when it is called on
        /// the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            Looper.MainLooper.Post(action);
        }

        /// <summary>
        /// The requestCode is ignored and no result ever reaches OnActivityResult, unlike Android,
        /// which delivers the started activity's SetResult values there.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            StartActivity(intent);
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            OnStart();
        }

        internal void PerformResume()
        {
            OnResume();
        }

        internal void PerformPause()
        {
            OnPause();
            OnStop();
        }

        internal void PerformDestroy()
        {
            OnDestroy();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }

        public bool Exported { get; set; }

        public bool Enabled { get; set; }

        public string Label { get; set; }

        public string Process { get; set; }

        public string Permission { get; set; }

        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public bool Exported { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }

        public Android.Views.SoftInput WindowSoftInputMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }

        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataMimeType { get; set; }

        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Resource { get; set; }

        public string Value { get; set; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
        Immutable = 67108864,
        Mutable = 33554432,
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; private set; }

        /// <summary>
        /// The request code and flags are ignored and each call wraps a new object; Android may
        /// return the existing PendingIntent for an equal intent, or null with NoCreate.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public NotificationImportance Importance { get; private set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Notifications are built but not shown on the host.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public string ContentTitle { get; private set; }

        public string ContentText { get; private set; }

        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }

            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// The channel id is dropped here, so the built notification keeps none.
            /// </summary>
            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            /// <summary>
            /// This and the setters below ignore their argument; only the title and text are kept,
            /// unlike Android, which stores all of them in the notification.
            /// </summary>
            public Builder SetStyle(Style style)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                return this;
            }

            public Builder SetPriority(int priority)
            {
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }

    /// <summary>
    /// A no-op: the host has no notification shade.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
        }

        public void Cancel(int id)
        {
        }

        public void CancelAll()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }
}
