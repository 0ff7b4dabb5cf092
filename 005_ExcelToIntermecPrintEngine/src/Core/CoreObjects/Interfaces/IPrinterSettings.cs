/*
 * Printer text settings: encoding code page, font character, character set and characters per dot
 * line.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Enums;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IPrinterSettings
    {
        int EncodingCodepage { get; }
        char FontChar { get; }
        int CharacterSet { get; }
        int CharsPerDotLine { get; }
    }
}
