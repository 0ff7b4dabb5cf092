/*
 * Sends spreadsheet output to a printer over the configured Bluetooth device. The constructor
 * picks an ESC or ZPL converter from the config's printer language. PrintAsync runs that converter
 * and writes its bytes, and Dispose releases the device held by the config.
 */
namespace ExcelToIntermecPrintEngine.Core.Print
{
    using System;
    using System.Threading.Tasks;
    using CoreObjects;
    using CoreObjects.Enums;
    using CoreObjects.Interfaces;
    using Intermec;
    using ZPL;

    public class XlsPrinter : IDisposable
    {
        private readonly IXlsConverter _parser;
        private readonly Config _config;

        public XlsPrinter(Config config)
        {
            _config = config;
            switch (config.PrinterLanguage)
            {
                case OutputLanguage.Esc:
                    // The config must be the matching subtype (IntermecConfig here, ZplConfig
                    // below), or the cast throws InvalidCastException.
                    _parser = new XlsToEscConverter((IntermecConfig)config);
                    break;
                case OutputLanguage.Zpl:
                    _parser = new XlsToZplConverter((ZplConfig)config);
                    break;
            }
        }

        public async Task PrintAsync()
        {
            // Parse runs on every call, so each print rebuilds the full byte stream.
            await _config.BluetoothDevice.WriteAsync(_parser.Parse());
        }

        public async Task PrintAsync(byte[] bytes)
        {
            await _config.BluetoothDevice.WriteAsync(bytes);
        }

        public void Dispose()
        {
            _config.BluetoothDevice.Dispose();
        }
    }
}
