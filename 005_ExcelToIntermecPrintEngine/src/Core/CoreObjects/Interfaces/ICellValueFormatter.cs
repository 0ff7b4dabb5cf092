/*
 * Formats a cell's text given how many columns it spans.
 */
namespace ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces
{
    public interface ICellValueFormatter
    {
        string FormatCellValue(string text, int mergedColumnsCount);
    }
}
