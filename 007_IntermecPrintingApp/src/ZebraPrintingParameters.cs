/*
 * Bundles what a print job needs: the intent's parameters, the workbook to print and the printer
 * settings, held in settable properties.
 */
using FlexCel.XlsAdapter;
using IntermecPrintingApp.Utils;

namespace IntermecPrintingApp
{
    class ZebraPrintingParameters
    {
        public IntentParameters IntentParameters { get; set; }
        public XlsFile FileForPrinting { get; set; }
        public ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces.IPrinterSettings PrinterSettings { get; set; }
    }
}
