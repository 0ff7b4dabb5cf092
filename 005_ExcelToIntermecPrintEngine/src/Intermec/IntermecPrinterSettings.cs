/*
 * Copies the code page, font character, character set and characters per dot line from the given
 * settings. When settings is null, it falls back to the ASCII code page, font character 'm' and
 * zeros.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.Intermec
{
    public class IntermecPrinterSettings : IPrinterSettings
    {
        public IntermecPrinterSettings(XlsPrinterSettings settings)
        {
            EncodingCodepage = settings?.EncodingCodepage ?? Portable.Text.Encoding.ASCII.CodePage;
            FontChar = settings?.FontChar ?? 'm';
            CharacterSet = settings?.CharacterSet ?? 0;
            CharsPerDotLine = settings?.CharsPerDotLine ?? 0;
        }

        public int EncodingCodepage { get; }
        public char FontChar { get; }
        public int CharacterSet { get; }
        public int CharsPerDotLine { get; }
    }
}
