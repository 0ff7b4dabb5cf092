/*
 * Prints a cell whose raw text is a spreadsheet date serial. The text is parsed as a double and
 * turned into a DateTime by the injected date provider. It is then written with a .NET pattern
 * derived from the cell's number format.
 */
using System;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using ExcelToIntermecPrintEngine.Core.Parsers.Date;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Cells
{
    public class DateCell : Cell
    {
        private readonly IDateProvider _dateProvider;

        public DateCell(CellFormat format, Position position, string value, int cellWidth, IDateProvider dateProvider) : base(format, position, value, cellWidth)
        {
            _dateProvider = dateProvider;
        }

        public override string GetFormattedValue(IFormatProvider cultureInfo)
        {
            return ParseDateValue(cultureInfo);
        }

        private string ParseDateValue(IFormatProvider formatProvider)
        {
            string dateTime;
            // Value must be numeric text, because double.Parse throws on anything else.
            var date = _dateProvider.FromOADate(double.Parse(Value));
            if (Format.Format.StartsWith("[$"))
            {
                // If the format holds no date or time part, the converter returns null and
                // DateTime.ToString(null) uses the general pattern.
                var format = NumberFormatTypedCapture.ConvertToDotNetDateTimeFormat(Format.Format);
                dateTime = date.ToString(format);
            }
            else
            {
                var hasTime = _dateProvider.HasTime(Format.Format);
                // Without a time part, only the short date pattern "d" of the given provider is
                // used.
                var format = "d";
                if (hasTime)
                {
                    format = NumberFormatTypedCapture.ConvertToDotNetDateTimeFormat(Format.Format);
                }
                
                dateTime = date.ToString(format, formatProvider);
            }
            return dateTime;
        }
    }
}
