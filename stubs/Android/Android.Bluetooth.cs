// Stand-in for Android.Bluetooth and Java.Util.UUID: a printer's RFCOMM socket writes to a loopback TCP port (setting ANDROID_HOST_BLUETOOTH_PORT) or, without it, appends to bluetooth/<address>.prn under the root folder.
using System;
using System.IO;
using System.Net.Sockets;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        /// <summary>
        /// Always true here, whereas Android reports false while Bluetooth is switched off.
        /// </summary>
        public bool IsEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Any string is taken here; Android throws for an address that is not a valid MAC address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            return new BluetoothDevice(address);
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        /// <summary>
        /// Gives the address here; Android gives the device's friendly name.
        /// </summary>
        public string Name
        {
            get { return Address; }
        }

        /// <summary>
        /// The service UUID is ignored, so every socket goes to the same per-address target.
        /// </summary>
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(Address);
        }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(Address);
        }
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        private readonly string _address;
        private TcpClient _client;

        internal BluetoothSocket(string address)
        {
            _address = address;
        }

        public bool IsConnected
        {
            get { return OutputStream != null; }
        }

        public Stream OutputStream { get; private set; }

        public void Connect()
        {
            string port = Environment.GetEnvironmentVariable("ANDROID_HOST_BLUETOOTH_PORT");
            try
            {
                if (!string.IsNullOrEmpty(port))
                {
                    _client = new TcpClient("127.0.0.1", int.Parse(port));
                    OutputStream = _client.GetStream();
                }
                else
                {
                    string folder = Path.Combine(Android.App.Application.RootFolder, "bluetooth");
                    Directory.CreateDirectory(folder);
                    OutputStream = new FileStream(Path.Combine(folder, _address.Replace(":", string.Empty) + ".prn"), FileMode.Append, FileAccess.Write);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is IOException)
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout", ex);
            }
        }

        public void Close()
        {
            OutputStream?.Dispose();
            OutputStream = null;
            _client?.Dispose();
            _client = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name)
        {
            return new UUID(Guid.Parse(name));
        }

        public static UUID RandomUUID()
        {
            return new UUID(Guid.NewGuid());
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
