/*
 * A text cell whose formatted value is its stored text unchanged; the culture argument is not
 * used.
 */
using System;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Cells
{
    public class StringCell : Cell
    {
        public StringCell(CellFormat format, Position position, string value, int cellWidth)
            : base(format, position, value, cellWidth)
        {
        }

        public override string GetFormattedValue(IFormatProvider cultureInfo) => this.Value;
    }
}
