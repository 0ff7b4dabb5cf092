// Stand-in for Xamarin.Essentials' Platform, MainThread, DeviceInfo and DeviceDisplay on the Android host.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext
        {
            get { return Application.Context; }
        }

        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            // Only records the activity, which stays whatever the last Init call passed;
            // Xamarin.Essentials' Init also registers activity lifecycle callbacks that track
            // later activities.
            CurrentActivity = activity;
        }

        public static void Init(Application application)
        {
        }

        /// <summary>
        /// Empty here, where Xamarin.Essentials completes its pending permission requests with the
        /// results.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    /// <summary>
    /// The host has no UI thread: "main thread" work runs at once on the caller's thread.
    /// </summary>
    public static class MainThread
    {
        public static bool IsMainThread
        {
            // Always true, unlike Xamarin.Essentials, which compares the caller's looper with the
            // main looper.
            get { return true; }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            return Task.FromResult(func());
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return funcTask();
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return funcTask();
        }
    }


    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other)
        {
            return _name == other._name;
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceIdiom && Equals((DeviceIdiom)obj);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DeviceIdiom left, DeviceIdiom right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// The host plays a tablet.
    /// </summary>
    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom
        {
            get { return DeviceIdiom.Tablet; }
        }

        public static string Model
        {
            get { return Build.Model; }
        }

        public static string Manufacturer
        {
            get { return Build.Manufacturer; }
        }

        public static string VersionString
        {
            get { return Build.VERSION.Release; }
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            // Fixed values, where Xamarin.Essentials reads the device's display metrics.
            get { return new DisplayInfo(1920, 1200, 1); }
        }
    }
}
