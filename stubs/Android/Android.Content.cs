// Stand-in for Android.Content: contexts with their folders under the host's root folder, content queries (the calendar provider), intents, broadcasts delivered to registered receivers, shared preferences kept in one file per name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        NoHistory = 1073741824,
        SingleTop = 536870912,
        NewTask = 268435456,
        ClearTop = 67108864,
        ResetTaskIfNeeded = 2097152,
        ClearTask = 32768,
    }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string WifiService = "wifi";

        public virtual Context ApplicationContext
        {
            get { return Application.Context; }
        }

        public virtual string PackageName
        {
            get { return Application.PackageNameValue; }
        }

        public virtual Android.Content.PM.PackageManager PackageManager
        {
            get { return new Android.Content.PM.PackageManager(); }
        }

        public virtual Android.Content.Res.Resources Resources
        {
            get { return new Android.Content.Res.Resources(); }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return new ContentResolver(); }
        }

        public virtual Java.IO.File FilesDir
        {
            get { return HostFolder("files"); }
        }

        public virtual Java.IO.File CacheDir
        {
            get { return HostFolder("cache"); }
        }

        public virtual Java.IO.File ExternalCacheDir
        {
            get { return HostFolder(Path.Combine("external", "cache")); }
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return HostFolder(type == null ? Path.Combine("external", "files") : Path.Combine("external", "files", type));
        }

        /// <summary>
        /// The mode is ignored in this stub. Android throws a security exception for world-readable
        /// or world-writeable modes on newer versions.
        /// </summary>
        public virtual Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            return HostFolder("app_" + name);
        }

        /// <summary>
        /// The mode is ignored in this stub, so any mode gives the same shared instance. Android
        /// throws a security exception for world-readable or world-writeable modes on newer
        /// versions.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Get(name);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return Application.GetSystemServiceObject(name);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Application.Broadcasts.Register(receiver, filter);
            // Always null in this stub, since it keeps no sticky broadcasts. On Android,
            // registering gives the current sticky intent that matches the filter, if there is
            // one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Application.Broadcasts.Unregister(receiver);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Application.Broadcasts.Send(this, intent);
        }

        public virtual ComponentName StartService(Intent intent)
        {
            return Application.Components.StartService(intent);
        }

        /// <summary>
        /// This stub handles it the same as StartService. Android expects the started service to
        /// call StartForeground within a time limit, or it stops the app.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent intent)
        {
            return Application.Components.StartService(intent);
        }

        public virtual bool StopService(Intent intent)
        {
            return Application.Components.StopService(intent);
        }

        public virtual void StartActivity(Intent intent)
        {
            Application.Components.StartActivity(intent);
        }

        private static Java.IO.File HostFolder(string relativePath)
        {
            string path = Path.Combine(Application.RootFolder, relativePath);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        /// <summary>
        /// The base context is ignored in this stub. On Android, a wrapper hands every call on to
        /// its base context, but here each call uses the stub's own host-backed behaviour.
        /// </summary>
        public ContextWrapper(Context baseContext)
        {
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// The URI's path is opened as a host file, whatever the scheme. Android resolves content
        /// URIs through their provider and throws a file-not-found exception when nothing can be
        /// opened.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(uri.Path);
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            return File.Create(uri.Path);
        }

        /// <summary>
        /// The host has one content provider, the calendar provider (authority com.android.calendar);
        /// as on a device, a URI of no provider gives null.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return new System.Uri(uri.ToString()).Host == Android.Provider.CalendarContract.Authority
                ? Android.Provider.CalendarProvider.Query(uri, projection, selection, selectionArgs)
                : null;
        }
    }

    public class ContentUris : Java.Lang.Object
    {
        public static Android.Net.Uri.Builder AppendId(Android.Net.Uri.Builder builder, long id)
        {
            return builder.AppendEncodedPath(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(Context context, Type type)
            : this(context.PackageName, type.FullName)
        {
        }

        public string PackageName { get; private set; }

        public string ClassName { get; private set; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";

        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Package = other.Package;
            Component = other.Component;
            Flags = other.Flags;
            Data = other.Data;
            Type = other.Type;
            if (other._extras != null)
            {
                _extras = new Bundle(other._extras);
            }
        }

        public Intent(Context context, Type type)
        {
            Component = new ComponentName(context?.PackageName, type.FullName);
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public string Package { get; private set; }

        public ComponentName Component { get; private set; }

        public ActivityFlags Flags { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        /// <summary>
        /// Null while no extra was put, as on Android.
        /// </summary>
        public Bundle Extras
        {
            get { return _extras == null ? null : new Bundle(_extras); }
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        /// <summary>
        /// The data URI is kept in this stub. On Android, setting the type alone clears any data
        /// set before.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public bool HasExtra(string name)
        {
            return _extras != null && _extras.ContainsKey(name);
        }

        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, int value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, long value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, bool value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, double value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, float value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, string[] value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, Bundle value)
        {
            return Put(name, value);
        }

        public Intent PutExtras(Bundle extras)
        {
            foreach (string key in extras.KeySet())
            {
                Put(key, extras.Get(key));
            }

            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras?.GetString(name);
        }

        public string[] GetStringArrayExtra(string name)
        {
            return _extras?.Get(name) as string[];
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);
        }

        public long GetLongExtra(string name, long defaultValue)
        {
            return _extras == null ? defaultValue : _extras.GetLong(name, defaultValue);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);
        }

        public double GetDoubleExtra(string name, double defaultValue)
        {
            return _extras == null ? defaultValue : _extras.GetDouble(name, defaultValue);
        }

        public Bundle GetBundleExtra(string name)
        {
            return _extras?.Get(name) as Bundle;
        }

        public void RemoveExtra(string name)
        {
            _extras?.Remove(name);
        }

        private Intent Put(string name, object value)
        {
            if (_extras == null)
            {
                _extras = new Bundle();
            }

            _extras.PutObject(name, value);
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return _actions.Contains(action);
        }

        public int CountActions()
        {
            return _actions.Count;
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Label { get; set; }

        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities)
        {
            Authorities = authorities;
        }

        public string[] Authorities { get; private set; }

        public string Name { get; set; }

        public bool Exported { get; set; }

        public bool GrantUriPermissions { get; set; }
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    public interface ISharedPreferences : IDisposable
    {
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        ISharedPreferencesEditor Edit();

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        bool GetBoolean(string key, bool defValue);

        float GetFloat(string key, float defValue);

        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
    }

    /// <summary>
    /// One XML file per name under shared_prefs in the root folder, shared by every caller of the
    /// same name in this process.
    /// </summary>
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Instances = new Dictionary<string, SharedPreferences>();

        private readonly string _filePath;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly object _syncKey = new object();

        private SharedPreferences(string filePath)
        {
            _filePath = filePath;
            if (File.Exists(filePath))
            {
                foreach (XElement element in XDocument.Load(filePath).Root.Elements())
                {
                    string key = (string)element.Attribute("name");
                    string value = (string)element.Attribute("value");
                    switch (element.Name.LocalName)
                    {
                        case "string":
                            _values[key] = element.Value;
                            break;
                        case "int":
                            _values[key] = int.Parse(value);
                            break;
                        case "long":
                            _values[key] = long.Parse(value);
                            break;
                        case "boolean":
                            _values[key] = bool.Parse(value);
                            break;
                        case "float":
                            _values[key] = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "set":
                            _values[key] = element.Elements().Select(x => x.Value).ToList();
                            break;
                    }
                }
            }
        }

        internal static SharedPreferences Get(string name)
        {
            string folder = Path.Combine(Application.RootFolder, "shared_prefs");
            Directory.CreateDirectory(folder);
            string filePath = Path.Combine(folder, name + ".xml");
            lock (Instances)
            {
                SharedPreferences result;
                if (!Instances.TryGetValue(filePath, out result))
                {
                    result = new SharedPreferences(filePath);
                    Instances.Add(filePath, result);
                }

                return result;
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (_syncKey)
                {
                    return new Dictionary<string, object>(_values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_syncKey)
            {
                return _values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public string GetString(string key, string defValue)
        {
            return Get(key, defValue);
        }

        public int GetInt(string key, int defValue)
        {
            return Get(key, defValue);
        }

        public long GetLong(string key, long defValue)
        {
            return Get(key, defValue);
        }

        public bool GetBoolean(string key, bool defValue)
        {
            return Get(key, defValue);
        }

        public float GetFloat(string key, float defValue)
        {
            return Get(key, defValue);
        }

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            return Get(key, defValues);
        }

        private T Get<T>(string key, T defValue)
        {
            lock (_syncKey)
            {
                object value;
                return _values.TryGetValue(key, out value) ? (T)value : defValue;
            }
        }

        private void Save(Dictionary<string, object> changes, List<string> removals, bool clear)
        {
            lock (_syncKey)
            {
                if (clear)
                {
                    _values.Clear();
                }

                foreach (string key in removals)
                {
                    _values.Remove(key);
                }

                foreach (var change in changes)
                {
                    _values[change.Key] = change.Value;
                }

                var root = new XElement("map");
                foreach (var item in _values)
                {
                    if (item.Value is string)
                    {
                        root.Add(new XElement("string", new XAttribute("name", item.Key), item.Value));
                    }
                    else if (item.Value is ICollection<string>)
                    {
                        root.Add(new XElement("set", new XAttribute("name", item.Key), ((ICollection<string>)item.Value).Select(x => new XElement("string", x))));
                    }
                    else
                    {
                        string typeName = item.Value is int ? "int" : item.Value is long ? "long" : item.Value is bool ? "boolean" : "float";
                        root.Add(new XElement(typeName, new XAttribute("name", item.Key),
                            new XAttribute("value", Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant())));
                    }
                }

                new XDocument(root).Save(_filePath);
            }
        }

        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private readonly List<string> _removals = new List<string>();
            private bool _clear;

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                if (value == null)
                {
                    return Remove(key);
                }

                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutLong(string key, long value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutFloat(string key, float value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values)
            {
                // The values are stored as a list, so duplicates in the given collection are kept
                // and saved as separate elements. Android stores a set, where duplicates collapse.
                _changes[key] = values.ToList();
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Remove(key);
                _removals.Add(key);
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            /// <summary>
            /// Always true in this stub, and the file is written at once. A failed write throws
            /// here, where Android gives false. The editor keeps its pending changes and clear flag
            /// after committing, so committing the same editor again applies them again. Android
            /// empties the editor on commit.
            /// </summary>
            public bool Commit()
            {
                _owner.Save(_changes, _removals, _clear);
                return true;
            }

            /// <summary>
            /// Writes the file at once on the calling thread. Android applies the changes in memory
            /// and writes to disk in the background.
            /// </summary>
            public void Apply()
            {
                _owner.Save(_changes, _removals, _clear);
            }
        }
    }
}
