// Stand-in for Android.OS: bundles, the build version the host reports, the main looper, and wake locks that do nothing.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // This is a fixed value, so any check on SdkInt always takes the API 34 branch,
                // whatever the host is.
                get { return BuildVersionCodes.UpsideDownCake; }
            }

            public static string Release
            {
                get { return "14"; }
            }
        }

        public static string Manufacturer
        {
            get { return "host"; }
        }

        public static string Model
        {
            get { return Environment.MachineName; }
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values;

        public Bundle()
        {
            _values = new Dictionary<string, object>();
        }

        public Bundle(Bundle other)
        {
            _values = new Dictionary<string, object>(other._values);
        }

        public int Size()
        {
            return _values.Count;
        }

        public bool IsEmpty
        {
            get { return _values.Count == 0; }
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(_values.Keys);
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            _values.Remove(key);
        }

        public void Clear()
        {
            _values.Clear();
        }

        public object Get(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        public string GetString(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value as string : null;
        }

        public string GetString(string key, string defaultValue)
        {
            return GetString(key) ?? defaultValue;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return GetValue(key, defaultValue);
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            return GetValue(key, defaultValue);
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            return GetValue(key, defaultValue);
        }

        public double GetDouble(string key, double defaultValue = 0)
        {
            return GetValue(key, defaultValue);
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            return GetValue(key, defaultValue);
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            _values[key] = value;
        }

        public void PutLong(string key, long value)
        {
            _values[key] = value;
        }

        public void PutBoolean(string key, bool value)
        {
            _values[key] = value;
        }

        public void PutDouble(string key, double value)
        {
            _values[key] = value;
        }

        public void PutFloat(string key, float value)
        {
            _values[key] = value;
        }

        internal void PutObject(string key, object value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// As on Android, a value of another type gives the default.
        /// </summary>
        private T GetValue<T>(string key, T defaultValue)
        {
            object value;
            return _values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>
    /// The host's main thread is not a UI thread; posted work runs on the thread pool, one item
    /// after another.
    /// </summary>
    public class Looper : Java.Lang.Object
    {
        private static readonly Looper Main = new Looper();
        private readonly object _syncKey = new object();
        private System.Threading.Tasks.Task _last = System.Threading.Tasks.Task.CompletedTask;

        public static Looper MainLooper
        {
            get { return Main; }
        }

        public static Looper MyLooper()
        {
            // Android returns null on a thread that has no looper. Here every thread gets the main
            // looper, so the parameterless Handler always posts to it.
            return Main;
        }

        /// <summary>
        /// The main thread's SynchronizationContext: awaits started on it go on through Post.
        /// </summary>
        internal SynchronizationContext SynchronizationContext => new LooperSynchronizationContext(this);

        internal void Post(Action action)
        {
            lock (_syncKey)
            {
                _last = _last.ContinueWith(t =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        // On a device this ends the app; the host logs it and goes on.
                        Android.Util.Log.Error("AndroidRuntime", ex.ToString());
                    }
                });
            }
        }
    }

    internal class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper _looper;

        internal LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _looper.Post(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return new LooperSynchronizationContext(_looper);
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler()
            : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(t => _looper.Post(action));
            return true;
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        Full = 26,
    }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock();
        }

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            // Always true here, for any package name.
            return true;
        }

        /// <summary>
        /// A no-op: the host does not sleep.
        /// </summary>
        public class WakeLock : Java.Lang.Object
        {
            private int _count;

            public bool IsHeld
            {
                get { return _count > 0; }
            }

            public void Acquire()
            {
                Interlocked.Increment(ref _count);
            }

            /// <summary>
            /// The timeout is ignored: Android releases the lock once the timeout passes, while
            /// here it stays counted until Release is called.
            /// </summary>
            public void Acquire(long timeout)
            {
                Interlocked.Increment(ref _count);
            }

            /// <summary>
            /// Android throws when a lock that is not held is released. Here the count just goes
            /// below zero, and later Acquire calls must bring it back above zero before IsHeld
            /// turns true.
            /// </summary>
            public void Release()
            {
                Interlocked.Decrement(ref _count);
            }
        }
    }
}
