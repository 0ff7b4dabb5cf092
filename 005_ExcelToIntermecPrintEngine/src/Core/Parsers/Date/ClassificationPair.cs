/*
 * Links a regex group name to a capture type and says whether finding it marks a date or time
 * format.
 */
namespace ExcelToIntermecPrintEngine.Core.Parsers.Date
{
    public class ClassificationPair
    {
        public string Name { get; set; }

        public NumberFormatCaptureType Type { get; set; }

        public bool IndicatesDateTimeValue { get; set; }
    }
}
