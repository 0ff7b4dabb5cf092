/*
 * Builds the shared Config for ZPL output, with a ZplFontMapper bound to the given printer
 * specification and no cell value formatter. It then converts the document's page margins from
 * inches to dots, rounding inches times Dpi up, so 0.1 inch at 205 dpi (20.5) becomes 21 dots. The
 * converter uses these margins as the label's top, bottom and side insets.
 */
using System;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.ZPL
{
    public class ZplConfig : Config
    {
        public ZplConfig(IFormatProvider culture, IPrintingFile printingFile, IDateProvider dateProvider, IBluetoothDevice bluetoothDevice, IBitmapFactory bitmapFactory, IExcelMetrics excelMetrics, IPrinterSettings printerSettings, IPrinterSpecification printerSpecs) : base(culture, printingFile, dateProvider, bluetoothDevice, null, bitmapFactory, excelMetrics, printerSettings, new ZplFontMapper(printerSpecs), printerSpecs, OutputLanguage.Zpl)
        {
            TopPrintMarginDots = (int)Math.Ceiling(PrintingFile.DocumentMarginsInInches.Top * PrinterSpecs.Dpi);
            BottomPrintMarginDots = (int)Math.Ceiling(PrintingFile.DocumentMarginsInInches.Bottom * PrinterSpecs.Dpi);
            LeftPrintMarginDots = (int)Math.Ceiling(PrintingFile.DocumentMarginsInInches.Left * PrinterSpecs.Dpi);
            RightPrintMarginDots = (int)Math.Ceiling(PrintingFile.DocumentMarginsInInches.Right * PrinterSpecs.Dpi);
        }

        public int TopPrintMarginDots { get; }
        public int BottomPrintMarginDots { get; }
        public int LeftPrintMarginDots { get; }
        public int RightPrintMarginDots { get; }
    }
}
