/*
 * Builds the shared Config for escape-command output: the matching cell value formatter and font
 * mapper, fixed printer specification values and OutputLanguage.Esc. The formatter reads its font
 * character from the same printer settings passed to the base.
 */
using System;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.Intermec
{
    public class IntermecConfig : Config
    {
        public IntermecConfig(IFormatProvider culture, IPrintingFile printingFile, IDateProvider dateProvider, IBluetoothDevice device, IBitmapFactory bitmapFactory, IExcelMetrics excelMetrics, IPrinterSettings printerSettings) : base(culture, printingFile, dateProvider, device, new IntermecCellValueFormatter(printerSettings), bitmapFactory, excelMetrics, printerSettings, new IntermecFontMapper(), new PrinterSpecs(104, 203, 8), OutputLanguage.Esc)
        {
        }
    }
}
