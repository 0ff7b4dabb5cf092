/*
 * Drives a Zebra printer through the Zebra SDK over a single Bluetooth connection that the
 * constructor opens and Dispose closes. WriteAsync sends raw bytes as ZPL. It reads the printer's
 * current language setting, switches it to zpl, writes, and then sets the saved value back.
 * GetPrinterSpecification reads resolution, printhead size and sensed media width as SGD settings,
 * and uses a fixed default for any value that cannot be parsed.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;

namespace IntermecPrintingApp.Bluetooth;

public class ZebraBluetoothDevice : IBluetoothDevice
{
    private const string PrinterLanguageSgdCommand = "device.languages";
    private const string ResolutionSgdCommand = "head.resolution.in_dpi";
    private const string PrintheadSizeSgdCommand = "device.printhead.resolution";
    private const string MediaWidthInMmSgdCommand = "media.width_sense.in_mm";
    private const string MediaWidthEnableSgdCommand = "media.width_sense.enable";

    private readonly BluetoothConnection _bluetoothConnection;
    public string MacAddress { get; }

    public ZebraBluetoothDevice(string macAddress)
    {
        MacAddress = macAddress;
        _bluetoothConnection = new BluetoothConnection(MacAddress);
        // The connection opens here, so the printer must be reachable when the object is built.
        // Every later call reuses this one connection.
        _bluetoothConnection.Open();
    }

    public void Dispose()
    {
        _bluetoothConnection.Close();
    }

    public async Task WriteAsync(byte[] bytes)
    {
        // The current language is read before the switch so the same value can be restored after
        // the write.
        var currentPrinterLanguage = GetPrinterLanguage(_bluetoothConnection);
        SetPrinterLanguage("zpl", _bluetoothConnection);
        _bluetoothConnection.Write(bytes);
        SetPrinterLanguage(currentPrinterLanguage, _bluetoothConnection);
        // All SGD and write calls run synchronously, and the method only returns an already
        // finished task.
        await Task.CompletedTask;
    }

    public IPrinterSpecification GetPrinterSpecification()
    {
        // Width sensing is turned on before the media width is read.
        SGD.SET(MediaWidthEnableSgdCommand, "on", _bluetoothConnection);
        var resultResolution = SGD.GET(ResolutionSgdCommand, _bluetoothConnection);
        var resultHeadSize =
            SGD.GET(PrintheadSizeSgdCommand, _bluetoothConnection);
        var resultMediaWidth = SGD.GET(MediaWidthInMmSgdCommand, _bluetoothConnection);


        if (!int.TryParse(resultResolution, out var dpi))
        {
            dpi = 203;
        }

        int headSize;

        try
        {
            // The text is parsed as a double with invariant culture and then truncated, so "8.5"
            // gives 8. Text that does not parse falls back to 8.
            headSize = (int)Convert
                .ToDouble(resultHeadSize, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            headSize = 8;
        }

        int mediaSize;

        try
        {
            mediaSize = (int)Convert
                .ToDouble(resultMediaWidth, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            mediaSize = 72;
        }


        return new PrinterSpecs(mediaSize, dpi, headSize);
    }

    private string GetPrinterLanguage(BluetoothConnection connection)
    {
        return SGD.GET(PrinterLanguageSgdCommand, connection);
    }

    private void SetPrinterLanguage(string language, BluetoothConnection connection)
    {
        SGD.SET(PrinterLanguageSgdCommand, language, connection);
    }
}
