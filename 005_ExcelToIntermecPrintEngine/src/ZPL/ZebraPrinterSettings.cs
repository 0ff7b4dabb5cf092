/*
 * Copies the code page, character set and characters per dot line from the given settings,
 * defaulting to the UTF-8 code page and zeros when settings is null. The font character is always
 * '-' whatever the settings hold.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.ZPL
{
    public class ZebraPrinterSettings : IPrinterSettings
    {
        public ZebraPrinterSettings(XlsPrinterSettings settings)
        {
            FontChar = '-';
            EncodingCodepage = settings?.EncodingCodepage ?? Portable.Text.Encoding.UTF8.CodePage;
            CharacterSet = settings?.CharacterSet ?? 0;
            CharsPerDotLine = settings?.CharsPerDotLine ?? 0;
        }

        public int EncodingCodepage { get; }
        public char FontChar { get; }
        public int CharacterSet { get; }
        public int CharsPerDotLine { get; }
    }
}
