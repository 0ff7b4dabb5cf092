/*
 * A disposable Bluetooth device that writes byte arrays asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IBluetoothDevice : IDisposable
    {
        Task WriteAsync(byte[] bytes);
    }
}
