/*
 * Categories for captured number-format pieces: condition, literal text, date and time parts,
 * AM/PM, or unknown.
 */
namespace ExcelToIntermecPrintEngine.Core.Parsers.Date
{
    public enum NumberFormatCaptureType
    {
        Condition,
        LiteralText,
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second,
        Ampm,
        Unknown
    }
}
