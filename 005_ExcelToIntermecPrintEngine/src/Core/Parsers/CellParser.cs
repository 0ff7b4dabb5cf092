/*
 * Turns one spreadsheet cell into a typed Cell object for printing. ParseCell reads the cell's
 * value and format from the printing file and dispatches on the value's type. For number cells it
 * asks the date provider whether the number format is a date format, and if so builds a DateCell
 * instead of a NumberCell. The merged column count is set on the result after construction, so
 * every cell variant carries it.
 */
namespace ExcelToIntermecPrintEngine.Core.Parsers
{
    using CoreObjects;
    using CoreObjects.Cells;
    using CoreObjects.Enums;
    using CoreObjects.Interfaces;

    internal class CellParser
    {
        private readonly IPrintingFile _file;
        private readonly IDateProvider _dateProvider;

        public CellParser(IPrintingFile file, IDateProvider dateProvider)
        {
            _file = file;
            _dateProvider = dateProvider;
        }

        public Cell ParseCell(int row, int col, int cellWidth, int mergedColumnsCount)
        {
            var cellValue = _file.GetCellValue(row, col);
            // Position takes the column first and then the row, which is the reverse of this
            // method's parameter order.
            var position = new Position(col, row);
            var format = _file.GetCellFormat(row, col);
            var cell = ParseValue(position, cellWidth, format, cellValue);
            cell.MergedColumnsCount = mergedColumnsCount;
            return cell;
        }

        private Cell ParseValue(Position position, int cellWidth, CellFormat format, CellValue value)
        {
            Cell cell = null;
            // Only empty, string and number cells are handled; any other type is printed as an empty cell.
            switch (value.Type)
            {
                case CellType.Empty:
                    cell = ParseEmptyCell(position, cellWidth, format.BorderStyle);
                    break;
                case CellType.String:
                    cell = ParseStringCell(position, cellWidth, format, value);
                    break;
                case CellType.Number:
                    cell = ParseNumberCell(position, cellWidth, format, value);
                    break;
                default:
                    cell = ParseEmptyCell(position, cellWidth, format.BorderStyle);
                    break;
            }

            return cell;
        }

        /// <summary>
        /// An empty cell keeps only the bottom border style from the format, so a blank cell can
        /// still print a border line.
        /// </summary>
        private Cell ParseEmptyCell(Position position, int cellWidth, BottomBorderStyle borderStyle)
        {
            return new EmptyCell(position, cellWidth, borderStyle);
        }

        private Cell ParseStringCell(Position position, int cellWidth, CellFormat format, CellValue value)
        {
            return new StringCell(format, position, value.Value.ToString(), cellWidth);
        }

        private Cell ParseNumberCell(Position position, int cellWidth, CellFormat format, CellValue value)
        {
            // Only the number format string decides this. The raw numeric value is passed as text
            // in both cases, and DateCell also receives the provider.
            if (_dateProvider.IsDate(format.Format))
            {
                return new DateCell(format, position, value.Value.ToString(), cellWidth, _dateProvider);
            }

            return new NumberCell(format, position, value.Value.ToString(), cellWidth);
        }
    }
}
