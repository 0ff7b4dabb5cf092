using Android.Bluetooth;
using Android.Runtime;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using DalleZo.AndroidServices.Core;

namespace IntermecPrintingApp.Bluetooth;

/// <summary>
/// Represents a connection to an Intermec PB51 printer. Remember to call Dispose method when finished in order to free resources.
/// </summary>
internal class IntermecBluetoothDevice : IBluetoothDevice
{
    /// <summary>
    /// Serial Port Profile UUID, used for the RFCOMM link to the printer.
    /// </summary>
    private static readonly Java.Util.UUID DeviceUuid =
        Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

    private readonly BluetoothDevice _device;
    private BluetoothSocket _socket;
    private AndroidLogger _logger;

    private const int ChunkSize = 500;

    public IntermecBluetoothDevice(BluetoothDevice device, AndroidLogger logger)
    {
        _device = device;
        _logger = logger;
    }
    
    /// <summary>
    /// The socket is opened lazily on the first write and reused for later writes until Dispose.
    /// </summary>
    public async Task WriteAsync(byte[] bytes)
    {
        if (_socket == null)
        {
            // Uses an insecure RFCOMM socket, so no authenticated pairing is required for the
            // link.
            var socket = _device.CreateInsecureRfcommSocketToServiceRecord(DeviceUuid);
            try
            {
                socket.Connect();
            }
            catch
            {
                try
                {
                    socket.Close();
                }
                catch (Exception e)
                {
                    _logger.LogInfo(e.ToString());
                }
                socket.Dispose();
                throw;
            }
            _socket = socket;
            _logger.LogInfo("Bluetooth socket created and connected");
        }

        var chunks = GetChunkedBytes(bytes, ChunkSize);

        foreach (var chunk in chunks)
        {
            await _socket.OutputStream.WriteAsync(chunk, 0, chunk.Length);
            // Flushes after every chunk so each one leaves before the next is written.
            _socket.OutputStream.Flush();
        }

        return;
    }

    public void Dispose()
    {
        // Close errors are logged and swallowed so disposing never throws; before any write there
        // is nothing to close.
        if (_socket != null)
        {
            try
            {
                _socket.Close();
                _socket.Dispose();
                _logger.LogInfo("Bluetooth socket disposed");

            }
            catch (Exception e)
            {
                _logger.LogInfo(e.ToString());
            }
        }
    }

    /// <summary>
    /// Android bluetooth socket can not send buffer bigger than 1024 bytes at a time. Because of that we should split buffer into smaller chunks and send it step by step.
    /// </summary>
    private IEnumerable<byte[]> GetChunkedBytes(byte[] bytes, int chunkSize)
    {
        // For example 1200 bytes with chunk size 500 give chunks of 500, 500 and 200; an empty
        // buffer gives no chunks and nothing is sent.
        var result = new List<byte[]>();

        for (int i = 0; i < bytes.Length; i += chunkSize)
        {
            var end = Math.Min(i + chunkSize, bytes.Length);

            var chunk = new List<byte>();
            
            for (int j = i; j < end; ++j)
            {
                chunk.Add(bytes[j]);
            }
            
            result.Add(chunk.ToArray());
        }

        return result;
    }
}
