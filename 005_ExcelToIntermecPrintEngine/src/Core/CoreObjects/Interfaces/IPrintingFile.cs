/*
 * The spreadsheet source for printing. It exposes margins in inches and row, column and image
 * counts, plus index lookups for cell values, formats, merged bounds, column widths, row heights,
 * hidden rows and vertical page breaks.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface IPrintingFile
    {
        Margins DocumentMarginsInInches { get; }
        int RowCount { get; }
        int ColCount { get; }
        int ImageCount { get; }

        MergedRange CellMergedBounds(int row, int col);
        int GetColWidth(int col);
        int GetRowHeight(int row);
        bool GetRowHidden(int row);
        bool HasVPageBreak(int col);
        CellValue GetCellValue(int row, int col);
        CellFormat GetCellFormat(int row, int col);
        Image GetImage(int index);
    }
}
