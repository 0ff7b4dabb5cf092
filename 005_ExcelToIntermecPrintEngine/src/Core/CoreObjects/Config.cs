/*
 * Bundles the services and settings that one print run needs: the source file, date, cell
 * formatting, bitmap and font helpers, spreadsheet metrics, printer settings and specification,
 * the Bluetooth device, the culture and the target printer language. Concrete subclasses supply
 * them through the protected constructor. Consumers such as RowParser read them from here instead
 * of taking each dependency separately. Each member is assigned in the constructor, and only
 * ExcelMetrics and PrinterSpecs can be replaced afterwards through public setters.
 */
using System;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public abstract class Config
    {
        protected Config(
            IFormatProvider culture,
            IPrintingFile printingFile,
            IDateProvider dateProvider,
            IBluetoothDevice bluetoothDevice,
            ICellValueFormatter cellFormatter,
            IBitmapFactory bitmapFactory,
            IExcelMetrics excelMetrics,
            IPrinterSettings printerSettings,
            IFontMapper fontMapper,
            IPrinterSpecification printerSpecs,
            OutputLanguage printerLanguage)
        {
            PrintingFile = printingFile;
            DateProvider = dateProvider;
            BluetoothDevice = bluetoothDevice;
            CellFormatter = cellFormatter;
            BitmapFactory = bitmapFactory;
            ExcelMetrics = excelMetrics;
            PrinterSettings = printerSettings;
            FontMapper = fontMapper;
            PrinterSpecs = printerSpecs;
            Culture = culture;
            PrinterLanguage = printerLanguage;
        }

        public IPrintingFile PrintingFile { get; private set; }

        public IDateProvider DateProvider { get; private set; }

        public IBluetoothDevice BluetoothDevice { get; private set; }

        public ICellValueFormatter CellFormatter { get; private set; }

        public IBitmapFactory BitmapFactory { get; private set; }

        public IExcelMetrics ExcelMetrics { get; set; }

        public IPrinterSettings PrinterSettings { get; }

        public IFontMapper FontMapper { get; }

        public IPrinterSpecification PrinterSpecs { get; set; }

        public IFormatProvider Culture { get; private set; }

        public OutputLanguage PrinterLanguage { get; private set; }
    }
}
