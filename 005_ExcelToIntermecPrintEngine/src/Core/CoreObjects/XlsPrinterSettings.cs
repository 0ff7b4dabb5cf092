/*
 * Holds optional printer overrides; each property is nullable, so an unset value stays null rather
 * than zero.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    public class XlsPrinterSettings
    {
        public int? EncodingCodepage { get; set; }

        public char? FontChar { get; set; }

        public int? CharacterSet { get; set; }

        public int? CharsPerDotLine { get; set; }

    }
}
