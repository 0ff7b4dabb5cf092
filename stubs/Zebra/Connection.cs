// Stand-in for the Zebra SDK's printer connection (a device): sends the bytes to the sink named by the
// ZEBRA_PRINTER_SINK setting, either a file path (appended to) or "tcp:PORT" on 127.0.0.1; without it,
// a Bluetooth printer's bytes are appended to zebra/<address>.prn under the current folder.
using System;
using System.IO;
using System.Net.Sockets;

namespace Zebra.Sdk.Comm
{
    public abstract class Connection
    {
        private Stream _stream;
        private TcpClient _client;

        public void Open()
        {
            var sink = Environment.GetEnvironmentVariable("ZEBRA_PRINTER_SINK");
            if (string.IsNullOrEmpty(sink))
            {
                sink = DefaultSink;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sink)));
            }
            try
            {
                if (sink.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
                {
                    _client = new TcpClient("127.0.0.1", int.Parse(sink.Substring(4)));
                    _stream = _client.GetStream();
                }
                else
                {
                    _stream = new FileStream(sink, FileMode.Append, FileAccess.Write);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is UnauthorizedAccessException)
            {
                throw new ConnectionException(e.Message);
            }
        }

        protected abstract string DefaultSink { get; }

        public void Write(byte[] data)
        {
            if (_stream == null)
            {
                throw new ConnectionException("The connection is not open.");
            }
            _stream.Write(data, 0, data.Length);
            _stream.Flush();
        }

        public void Close()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
        }
    }

    public class BluetoothConnection : Connection
    {
        public BluetoothConnection(string macAddress)
        {
            MACAddress = macAddress;
        }

        public string MACAddress { get; }

        /// <summary>
        /// Here the MAC address only names the default file; the Zebra SDK's BluetoothConnection
        /// opens a Bluetooth link to the printer at that address.
        /// </summary>
        protected override string DefaultSink => Path.Combine("zebra", MACAddress.Replace(":", string.Empty) + ".prn");
    }

    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message)
        {
        }
    }
}
