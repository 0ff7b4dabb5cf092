// Stand-in for Android.Net and Android.Net.Wifi: connectivity read from the host's network interfaces; wifi locks do nothing.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9,
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type, bool isConnected)
        {
            Type = type;
            IsConnected = isConnected;
        }

        public ConnectivityType Type { get; private set; }

        public bool IsConnected { get; private set; }

        public bool IsConnectedOrConnecting
        {
            // There is no connecting state here, so this is true only once the network counts as
            // connected.
            get { return IsConnected; }
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        /// <summary>
        /// The host's network counts as Wi-Fi (unmetered); null when no interface other than
        /// loopback is up.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                bool isUp = NetworkInterface.GetAllNetworkInterfaces().Any(x => x.OperationalStatus == OperationalStatus.Up
                    && x.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return isUp ? new NetworkInfo(ConnectivityType.Wifi, true) : null;
            }
        }

        public bool IsActiveNetworkMetered
        {
            get { return false; }
        }
    }

    public class Uri : Java.Lang.Object
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string value)
        {
            return new Uri(value);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        public string Scheme
        {
            // Android gives a null scheme for a relative reference. Here any value that is not an
            // absolute URI makes the System.Uri constructor throw UriFormatException, both in this
            // getter and in Path.
            get { return new System.Uri(_value).Scheme; }
        }

        public string Path
        {
            get { return new System.Uri(_value).LocalPath; }
        }

        public Builder BuildUpon()
        {
            return new Builder(_value);
        }

        public override string ToString()
        {
            return _value;
        }

        public sealed class Builder : Java.Lang.Object
        {
            private string _value;

            internal Builder(string value)
            {
                _value = value;
            }

            public Builder AppendEncodedPath(string newSegment)
            {
                _value = _value.TrimEnd('/') + "/" + newSegment;
                return this;
            }

            public Uri Build()
            {
                return new Uri(_value);
            }
        }
    }
}

namespace Android.Net.Wifi
{
    public enum WifiMode
    {
        Full = 1,
        ScanOnly = 2,
        FullHighPerf = 3,
    }

    public class WifiManager : Java.Lang.Object
    {
        public WifiLock CreateWifiLock(WifiMode lockType, string tag)
        {
            return new WifiLock();
        }

        /// <summary>
        /// A no-op: the host's network does not sleep.
        /// </summary>
        public class WifiLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }

            /// <summary>
            /// Android's wifi lock is reference counted by default. This one keeps no count, so one
            /// Release ends any number of Acquire calls.
            /// </summary>
            public void Acquire()
            {
                IsHeld = true;
            }

            public void Release()
            {
                IsHeld = false;
            }
        }
    }
}
