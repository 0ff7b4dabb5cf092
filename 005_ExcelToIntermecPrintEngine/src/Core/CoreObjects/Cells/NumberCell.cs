/*
 * A numeric cell: the stored text is parsed as a double and then rendered with the supplied
 * culture.
 */
using System;

namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Cells
{
    public class NumberCell : Cell
    {
        public NumberCell(CellFormat format, Position position, string value, int cellWidth)
            : base(format, position, value, cellWidth)
        {
        }

        public override string GetFormattedValue(IFormatProvider cultureInfo)
        {
            // A format other than DefaultCellFormat is applied as a .NET numeric format string.
            // For example, "1234.5" with "0.00" gives "1234.50" under the invariant culture. Text
            // that double.Parse rejects throws instead.
            if (!this.Format.Format.Equals(DefaultCellFormat))
            {
                return double.Parse(this.Value).ToString(this.Format.Format, cultureInfo);
            }
            return double.Parse(this.Value).ToString(cultureInfo);
        }
    }
}
